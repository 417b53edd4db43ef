using System;

namespace Common
{
  /// <summary>
  /// An entry of WlanInterface.GetProfiles (WLAN_PROFILE_INFO).
  /// </summary>
  public class WlanProfileInfo
  {
    public WlanProfileInfo(string aProfileName)
    {
      ProfileName = aProfileName;
    }

    public string ProfileName { get; private set; }
  }
}
