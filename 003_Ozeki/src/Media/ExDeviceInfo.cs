/*
 * Extension method that returns a device info's AudioApi property.
 */
namespace Ozeki.Media
{
  public static class ExDeviceInfo
  {
    public static AudioApi GetAudioApi(this AudioDeviceInfo info)
    {
      return info.AudioApi;
    }
  }
}
