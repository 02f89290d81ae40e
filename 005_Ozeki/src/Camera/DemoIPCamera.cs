/*
 * Takes the wrapped camera's video, sends it through a DemoVideo stage, and exposes the result as
 * a new VideoChannel. Camera state changes start and stop that stage.
 */
using Ozeki.Media;

namespace Ozeki.Camera {
    internal class DemoIPCamera : IPCameraWrapper {
        IVideoSender _cameraSource;
        DemoVideo _demo;
        IPCameraVideoSender _videoSender;
        MediaConnector _connector;

        public DemoIPCamera(AbstractIPCamera camera) : base(camera) {
            _cameraSource = camera.VideoChannel;
            _demo = new DemoVideo();
            _videoSender = new IPCameraVideoSender();
            _connector = new MediaConnector();
            // The chain is camera video, then _demo, then _videoSender; consumers read from the
            // end of it.
            _connector.Connect(_cameraSource, _demo);
            _connector.Connect(_demo, _videoSender);
        }

        protected override void OnCameraStateChanged(CameraStateEventArgs e) {
            if (e.State == CameraState.Starting) {
                // The demo stage starts at Starting, before the base class forwards the event, so
                // frames pass through as soon as the camera runs.
                _demo.Start();
            }
            if (e.State == CameraState.Stopping) {
                _demo.Stop();
            }
            base.OnCameraStateChanged(e);
        }

        public override IVideoSender VideoChannel {
            get { return _videoSender; }
            // The setter ignores assignments, so VideoChannel always stays the demo output.
            protected set { }
        }
        public override void Dispose() {
            // Stops the stage first, then disposes the connector to break the links before _demo
            // itself is disposed.
            _demo.Stop();
            _connector.Dispose();
            _demo.Dispose();
            base.Dispose();
        }
    }
}
