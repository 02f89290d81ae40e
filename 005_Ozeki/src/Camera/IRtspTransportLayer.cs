/*
 * Connects with an RTSP config, sends requests, and raises the bytes it receives together with the
 * sender's endpoint.
 */
using System;
using System.Net;
using Ozeki.Common;

namespace Ozeki.Camera;

internal interface IRtspTransportLayer
{
	event EventHandler<GenericEventArgs<OzTuple<IPEndPoint, byte[]>>> MessageReceived;

	bool Connect(RtspConfig config);
	void Close();

	bool Send(RtspRequest request);
}
