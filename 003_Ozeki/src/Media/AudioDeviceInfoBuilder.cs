/*
 * Assembles one AudioDeviceInfo through chained setters: the constructor creates an empty instance
 * with the parameterless constructor, each Set method writes one property on it and returns the
 * builder, and Build hands that instance out. Properties never set keep their defaults, such as
 * null strings and zero numbers.
 */
using System.Collections.Generic;

namespace Ozeki.Media
{
  public class AudioDeviceInfoBuilder
  {
    /// <summary>
    /// The single instance shared by every setter; it is not copied, so setters called after Build
    /// still change the object Build returned.
    /// </summary>
    private AudioDeviceInfo _audioDeviceInfo;

    public AudioDeviceInfoBuilder()
    {
      this._audioDeviceInfo = new AudioDeviceInfo();
    }

    public AudioDeviceInfoBuilder SetDeviceId(string deviceID)
    {
      this._audioDeviceInfo.DeviceID = deviceID;
      return this;
    }

    public AudioDeviceInfoBuilder SetGuid(string guid)
    {
      this._audioDeviceInfo.GUID = guid;
      return this;
    }

    public AudioDeviceInfoBuilder SetManufacturer(string manufacturer)
    {
      this._audioDeviceInfo.Manufacturer = manufacturer;
      return this;
    }

    public AudioDeviceInfoBuilder SetProductId(short productId)
    {
      this._audioDeviceInfo.ProductID = productId;
      return this;
    }

    public AudioDeviceInfoBuilder SetDriverVersion(int driverVersion)
    {
      this._audioDeviceInfo.DriverVersion = driverVersion;
      return this;
    }

    public AudioDeviceInfoBuilder SetProductName(string productName)
    {
      this._audioDeviceInfo.ProductName = productName;
      return this;
    }

    public AudioDeviceInfoBuilder SetIsDefault(bool isDefault)
    {
      this._audioDeviceInfo.IsDefault = isDefault;
      return this;
    }

    /// <summary>
    /// Sets the internal list and the public SupportedFormats from it.
    /// </summary>
    public AudioDeviceInfoBuilder SetSupportedFormats(List<SupportedWaveFormat> supportedFormats)
    {
      // The caller's list itself becomes the internal list, while SupportedFormats gets a new
      // converted list, so later edits to the caller's list reach only the internal one.
      this._audioDeviceInfo.supportedFormats = supportedFormats;
      this._audioDeviceInfo.SupportedFormats = supportedFormats.ConvertAll(f => f.AsWaveFormat());
      return this;
    }

    public AudioDeviceInfoBuilder SetChannels(short channels)
    {
      this._audioDeviceInfo.Channels = channels;
      return this;
    }

    public AudioDeviceInfoBuilder SetDeviceType(DeviceType deviceType)
    {
      this._audioDeviceInfo.Type = deviceType;
      return this;
    }

    public AudioDeviceInfoBuilder SetAudioApi(AudioApi audioApi)
    {
      this._audioDeviceInfo.AudioApi = audioApi;
      return this;
    }

    public AudioDeviceInfoBuilder SetSupportedWaveFormats(SupportedWaveFormat supportedWaveFormat)
    {
      // Goes through the property setter, which rebuilds both format lists from the flag bits, so
      // it replaces what SetSupportedFormats stored; whichever call comes later wins.
      this._audioDeviceInfo.SupportedWaveFormats = supportedWaveFormat;
      return this;
    }
    
    public AudioDeviceInfoBuilder SetLowLevelDeviceInfo(PortAudioDeviceInfo lowLevelDeviceInfo)
    {
      this._audioDeviceInfo.LowLevelDeviceInfo = lowLevelDeviceInfo;
      return this;
    }

    public AudioDeviceInfo Build()
    {
      return _audioDeviceInfo;
    }
  }
}
