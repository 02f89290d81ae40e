/*
 * Serves as the shared base for IP camera implementations. Subclasses supply every connection,
 * credential and stream property and the connect, start, stop and dispose operations. This base
 * owns the events and the protected raiser methods that fire them. Subclasses report progress by
 * calling those raisers, and a state change fans out to two events in a fixed order.
 */
using Ozeki.Common;
using Ozeki.Media;
using System;

namespace Ozeki.Camera
{
	internal abstract class AbstractIPCamera : IIPCamera
	{
		#region FIELDS

		#endregion

		#region PROPERTIES

		public abstract string ID { get; protected set; }
		public abstract string Host { get; protected set; }
		public abstract CameraState State { get; protected set; }
		public abstract IPCameraError Error { get; protected set; }
		public abstract string Password { get; protected set; }
		public abstract bool Capturing { get; protected set; }
		public abstract bool Initialized { get; protected set; }
		public abstract IAudioSender AudioChannel { get; protected set; }
		public abstract IVideoSender VideoChannel { get; protected set; }
		public abstract CameraLog Log { get; protected set; }
		public abstract string CameraAddress { get; protected set; }
		public abstract string CurrentRtspUri { get; protected set; }
		public abstract string DomainHost { get; protected set; }
		public abstract int Port { get; protected set; }
		public abstract CameraTransportType Transport { get; protected set; }
		public abstract CameraUriType UriType { get; protected set; }
		public abstract string UserName { get; protected set; }
		public abstract int ConnectionLostTimeout { get; set; }
		/// <summary>
		/// Resolution is the only property implemented here rather than left abstract, a plain
		/// auto-property not tied to any other member.
		/// </summary>
		public OzResolution Resolution { get; set; }
		/// <summary>
		/// Casts the CameraState enum to its underlying integer, so the code always follows
		/// whatever State the subclass currently reports.
		/// </summary>
		public int StateCode { get => (int)State; }

		#endregion

		#region EVENTS
		public event EventHandler<CameraStateEventArgs> CameraStateChanged;
		public event EventHandler<CameraErrorEventArgs> CameraErrorOccurred;
		public event EventHandler<CameraRtspUriEventArgs> RtspUriReceived;
		/// <summary>
		/// Carries CameraErrorEventArgs, the same payload type as CameraErrorOccurred.
		/// </summary>
		public event EventHandler<CameraErrorEventArgs> AuthenticationRequested;
		public event EventHandler<GenericEventArgs<RtspClientInfo>> SetupCompleted;
		public event EventHandler AvailableStreamsChanged;
		public event EventHandler<EventArgs> Disposed;
		/// <summary>
		/// Connecting and Disconnecting are internal, so only code in this assembly can subscribe
		/// to them.
		/// </summary>
		internal event EventHandler Connecting;
		internal event EventHandler Disconnecting;
		public event EventHandler StateChanged;
		#endregion

		#region CONSTRUCTOR
		internal AbstractIPCamera()
		{
			// Turns off the HTTP Expect: 100-continue handshake process-wide through
			// ServicePointManager, affecting all ServicePointManager-based web requests in the
			// application. Every new camera sets it again.
			System.Net.ServicePointManager.Expect100Continue = false;
		}
		#endregion

		#region VIRTUAL CLASSES

		protected virtual void OnConnecting()
		{
			Connecting?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void OnDisconnecting()
		{
			Disconnecting?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void OnDisposed()
		{
			Disposed?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Raises the detailed CameraStateChanged first, then the payload-free StateChanged; an
		/// override that skips the base call silences both.
		/// </summary>
		protected virtual void OnCameraStateChanged(CameraStateEventArgs e)
		{
			CameraStateChanged?.Invoke(this, e);
			StateChanged?.Invoke(this, EventArgs.Empty);
		}

		protected virtual void OnAvailableStreamsChanged()
		{
			AvailableStreamsChanged?.Invoke(this, EventArgs.Empty);
		}
		#endregion

		#region METHODS

		/// <summary>
		/// Unlike the raisers above, these are not virtual, so subclasses can call them but cannot
		/// override them.
		/// </summary>
		protected void OnCameraErrorOccurred(CameraErrorEventArgs e)
        {
			CameraErrorOccurred?.Invoke(this, e);
		}
		protected void OnRtspUriReceived(CameraRtspUriEventArgs e)
		{
			RtspUriReceived?.Invoke(this, e);
		}
		protected void OnAuthenticationRequested(CameraErrorEventArgs e)
		{
			AuthenticationRequested?.Invoke(this, e);
		}
		protected void OnSetupCompleted(GenericEventArgs<RtspClientInfo> e)
		{
			SetupCompleted?.Invoke(this, e);
		}

		#region ABSTRACT METHODS
		public abstract void Stop();

		public abstract void Connect();

		public abstract void Disconnect();

		public abstract void Start();

		public abstract void Start(IPCameraStream stream);

		public abstract void Start(IPCameraStream stream, ListenedMedia listenedMedia);

		public abstract void StopListening();

		public abstract void Dispose();

		/// <summary>
		/// Being internal abstract, this can only be implemented by subclasses inside this
		/// assembly.
		/// </summary>
		internal abstract void StopConnecting();

		#endregion
		#endregion
	}
}
