using System;

namespace Common
{
  /// <summary>
  /// WLAN_INTERFACE_STATE (wlanapi.h).
  /// </summary>
  public enum WlanInterfaceState
  {
    NotReady = 0,
    Connected = 1,
    AdHocNetworkFormed = 2,
    Disconnecting = 3,
    Disconnected = 4,
    Associating = 5,
    Discovering = 6,
    Authenticating = 7
  }

  /// <summary>
  /// WLAN_HOSTED_NETWORK_STATE (wlanapi.h).
  /// </summary>
  public enum WlanHostedNetworkState
  {
    Unavailable = 0,
    Idle = 1,
    Active = 2
  }

  /// <summary>
  /// dwFlags of WlanGetAvailableNetworkList (WLAN_AVAILABLE_NETWORK_INCLUDE_ALL_ADHOC_PROFILES).
  /// </summary>
  [Flags]
  public enum WlanGetAvailableNetworkFlags
  {
    IncludeAllAdhocProfiles = 0x00000001
  }

  /// <summary>
  /// dwFlags of WlanSetProfile; None stores a per-machine (all users) profile.
  /// </summary>
  [Flags]
  public enum WlanProfileFlags
  {
    None = 0
  }

  /// <summary>
  /// WLAN_CONNECTION_MODE (wlanapi.h).
  /// </summary>
  public enum WlanConnectionMode
  {
    Profile = 0
  }
}
