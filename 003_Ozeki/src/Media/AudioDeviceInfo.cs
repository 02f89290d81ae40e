namespace Ozeki.Media
{
  using System.Collections.Generic;

  /// <summary>
  /// Provides audio device info.
  /// </summary>
  public class AudioDeviceInfo
  {
    /// <summary>
    /// Gets or sets the device id.
    /// </summary>
    public string DeviceID { get; set; }

    /// <summary>
    /// Gets or sets the guid.
    /// </summary>
    public string GUID { get; set; }

    /// <summary>
    /// Gets or sets the manufacturer.
    /// </summary>
    public string Manufacturer { get; set; }

    /// <summary>
    /// Gets or sets the product id.
    /// </summary>
    public short ProductID { get; set; }

    /// <summary>
    /// Gets or sets the driver version.
    /// </summary>
    public int DriverVersion { get; set; }

    /// <summary>
    /// Gets or sets the product name.
    /// </summary>
    public string ProductName { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether is default.
    /// </summary>
    public bool IsDefault { get; set; }

    /// <summary>
    /// Kept alongside SupportedFormats.
    /// </summary>
    internal List<SupportedWaveFormat> supportedFormats { get; set; }

    /// <summary>
    /// Gets the supported audio waveformats for the device.
    /// </summary>
    public List<WaveFormat> SupportedFormats { get; internal set; }

    /// <summary>
    /// Gets or sets how many channels are supported by the audio device.
    /// </summary>
    public short Channels { get; set; }

    /// <summary>
    /// Gets or sets the device type.
    /// </summary>
    public DeviceType Type { get; set; }

    /// <summary>
    /// Gets or sets the audio Api.
    /// </summary>
    public AudioApi AudioApi { get; set; }

    /// <summary>
    /// Prefers 48 kHz, 16 bit stereo, otherwise the last listed format; with none it falls back to
    /// a default WaveFormat.
    /// </summary>
    internal WaveFormat GetOptimalWaveFormat()
    {
      if (SupportedFormats == null || SupportedFormats.Count == 0)
        return new WaveFormat();
      foreach (WaveFormat format in SupportedFormats)
      {
        if (format.SampleRate == 48000 && format.BitsPerSample == 16 && format.Channels == 2)
          return format;
      }
      return SupportedFormats[SupportedFormats.Count - 1];
    }

    /// <summary>
    /// Sets the supported waveformats.
    /// </summary>
    public SupportedWaveFormat SupportedWaveFormats
    {
      set
      {
        SupportedFormats = new List<WaveFormat>();
        this.supportedFormats = new List<SupportedWaveFormat>();
        // Treats SupportedWaveFormat as flags: every enum value fully contained in the given mask
        // is added in enum order.
        foreach (SupportedWaveFormat entry in System.Enum.GetValues(typeof(SupportedWaveFormat)))
        {
          // A zero-valued enum member, if present, always matches this test.
          if ((entry & value) == entry)
          {
            supportedFormats.Add(entry);
            SupportedFormats.Add(entry.AsWaveFormat());
          }
        }
      }
    }

    /// <summary>
    /// Gets or sets the low level device info.
    /// For PortAudio devices is an acceptable value.
    /// </summary>
    public PortAudioDeviceInfo LowLevelDeviceInfo { get; set; }

    /// <summary>
    /// Constructor.
    /// DON'T USE, used only for serialization.
    /// </summary>
    public AudioDeviceInfo()
    {     
    }

    /// <summary>
    /// Instantiates the audio device info.
    /// </summary>
    /// <param name="type">Device type.</param>
    /// <param name="deviceID">Device id.</param>
    /// <param name="productName">Product name.</param>
    public AudioDeviceInfo(DeviceType type, string deviceID, string productName)
    {
      Type = type;
      DeviceID = deviceID;
      ProductName = productName;
    }

    /// <summary>
    /// Initializes an instance of AudioDeviceInfo class. All properties can be modified afterwards.
    /// </summary>
    /// <param name="type">Type of audio device.</param>
    /// <param name="deviceID">ID of audio device.</param>
    /// <param name="productName">Name of product.</param>
    /// <param name="manufacturer">Manufacturer.</param>
    /// <param name="productID">Product ID.</param>
    /// <param name="driverVersion">Version of driver - if it is supported.</param>
    /// <param name="isDefault">True if it is default.</param>
    public AudioDeviceInfo(DeviceType type, string deviceID, string productName, string manufacturer, short productID, int driverVersion, bool isDefault)
    {
      Type = type;
      DeviceID = deviceID;
      ProductName = productName;
      Manufacturer = manufacturer;
      ProductID = productID;
      DriverVersion = driverVersion;
      IsDefault = isDefault;
    }

    /// <summary>
    /// Returns string that represents the current device info. ProductName is returned.
    /// </summary>
    /// <returns>The product name of the device.</returns>
    public override string ToString()
    {
      // Returns the product name unchanged, or an empty string when it is null.
      return string.Format("{0}", ProductName);
    }

    /// <summary>
    /// Determines whether the specified object is equal to the AudioDeviceInfo instance.
    /// </summary>
    /// <param name="obj"> Object to compare to AudioDeviceInfo instance.</param>
    /// <returns>True if objcts are equal; otherwise false.</returns>
    public override bool Equals(object obj)
    {
      // GUID, IsDefault, Channels, formats and AudioApi are not compared, so devices differing
      // only in those are equal.
      AudioDeviceInfo audioDeviceInfo = obj as AudioDeviceInfo;
      if (audioDeviceInfo == null)
      {
        return false;
      }

      if (DeviceID != audioDeviceInfo.DeviceID)
      {
        return false;
      }

      if (Manufacturer != audioDeviceInfo.Manufacturer)
      {
        return false;
      }

      if (ProductID != audioDeviceInfo.ProductID)
      {
        return false;
      }

      if (DriverVersion != audioDeviceInfo.DriverVersion)
      {
        return false;
      }

      if (ProductName != audioDeviceInfo.ProductName)
      {
        return false;
      }

      if (Type != audioDeviceInfo.Type)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Returns a hash code built from the fields compared by Equals.
    /// </summary>
    /// <returns>Hash code of the device info.</returns>
    public override int GetHashCode()
    {
      unchecked
      {
        int hash = 17;
        hash = hash * 31 + (DeviceID == null ? 0 : DeviceID.GetHashCode());
        hash = hash * 31 + (Manufacturer == null ? 0 : Manufacturer.GetHashCode());
        hash = hash * 31 + ProductID.GetHashCode();
        hash = hash * 31 + DriverVersion.GetHashCode();
        hash = hash * 31 + (ProductName == null ? 0 : ProductName.GetHashCode());
        hash = hash * 31 + Type.GetHashCode();
        return hash;
      }
    }
  }
}
