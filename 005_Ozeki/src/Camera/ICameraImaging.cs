namespace Ozeki.Camera
{
    /// <summary>
    /// ICameraImaging offers methods and properties for imaging of a camera. 
    /// It contains all the needed parameters colors of the connected camera.
    /// </summary>
    public interface ICameraImaging
    {
        /// <summary>
        /// Indicates whether BackLightCompensation is supported or not
        /// </summary>
        bool IsBackLightCompensationSupported { get; }
        /// <summary>
        /// Indicates whether Brightness is supported or not
        /// </summary>
        bool IsBrightnessSupported { get; }
        /// <summary>
        /// Indicates whether ColorSaturation is supported or not
        /// </summary>
        bool IsColorSaturationSupported { get; }
        /// <summary>
        /// Indicates whether Contrast is supported or not
        /// </summary>
        bool IsContrastSupported { get; }
        /// <summary>
        /// Indicates whether Sharpness is supported or not
        /// </summary>
        bool IsSharpnessSupported { get; }
        /// <summary>
        /// Indicates whether WhiteBalance is supported or not
        /// </summary>
        bool IsWhiteBalanceSupported { get; }
        /// <summary>
        /// Returns the interval of the BackLightCompensation level's valid values
        /// </summary>
        FloatInterval BackLightInterval { get; }
        /// <summary>
        /// Returns the interval of the Brightness level's valid values
        /// </summary>
        FloatInterval BrightnessInterval { get; }
        /// <summary>
        /// Returns the interval of the ColorSaturation level's valid values
        /// </summary>
        FloatInterval ColorSaturationInterval { get; }
        /// <summary>
        /// Returns the interval of the Contrast level's valid values
        /// </summary>
        FloatInterval ContrastInterval { get; }
        /// <summary>
        /// Returns the interval of the Sharpness level's valid values
        /// </summary>
        FloatInterval SharpnessInterval { get; }
        /// <summary>
        /// Returns the interval of the WhiteBalance's YbGain's level's valid values
        /// </summary>
        FloatInterval WhiteBalanceYbGainInterval { get; }
        /// <summary>
        /// Returns the interval of the WhiteBalance's YrGain's level's valid values
        /// </summary>
        FloatInterval WhiteBalanceYrGainInterval { get; }
        /// <summary>
        /// Returns the base light compensation level of the Camera
        /// </summary>
        float BackLightCompensation { get; }
        /// <summary>
        /// Returns the base brightness of the Camera
        /// </summary>
        float Brightness { get; }
        /// <summary>
        /// Returns the color saturation value of the camera
        /// </summary>
        float ColorSaturation { get; }
        /// <summary>
        /// Returns the contrast value of the camera
        /// </summary>
        float Contrast { get; }
        /// <summary>
        /// Returns the sharpness base value of the camera
        /// </summary>
        float Sharpness { get; }
        /// <summary>
        /// Returns the white balance attribute of the camera.
        /// </summary>
        ICameraWhiteBalance WhiteBalance { get; }
        /// <summary>
        /// A method, that refreshes the properties of the currently used @Ozeki.Camera.ICameraImaging interface.
        /// </summary>
        void RefreshProperties();
        /// <summary>
        /// A method, that sets the properties of the currently used @Ozeki.Camera.ICameraImaging interface.
        /// </summary>
        /// <param name="data">Interface that contains the properties to be applied to the camera</param>
        void SetAttributes(ICameraImaging data);
    }
}
