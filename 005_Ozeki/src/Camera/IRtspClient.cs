/*
 * An RTSP client: Connect and Disconnect control the session, while events report received media,
 * data timeouts, the start of streaming, errors, received RTSP heads and log lines.
 */
using System;
using Ozeki.Camera;
using Ozeki.Media;

namespace Ozeki.Camera;

public interface IRtspClient : IDisposable
{
	bool IsRunning { get; }
	RtspConnectionInfo ConnectionInfo { get; }
	event EventHandler<MediaData> MediaDataReceived;
	event EventHandler<EventArgs> DataTimeoutOccurred;
	event EventHandler<EventArgs> StreamingStarted;
	event EventHandler<RtspErrorEventArgs> ErrorOccurred;
	event EventHandler<RtspHeadReceivedArgs> RtspHeadRecevied;
	event EventHandler<OzLoggerEventArgs> Logged;
	bool Connect();
	bool Disconnect();
}
