/*
 * Builds one composite video stream that tiles the pictures of several cameras in a grid, with a
 * VideoConcat as the output channel. Connect copies the camera/sender pairs and grid layout from
 * SplitCameraSettings, subscribes to each camera's state changes and adds the senders of cameras
 * that are already connected. Later state events add or remove senders as cameras come and go, and
 * when the last one drops, Disconnect runs. The instance reports Connected while any paired camera
 * does. SourcesChanged and the state events tell listeners when the tiles or the overall state
 * change, and Dispose tears down the VideoConcat for good.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Ozeki.Media;

namespace Ozeki.Camera
{
    public class SplitCamera : IDisposable, ICamera, IOzBaseCamera
    {

        #region Fields 

        /// <summary>
        /// Static, so adding and removing sources is serialized across every SplitCamera instance,
        /// not just within one.
        /// </summary>
        private static readonly object _sync = new object();

        /// <summary>
        /// Copy of settings.Senders made at Connect. Each pair maps a camera to the sender whose
        /// frames fill one grid cell, and the pair's index picks that cell. Null before Connect and
        /// after Disconnect.
        /// </summary>
        private List<KeyValuePair<ICamera, IVideoSender>> _cameraList;

        /// <summary>
        /// Created in the constructor and nulled only by Dispose. Once it is gone, every method
        /// that uses it returns early or gives null or false.
        /// </summary>
        private VideoConcat _videoConcat;

        private SplitCameraSettings _settings;
        #endregion Fields 

        #region Outwards 

        /// <summary>
        /// Always null: only video is combined.
        /// </summary>
        public IAudioSender AudioChannel
        {
            get
            {
                return null;
            }
        }

        public IVideoSender VideoChannel
        {
            get { return _videoConcat; }
        }

        /// <summary>
        /// Builds a new list on each call, so changing the list does not change the VideoConcat's
        /// sources.
        /// </summary>
        public List<IVideoSender> Sources
        {
            get
            {
                if (_videoConcat == null) return null;
                return _videoConcat.Senders.ToList();
            }
        }

        public int StateCode
        {
            get { return (int)State; }
        }

        /// <summary>
        /// Reads the VideoConcat's output resolution. Assignments are ignored, because the layout
        /// comes from the settings at Connect.
        /// </summary>
        public OzResolution Resolution
        {
            get
            {
                if (_videoConcat == null) return null;
                return _videoConcat.Resolution;
            }
            set
            {
            }
        }

        #endregion Outwards 

        #region ICamera Members


        /// <summary>
        /// Gets the state of the camera
        /// </summary>
        public CameraState State
        {
            // Computed live from the paired cameras. It is Disconnected before the first Connect
            // and after Disconnect, when _cameraList is null, even if the cameras themselves are
            // still connected.
            get { return (GetActiveCameraCount() != 0) ? CameraState.Connected : CameraState.Disconnected; }
        }

        /// <summary>
        /// Gets the host
        /// </summary>

        public string Host
        {
            get { return string.Empty; }
        }



        /// <summary>
        /// Gets the user name
        /// </summary>

        public string UserName
        {
            get { return string.Empty; }
        }


        /// <summary>
        /// Gets the password
        /// </summary>

        public string Password
        {
            get { return string.Empty; }
        }

        /// <MetaDataID>{D32A29C2-4089-42F8-BC0D-2FFC8F55BA73}</MetaDataID>
        public bool Capturing
        {
            get
            {
                if (_videoConcat == null) return false;
                return _videoConcat.IsRunning;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="SplitCamera"/> is initialized.
        /// </summary>
        /// <value><c>true</c> if initialized; otherwise, <c>false</c>.</value>
        /// <MetaDataID>{081CD7FD-D68B-4A71-A47C-E67E1F5C5BE3}</MetaDataID>
        public bool Initialized
        {
            // True once the composite has been started with at least one source, either by Connect
            // or by the first Connected event. Disconnect resets it.
            get;
            private set;
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SplitCamera"/> class.
        /// </summary>
        /// <MetaDataID>{1A2219DD-952E-484E-BC1C-0AA602D7F17F}</MetaDataID>
        public SplitCamera(SplitCameraSettings settings)
        {
            // The settings are only stored here; Connect is what applies them to the VideoConcat.
            _videoConcat = new VideoConcat();
            _settings = settings;
            Initialized = false;
        }

        /// <summary>
        /// Only stored: the new layout and pairs take effect at the next Connect, not on a
        /// composite that is already running.
        /// </summary>
        public void UpdateSettings(SplitCameraSettings settings)
        {
            _settings = settings;
        }

        private void AddSources(List<IVideoSender> sources)
        {
            if (_videoConcat == null || sources == null) return;
            lock (_sync)
            {
                var sourcesChanged = false;
                foreach (var source in sources)
                {
                    // The event fires once per batch, and only when VideoConcat reports that at
                    // least one source was actually added. Duplicates do not trigger it. Each
                    // source takes the cell of its pair's position in the settings.
                    if (_videoConcat.AddSource(source, _cameraList.FindIndex(pair => pair.Value == source)))
                        sourcesChanged = true;
                }
                if (sourcesChanged)
                    CallOnSourcesChanged();
            }
        }

        /// <summary>
        /// Works like AddSources under the same lock. SourcesChanged fires only if VideoConcat
        /// reports that at least one source was actually removed.
        /// </summary>
        private void RemoveSources(List<IVideoSender> sources)
        {
            if (_videoConcat == null || sources == null) return;
            lock (_sync)
            {
                var sourcesChanged = false;
                foreach (var source in sources)
                {
                    if (_videoConcat.RemoveSource(source))
                        sourcesChanged = true;
                }
                if (sourcesChanged)
                    CallOnSourcesChanged();
            }
        }

        #region Public Methods 

        /// <summary>
        /// Starts the capturing.
        /// </summary>
        /// <MetaDataID>{B98F2E98-7108-48A9-BAFE-2087A306FD44}</MetaDataID>
        public void Start()
        {
            // Starts the composite even if no source was added. Connect and the Connected handler
            // call it only after adding one.
            if (_videoConcat == null) return;
            _videoConcat.Start();
        }

        /// <summary>
        /// Stops the capturing.
        /// </summary>
        /// <MetaDataID>{F56D2B70-B5DB-4B69-857B-C99E3F7F5E10}</MetaDataID>
        public void Stop()
        {
            // Stops output but keeps the sources, so Start can resume with the same tiles.
            StopVideoConcat();
        }

        /// <summary>
        /// Connects this instance.
        /// </summary>

        public void Connect()
        {
            if (_videoConcat == null) return;
            // Layout, cell size and cropping are applied before the early returns below, so even
            // an empty sender list leaves the VideoConcat configured. ViewMatrix takes columns
            // first; with 2 columns and 2 rows at 640x480, each cell is 320x240.
            _videoConcat.ViewMatrix = new ViewMatrix(_settings.Columns, _settings.Rows);
            _videoConcat.GlobalCellResolution = _settings.CellResolution;
            _videoConcat.CropPicture = _settings.Crop;
            _cameraList = _settings.Senders?.ToList();
            // With no pairs, Connect returns without subscribing, and the instance stays
            // uninitialized.
            if (_cameraList == null || _cameraList.Count == 0) return;
            // Subscribing before checking states means a camera that connects later is picked up
            // by Cam_CameraStateChanged. This holds even when none is connected yet and the method
            // returns at the next check.
            SubscribeEvents();
            var cameraList = _cameraList.ToList();
            var sources = new List<IVideoSender>();
            // Loops over a copy, so a Disconnect raised meanwhile, which clears _cameraList,
            // cannot change the list being walked. Pairs with a null camera are skipped.
            foreach (var kvp in cameraList)
            {
                if (kvp.Key == null) continue;
                if (kvp.Key.State == CameraState.Connected)
                    sources.Add(kvp.Value);
            }
            if (sources.Count == 0) return;
            AddSources(sources);
            Initialized = true;
            Start();
            // On this path the Connected state is raised only after sources were added and the
            // VideoConcat started.
            CallOnStateChanged(CameraState.Connected);
        }

        /// <MetaDataID>{BC28B956-E9DC-4402-9172-726739ADD6D0}</MetaDataID>
        public void Disconnect()
        {
            // Unsubscribing must come first, because it walks _cameraList, which is cleared just
            // after.
            UnsubscribeEvents();
            if (_cameraList != null)
            {
                // Clear empties only this instance's copy of settings.Senders, so the caller's
                // list is kept for the next Connect.
                _cameraList.Clear();
                _cameraList = null;
            }
            if (_videoConcat != null)
            {
                // Stops output, drops all tiles, and raises SourcesChanged and a Disconnected
                // state even when nothing was connected. Listeners therefore get these on every
                // call, including the one made from Dispose.
                _videoConcat.Stop();
                _videoConcat.ClearSources();
                CallOnSourcesChanged();
            }
            Initialized = false;
            CallOnStateChanged(CameraState.Disconnected);
        }

        /// <MetaDataID>{07D7A963-7ABB-4971-9CE6-242DDFCD2B4D}</MetaDataID>
        public int GetActiveCameraCount()
        {
            // Counts pairs, not distinct cameras: a camera paired with two senders adds 2 while
            // connected. The loop runs over a copy of the list.
            if (_cameraList == null) return 0;
            var activeCameras = 0;
            var cams = _cameraList.ToList();
            foreach (var kvp in cams)
            {
                if (kvp.Key == null) continue;
                if (kvp.Key.State == CameraState.Connected)
                    activeCameras++;
            }
            return activeCameras;
        }
        #endregion Public Methods

        /// <MetaDataID>{2064D2B1-B3A8-4B37-BD6D-E7D29429B31E}</MetaDataID>
        public event EventHandler<EventArgs> SourcesChanged;

        /// <MetaDataID>{E2A2090E-0004-466E-AE6B-49F5B3E56B62}</MetaDataID>
        public event EventHandler<CameraStateEventArgs> CameraStateChanged;

        /// <MetaDataID>{41487481-7E61-4387-A95F-85C6AF1C66DC}</MetaDataID>
        public event EventHandler StateChanged;

        /// <MetaDataID>{4A282E62-1B6C-48EC-A300-6C28496B430A}</MetaDataID>
        public event EventHandler<EventArgs> Disposed;

        /// <MetaDataID>{C5CE361F-2C36-4FA6-8536-120C955F90CE}</MetaDataID>
        private void CallOnSourcesChanged()
        {
            SourcesChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <MetaDataID>{71863807-533C-4027-9D1D-227666C35869}</MetaDataID>
        private void CallOnStateChanged(CameraState state)
        {
            // Raises the typed event with the given state first, then the argument-less
            // StateChanged.
            CameraStateChanged?.Invoke(this, new CameraStateEventArgs(state));
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        #region Private Methods 

        /// <MetaDataID>{75F40746-E4F2-449B-9658-B64E646EBDF9}</MetaDataID>
        private void SubscribeEvents()
        {
            // A camera that appears in several pairs is subscribed once per pair, and
            // UnsubscribeEvents removes it the same number of times.
            if (_cameraList == null) return;

            foreach (var kvp in _cameraList)
            {
                if(kvp.Key != null)
                    kvp.Key.CameraStateChanged += Cam_CameraStateChanged;
            }
        }

        /// <MetaDataID>{914BCF12-70BC-49D8-A827-66EEA71FE28D}</MetaDataID>
        private void UnsubscribeEvents()
        {
            if (_cameraList == null) return;
            foreach (var kvp in _cameraList)
            {
                if (kvp.Key != null)
                    kvp.Key.CameraStateChanged -= Cam_CameraStateChanged;
            }
        }

        /// <MetaDataID>{5F471E6D-4DA3-4E83-B091-F74D84CBBBA7}</MetaDataID>
        private void Cam_CameraStateChanged(object sender, CameraStateEventArgs e)
        {
            // Error and Disconnected remove every sender paired with the camera, and the whole
            // split camera disconnects once no paired camera is left connected. Connected adds
            // only the first paired sender. For a camera paired with s1 and s2, a drop removes
            // both tiles, but a reconnect restores only s1.
            var cam = sender as ICamera;
            if (cam == null) return;
            switch (e.State)
            {
                case CameraState.Error:
                case CameraState.Disconnected:
                    RemoveSources(GetSenders(cam));

                    if (GetActiveCameraCount() == 0)
                    {
                        Disconnect();
                    }
                    break;
                case CameraState.Connected:
                    var sender1 = GetFirstSender(cam);
                    if (sender1 != null)
                    {
                        AddSources(new List<IVideoSender>() { sender1 });
                        // The first camera to connect after a Connect that found none starts the
                        // composite and raises the Connected state. Cameras that connect later
                        // only add their tile.
                        if (!Initialized)
                        {
                            Initialized = true;
                            Start();
                            CallOnStateChanged(CameraState.Connected);
                        }
                    }
                    break;
            }
        }
        /// <MetaDataID>{358F980B-8B93-46D6-AB7A-53DCA66CE121}</MetaDataID>
        private List<IVideoSender> GetSenders(ICamera camera)
        {
            // Matches the camera by reference and keeps the order of the pairs, so index 0 is the
            // earliest pair for that camera.
            if (camera == null || _cameraList == null) return null;
            return _cameraList.Where(x => x.Key == camera).Select(x => x.Value).ToList();
        }

        /// <MetaDataID>{7BC72319-6BC6-44A6-B4F9-95FF72A568BA}</MetaDataID>
        private IVideoSender GetFirstSender(ICamera camera)
        {
            var sendersList = GetSenders(camera);
            if (sendersList.Count > 0)
                return sendersList[0];
            return null;
        }

        #endregion Private Methods 

        /// <summary>
        /// Without dispose, the sources stay and the VideoConcat can be started again. With
        /// dispose, it is cleared, disposed and nulled, after which this instance cannot produce
        /// video again.
        /// </summary>
        private void StopVideoConcat(bool dispose = false)
        {
            if (_videoConcat == null) return;
            _videoConcat.Stop();
            if (dispose)
            {
                _videoConcat.ClearSources();
                _videoConcat.Dispose();
                _videoConcat = null;
            }
        }

        /// <MetaDataID>{2F6E372A-BB9A-46E4-AE75-485E46A15E41}</MetaDataID>
        public void Dispose()
        {
            // Disconnect runs first, so handlers are detached and listeners get the Disconnected
            // state before the VideoConcat is destroyed. Disposed is raised last.
            Disconnect();
            StopVideoConcat(true);
            Disposed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Holds the grid layout and the camera/sender pairs that SplitCamera reads at Connect. Senders
    /// is kept by reference here, and SplitCamera works on its own copy.
    /// </summary>
    public class SplitCameraSettings
    {
        public int Rows { get; set; }

        public int Columns { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public bool Crop { get; set; }

        /// <summary>
        /// Recomputed on every read from the current Width, Height, Rows and Columns.
        /// </summary>
        public OzResolution CellResolution { get { return CalculateCellResolution(); } }

        public List<KeyValuePair<ICamera, IVideoSender>> Senders { get; set; }

        /// <summary>
        /// The defaults give a single 640x480 cell with no cropping.
        /// </summary>
        public SplitCameraSettings(List<KeyValuePair<ICamera, IVideoSender>> sources, int width = 640, int height = 480, int rows = 1, int columns = 1, bool crop = false)
        {
            Senders = sources;
            Width = width;
            Height = height;
            Rows = rows;
            Columns = columns;
            Crop = crop;
        }

        private OzResolution CalculateCellResolution()
        {
            // A zero or negative row or column count gives null.
            if (Columns <= 0 || Rows <= 0) return null;
            // Cell width is truncated, then rounded down to a multiple of 4, while height is only
            // truncated. For 640x480 in 3 columns and 2 rows: 640/3 = 213.33 truncates to 213, and
            // 213/4*4 = 212; 480/2 = 240, so each cell is 212x240.
            var cellWidth = (int)((double)Width / Columns) / 4 * 4;
            var cellHeight = (int)((double)Height / Rows);
            return new OzResolution(cellWidth, cellHeight);
        }
    }
}
