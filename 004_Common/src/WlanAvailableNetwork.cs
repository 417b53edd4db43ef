using System;

namespace Common
{
  /// <summary>
  /// An entry of WlanInterface.GetAvailableNetworkList (WLAN_AVAILABLE_NETWORK). ProfileName is
  /// empty when no profile belongs to the network.
  /// </summary>
  public class WlanAvailableNetwork
  {
    public WlanAvailableNetwork(Dot11Ssid aSsid, Dot11BssType aBssType, string aProfileName)
    {
      Ssid = aSsid;
      BssType = aBssType;
      ProfileName = aProfileName;
    }

    public Dot11Ssid Ssid { get; private set; }

    public Dot11BssType BssType { get; private set; }

    public string ProfileName { get; private set; }
  }
}
