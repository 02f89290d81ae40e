/*
 * Turns an RTSP session's media descriptions into media channels and demultiplexes RTP carried
 * over the RTSP TCP connection. CreateMediaChannel builds a channel per media type, gives it
 * codecs read from the session's SDP and codec lists, and for TCP sessions wraps its RTP transport
 * layer so that OnTcpRtpReceived can feed it. Incoming TCP bytes are buffered, split into
 * interleaved frames and routed to the audio or video layer by track channel. Decoded media is
 * re-raised as MediaDataReceived, and a repeating timer raises DataTimeoutOccurred after a whole
 * interval passes with no media.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Timer = System.Timers.Timer;
using Ozeki.Camera;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;
using Ozeki.VoIP;

namespace Ozeki.Camera;

internal class MediaChannelHandler
{
	private static readonly OzLogSource LogSource = OzLogSource.Create("Media Channel Handler");

	/// <summary>
	/// Lock for the start and stop of timeout checking, which the timer's own thread can also
	/// reach.
	/// </summary>
	private object _sync;

	/// <summary>
	/// Set by each media arrival while checking and cleared by each timer tick, so a tick that
	/// finds it false means one interval passed with no media.
	/// </summary>
	internal bool DataArrived { get; private set; }

	private int _dataTimeout;

	private RtspConnectionInfo _connectionInfo;

	private TransportFactoryManager _transportFactoryManager;

	private IMediaChannelInfoFactory _infoFactory;

	/// <summary>
	/// Assigned only in CreateMediaChannel for TCP sessions, and read by OnTcpRtpReceived when a
	/// frame's channel matches an audio or video track.
	/// </summary>
	private RtspRtpTransportLayer _tcpAudioTransportLayer;

	private RtspRtpTransportLayer _tcpVideoTransportLayer;

	/// <summary>
	/// Holds received TCP bytes across calls so a frame split over two reads can be completed
	/// later.
	/// </summary>
	private TCPStream _stream;

	private Timer _noDataTimer;

	public bool IsCheckingTimeout { get; private set; }

	public int DataTimeout
	{
		get
		{
			return _dataTimeout;
		}
		set
		{
			// Values below 1 become 1 second; e.g. 0 gives 1 and an interval of 1000 ms.
			_dataTimeout = ((value <= 1) ? 1 : value);
			_noDataTimer.Interval = _dataTimeout * 1000;
		}
	}

	public event EventHandler<MediaData>? MediaDataReceived;

	public event EventHandler<OzLoggerEventArgs>? Logged;

	public event EventHandler<EventArgs>? DataTimeoutOccurred;

	private void OnLogged(LogLevel level, string message)
	{
		OzLogMessage output = new OzLogMessage(LogSource, level, string.Empty, message, false);
		// The handler is copied to a local first so an unsubscribe between the null check and the
		// call cannot leave a null delegate.
		EventHandler<OzLoggerEventArgs> logged = this.Logged;
		if (logged != null)
		{
			logged(this, new OzLoggerEventArgs(output));
		}
	}

	internal MediaChannelHandler(DependencyContainer container, RtspConnectionInfo info)
	{
		_sync = new object();
		_stream = new TCPStream();
		_connectionInfo = info;
		// Set on the field before InitTimer, which reads it for the first 10000 ms interval; the
		// property setter would touch the not-yet-created timer.
		_dataTimeout = 10;
		InitTimer();
		_transportFactoryManager = container.Resolve<TransportFactoryManager>();
		_infoFactory = container.Resolve<IMediaChannelInfoFactory>();
		OnLogged(LogLevel.Info, "Media channel initialized.");
	}

	public MediaChannelInfo CreateMediaChannel(string remoteAddress, int remotePort, MediaType mediaType)
	{
		// Picks the local address for reaching the remote host, with loopback as the fallback, and
		// registers a UDP transport factory on it.
		string localAddress = NetworkAddressHelper.GetLocalAddress(remoteAddress) ?? "127.0.0.1";
		_transportFactoryManager.AddTransportFactory(localAddress, TransportType.UDP);
		NatConfiguration natConfig = new NatConfiguration(NatTraversalMethod.STUN)
		{
			AutoDetect = true
		};
		MediaChannelInfo info = _infoFactory.CreateMediaChannel(localAddress, mediaType, MediaProtocol.TCP_RTP, natConfig, -1);
		info.MediaChannel.RemoteRtspServerAddress = remoteAddress;
		// Ports 0 and -1 both mean no remote endpoint, so no connection is attempted.
		if (remotePort != 0 && remotePort != -1)
		{
			info.MediaChannel.ConnectToRemoteHost(remoteAddress, remotePort, info.MediaChannelDescription);
		}
		info.MediaChannel.MediaDataReceived += MediaChannel_MediaDataReceived;
		Dictionary<int, ICodec> inCodecs = new Dictionary<int, ICodec>();
		Dictionary<int, ICodec> outCodecs = new Dictionary<int, ICodec>();
		Dictionary<int, object> codecSettings = new Dictionary<int, object>();
		OnLogged(LogLevel.Info, "Setting up codecs");
		// Switches on the created channel's media type, while the TCP wrapping below switches on
		// the mediaType argument.
		switch (info.MediaChannel.MediaType)
		{
		case MediaType.Audio:
		{
			foreach (IPCameraAudioCodecInfo codec in _connectionInfo.RemoteAudioCodecs)
			{
				MediaChannelDescription remoteChannel = null;
				int clockFrequency = 0;
				int channels = 0;
				string configString = string.Empty;
				// Each audio description overwrites the last, so the SDP's last audio description
				// is used.
				foreach (MediaChannelDescription mediaChannel in _connectionInfo.SDP.MediaChannels)
				{
					if (mediaChannel.MediaType == MediaType.Audio)
					{
						remoteChannel = mediaChannel;
					}
				}
				if (remoteChannel != null)
				{
					foreach (SessionAttribute remoteAttribute in remoteChannel.Attributes)
					{
						if (remoteAttribute.Value == null)
						{
							continue;
						}
						if (remoteAttribute.Value.ToLower().Contains("mpeg4-generic"))
						{
							// For a value such as "96 mpeg4-generic/44100/2", the parts after
							// splitting on '/' give a clock of 44100 and 2 channels.
							string[] parameters = remoteAttribute.Value.Split('/');
							if (parameters.Length >= 2)
							{
								clockFrequency = int.Parse(parameters[1]);
							}
							if (parameters.Length >= 3)
							{
								channels = int.Parse(parameters[2]);
							}
						}
						if (!remoteAttribute.Value.ToLower().Contains("config"))
						{
							continue;
						}
						string[] attributeParts = remoteAttribute.Value.Split(new string[1] { ";" }, StringSplitOptions.RemoveEmptyEntries);
						foreach (string attributePart in attributeParts)
						{
							if (attributePart.ToLower().Contains("config"))
							{
								// Takes the text after '=' in the part naming config, e.g.
								// "config=1210" gives "1210".
								configString = attributePart.Split(new string[1] { "=" }, StringSplitOptions.RemoveEmptyEntries)[1];
							}
						}
					}
				}
				ICodec newInCodec = codec.GetCodec(clockFrequency, channels, configString);
				// With duplicate payload types only the first codec is kept; a null codec is still
				// stored.
				if (!inCodecs.ContainsKey(codec.PayloadType))
				{
					inCodecs.Add(codec.PayloadType, newInCodec);
				}
				if (newInCodec != null)
				{
					OnLogged(LogLevel.Info, "Codec created: " + newInCodec.EncodingName + ", Type:" + newInCodec.MediaType);
				}
			}
			break;
		}
		case MediaType.Video:
		{
			foreach (IPCameraVideoCodecInfo videoCodec in _connectionInfo.RemoteVideoCodecs)
			{
				MediaChannelDescription remoteVideoChannel = null;
				string spropString = string.Empty;
				foreach (MediaChannelDescription mediaChannel in _connectionInfo.SDP.MediaChannels)
				{
					if (mediaChannel.MediaType == MediaType.Video)
					{
						remoteVideoChannel = mediaChannel;
					}
				}
				// Only the first fmtp attribute is used, and its whole value is passed on as the
				// sprop string.
				foreach (SessionAttribute videoAttribute in remoteVideoChannel.Attributes)
				{
					if (videoAttribute.Name == "fmtp")
					{
						spropString = videoAttribute.Value;
						break;
					}
				}
				ICodec newVideoInCodec = videoCodec.GetCodec(spropString);
				if (!inCodecs.ContainsKey(videoCodec.PayloadType))
				{
					inCodecs.Add(videoCodec.PayloadType, newVideoInCodec);
				}
				if (newVideoInCodec != null)
				{
					OnLogged(LogLevel.Info, "Codec created: " + newVideoInCodec.EncodingName + ", Type:" + newVideoInCodec.MediaType);
				}
				else
				{
					OnLogged(LogLevel.Error, "Codec not supported: Payload type " + videoCodec.PayloadType);
				}
			}
			break;
		}
		}
		// Only incoming codecs are filled; the outgoing codecs and settings stay empty.
		ChannelMediaStrategy strategy = new ChannelMediaStrategy(info.MediaChannel.ChannelID, info.MediaChannel.MediaType, inCodecs, outCodecs, codecSettings);
		info.MediaChannel.SetMediaStrategy(strategy);
		if (_connectionInfo.Protocol == TransportType.TCP)
		{
			// A transport layer of another type is left as is and no TCP layer is stored for it.
			RTPTransportLayer transportLayer = info.MediaChannel.TransportLayer as RTPTransportLayer;
			if (transportLayer == null)
			{
				return info;
			}
			switch (mediaType)
			{
			case MediaType.Audio:
				_tcpAudioTransportLayer = new RtspRtpTransportLayer(transportLayer);
				info.MediaChannel.TransportLayer = _tcpAudioTransportLayer;
				break;
			case MediaType.Video:
				_tcpVideoTransportLayer = new RtspRtpTransportLayer(transportLayer);
				info.MediaChannel.TransportLayer = _tcpVideoTransportLayer;
				break;
			}
		}
		return info;
	}

	public bool StartTimeoutCheck()
	{
		lock (_sync)
		{
			// Returns false when already checking, so repeated calls don't restart the timer.
			if (IsCheckingTimeout || _noDataTimer == null)
			{
				return false;
			}
			_noDataTimer?.Start();
			IsCheckingTimeout = true;
			OnLogged(LogLevel.Info, "Start time out.");
			return true;
		}
	}

	public bool StopTimeoutCheck()
	{
		lock (_sync)
		{
			// Returns false when not checking; the timer tick also calls this before raising the
			// timeout.
			if (!IsCheckingTimeout || _noDataTimer == null)
			{
				return false;
			}
			_noDataTimer?.Stop();
			IsCheckingTimeout = false;
			OnLogged(LogLevel.Info, "Stop time out.");
			return true;
		}
	}

	internal void OnTcpRtpReceived(System.Net.IPEndPoint endPoint, byte[] data)
	{
		_stream.Write(data);
		// The stream's contents are parsed as one buffer; e.g. 10 bytes holding one 4+4 byte frame
		// leave 2 unprocessed, so 8 is passed to SetPosition.
		byte[] buffer = _stream.Read();
		int unprocessedByteCount;
		IEnumerable<RtspInterleavedFrame> frames = ParseFrames(buffer, out unprocessedByteCount);
		int processedByteCount = buffer.Length - unprocessedByteCount;
		_stream.SetPosition(processedByteCount);
		foreach (RtspInterleavedFrame frame in frames)
		{
			if (!frame.IsValid)
			{
				continue;
			}
			int frameChannel = frame.Channel;
			// A frame goes to every track whose interleaved channel matches; frames on other
			// channels are dropped.
			foreach (RtspTrack track in _connectionInfo.Tracks)
			{
				if (track.InterleavedChannel != frameChannel)
				{
					continue;
				}
				switch (track.Type)
				{
				case MediaType.Audio:
					_tcpAudioTransportLayer.OnDataReceived(endPoint, frame.Data);
					break;
				case MediaType.Video:
					_tcpVideoTransportLayer.OnDataReceived(endPoint, frame.Data);
					break;
				}
			}
		}
	}

	private void InitTimer()
	{
		_noDataTimer = new Timer(DataTimeout * 1000)
		{
			AutoReset = true
		};
		_noDataTimer.Elapsed += _noDataTimer_Elapsed;
	}

	private void _noDataTimer_Elapsed(object? sender, ElapsedEventArgs? e)
	{
		// Data seen during the interval just resets the flag and waits for the next tick.
		if (DataArrived)
		{
			DataArrived = false;
			return;
		}
		StopTimeoutCheck();
		OnDataTimeoutOccurred();
		OnLogged(LogLevel.Warning, "Timeout elapsed");
	}

	private static IEnumerable<RtspInterleavedFrame> ParseFrames(byte[] bytes, out int unprocessedByteCount)
	{
		List<RtspInterleavedFrame> frames = new List<RtspInterleavedFrame>();
		int currentIndex = 0;
		while (true)
		{
			// Fewer than 4 bytes left cannot hold a header, so they are left unprocessed.
			if (currentIndex + 4 > bytes.Length)
			{
				unprocessedByteCount = bytes.Length - currentIndex;
				break;
			}
			int magicByte = bytes[currentIndex];
			// Each frame starts with marker byte 36 ('$'); bytes before the next marker are
			// skipped.
			if (magicByte != 36)
			{
				int searchIndex;
				for (searchIndex = currentIndex; searchIndex < bytes.Length; searchIndex++)
				{
					if (bytes[searchIndex] == 36)
					{
						currentIndex = searchIndex;
						magicByte = bytes[currentIndex];
						break;
					}
				}
				// With no marker anywhere in the rest, all remaining bytes count as processed and
				// are discarded.
				if (searchIndex == bytes.Length)
				{
					unprocessedByteCount = 0;
					break;
				}
				// From the marker found, the header length is checked again before it is read.
				continue;
			}
			int channel = bytes[currentIndex + 1];
			// The payload length is the big-endian 16-bit value in header bytes 2 and 3; e.g. 0x01
			// 0x2C gives 300.
			int payloadLength = ((currentIndex + 2 >= bytes.Length || currentIndex + 3 >= bytes.Length) ? ((bytes[bytes.Length - 2] << 8) + bytes[bytes.Length - 1]) : ((bytes[currentIndex + 2] << 8) + bytes[currentIndex + 3]));
			// An incomplete payload leaves the whole frame, header included, unprocessed for the
			// next call.
			if (currentIndex + 4 + payloadLength > bytes.Length)
			{
				unprocessedByteCount = bytes.Length - currentIndex;
				break;
			}
			currentIndex += 4;
			byte[] data = new byte[payloadLength];
			Array.Copy(bytes, currentIndex, data, 0, data.Length);
			currentIndex += data.Length;
			RtspInterleavedFrame frame = new RtspInterleavedFrame(magicByte, channel, payloadLength, data);
			frames.Add(frame);
		}
		return frames;
	}

	private void MediaChannel_MediaDataReceived(object? sender, MediaDataReceivedEventArgs e)
	{
		OnMediaDataReceived(e.MediaData);
		// Media still passes on while checking is off; only the flag needs checking on.
		if (IsCheckingTimeout)
		{
			DataArrived = true;
		}
	}

	private void OnMediaDataReceived(MediaData data)
	{
		EventHandler<MediaData> mediaDataReceived = this.MediaDataReceived;
		if (mediaDataReceived != null)
		{
			mediaDataReceived(this, data);
		}
	}

	private void OnDataTimeoutOccurred()
	{
		EventHandler<EventArgs> dataTimeoutOccurred = this.DataTimeoutOccurred;
		if (dataTimeoutOccurred != null)
		{
			dataTimeoutOccurred(this, EventArgs.Empty);
		}
	}
}
