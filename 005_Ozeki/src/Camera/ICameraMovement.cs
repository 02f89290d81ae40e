namespace Ozeki.Camera
{
    /// <summary>
    /// ICameraMovement offers basic movement and zoom functions and settings.
    /// </summary>
    public interface ICameraMovement
    {
        /// <summary>
        /// Gets the maximum preset the camera can handle.
        /// </summary>
        int MaxPreset { get; }
        /// <summary>
        /// Returns boolean value, that decides if the panning, vertical tilting and zooming is supported by the camera or not.
        /// </summary>
        bool IsPTZSupported { get; }
        /// <summary>
        /// Returns boolean value, that decides if the preset panning, tilting and zooming is supported by the camera or not.
        /// </summary>
        bool IsPresetSupported { get; }
        /// <summary>
        /// Returns boolean value, that decides if the center positioning panning, tilting and zooming is supported by the camera or not.
        /// </summary>
        bool IsHomeSupported { get; }
        /// <summary>
        /// Maximum speed of the lateral turning of the camera.
        /// </summary>
        float MaxAbsolutePanSpeed { get; }
        /// <summary>
        /// Maximum speed of the vertical turning of the camera.
        /// </summary>
        float MaxAbsoluteTiltSpeed { get; }
        /// <summary>
        /// Maximum speed of the zooming in and out of the camera.
        /// </summary>
        float MaxAbsoluteZoomSpeed { get; }
        /// <summary>
        /// Maximum speed of the lateral turning by requests.
        /// </summary>
        float MaxContinuousPanSpeed { get; }
        /// <summary>
        /// Maximum speed of the vertical turning by requests.
        /// </summary>
        float MaxContinuousTiltSpeed { get; }
        /// <summary>
        /// Maximum speed of the zooming in and out by requests.
        /// </summary>
        float MaxContinuousZoomSpeed { get; }
        /// <summary>
        /// Maximum speed of the lateral turning related to the current speed.
        /// </summary>
        float MaxRelativePanSpeed { get; }
        /// <summary>
        /// Maximum speed of the vertical turning related to the current speed.
        /// </summary>
        float MaxRelativeTiltSpeed { get; }
        /// <summary>
        /// Maximum speed of the zooming in and out related to the current speed.
        /// </summary>
        float MaxRelativeZoomSpeed { get; }
        /// <summary>
        /// Gets or sets the current speed of the lateral turning.
        /// </summary>
        float CurrentAbsolutePanSpeed { get; set; }
        /// <summary>
        /// Gets or sets the current speed of the vertical turning.
        /// </summary>
        float CurrentAbsoluteTiltSpeed { get; set; }
        /// <summary>
        /// Gets or sets the current speed of the zooming in and out.
        /// </summary>
        float CurrentAbsoluteZoomSpeed { get; set; }
        /// <summary>
        /// Gets or sets the current speed of the lateral turning by requests.
        /// </summary>
        float CurrentContinuousPanSpeed { get; set; }
        /// <summary>
        /// Gets or sets the current speed of the vertical turning by requests.
        /// </summary>
        float CurrentContinuousTiltSpeed { get; set; }
        /// <summary>
        /// Gets or sets the current speed of the zooming in and out by requests.
        /// </summary>
        float CurrentContinuousZoomSpeed { get; set; }
        /// <summary>
        /// Gets or sets the current speed of the lateral turning related to the current speed.
        /// </summary>
        float CurrentRelativePanSpeed { get; set; }
        /// <summary>
        /// Gets or sets the current speed of the vertical turning related to the current speed.
        /// </summary>
        float CurrentRelativeTiltSpeed { get; set; }
        /// <summary>
        /// Gets or sets the current speed of the zooming in and out related to the current speed.
        /// </summary>
        float CurrentRelativeZoomSpeed { get; set; }
        /// <summary>
        /// Gets or sets the current setting of the camera panning speed.
        /// </summary>
        float PanSpeed { get; set; }
        /// <summary>
        /// Gets or sets the current setting of the camera tilting speed.
        /// </summary>
        float TiltSpeed { get; set; }
        /// <summary>
        /// Gets or sets the current setting of the camera zoom in and zoom out speed.
        /// </summary>
        float ZoomSpeed { get; set; }
        /// <summary>
        /// A method that moves the camera directly first to its preset position of the panning and tilting and then the preset position of the zooming.
        /// </summary>
        /// <param name="panTilt">The panning and tilting direction where the movement ends</param>
        /// <param name="zoom">The zooming direction where the movement ends</param>
        void AbsoluteMove(MoveDirection panTilt, MoveDirection zoom);
        /// <summary>
        /// A method that enables the process of moving the camera panning and tilting continuously in the indicated direction
        /// until the @Ozeki.Camera.ICameraMovement.StopMovement(), @Ozeki.Camera.ICameraMovement.ContinuousMove(Ozeki.Camera.MoveDirection) 
        /// or the @Ozeki.Camera.ICameraMovement.LimitedMovement(Ozeki.Camera.MoveDirection) is called.
        /// You can also use this method to move th camera constantely within a time frame.
        /// </summary>
        /// <param name="panTilt">The direction the camera moves</param>
        /// <param name="continuousMove">Move the camera continoiusly</param>
        /// <param name="sec">Moving duration in seconds</param>
        void ContinuousMove(MoveDirection panTilt, bool continuousMove = true, double sec = 0.0);
        /// <summary>
        /// Method that initialise a movement based on the @Ozeki.Camera.MoveDirection direction, and stops the movement on the current limit of that direction.
        /// The @Ozeki.Camera.MoveDirection direction and limits are defined at the initialisation of the camera.
        /// </summary>
        /// <param name="panTilt">Preset panning and tilting direction and limit that the camera uses</param>
        void LimitedMovement(MoveDirection panTilt);
        /// <summary>
        /// A method that directly moves the camera first horisontally the panning and then vertically the tilting defined in degrees, and then zooms in or out by the defined range. 
        /// </summary>
        /// <param name="panTilt">The panning and tilting direction that the camera moves</param>
        /// <param name="zoom">The zoom in or zoom out direction that the camera moves</param>
        void RelativeMove(MoveDirection panTilt, MoveDirection zoom);
        /// <summary>
        /// A method that enables or disable the limiter of the panning function of the camera.
        /// </summary>
        /// <param name="enabled">Enable(<c>true</c>) or disable(<c>false</c>) the panning limiter.</param>
        /// <param name="sec">Activate limit timer in seconds</param>
        void SetPanLimit(bool enabled, double? sec = null);
        /// <summary>
        /// A method that enables or disable the limiter of the tilting tilting of the camera.
        /// </summary>
        /// <param name="enabled">Enable(<c>true</c>) or disable(<c>false</c>) the tilting limiter.</param>
        /// <param name="sec">Activate limit timer in seconds</param>
        void SetTiltLimit(bool enabled, double? sec = null);
        /// <summary>
        /// A method that zooms the camera in or out.
        /// </summary>
        /// <param name="zoom">Zoom in or zoom out parameter.</param>
        /// <param name="continuousMove">Zoom continuously, until it hits the endpoint, or a stop command recived.</param>
        /// <param name="sec">Zooming duration in seconds.</param>
        void Zoom(MoveDirection zoom, bool continuousMove = true, double sec = 0.0);
        /// <summary>
        /// A method that enables the camera to move continuously "right to left" or "up and down".
        /// </summary>
        /// <param name="direction">"Left to right" or "Up and down"</param>
        /// <param name="duration">Movement duration in seconds.</param>
        void Patrol(PatrolDirection direction, double duration);
        /// <summary>
        /// A method that stops the current movement of the camera.
        /// </summary>
        void StopMovement();
        /// <summary>
        /// A method that sets the home position of the camera.
        /// </summary>
        void SetHome();
        /// <summary>
        /// A method that moves the caera to the preset home position.
        /// </summary>
        void GoToHome();
    }
}
