using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace Common
{
  /// <summary>
  /// A wireless interface of a WlanClient. Each call goes to the WLAN service; a failing call
  /// throws a Win32Exception.
  /// </summary>
  public class WlanInterface
  {
    private readonly WlanClient Client;
    private readonly string Description;

    internal WlanInterface(WlanClient aClient, Guid aGuid, string aDescription)
    {
      Client = aClient;
      Guid = aGuid;
      Description = aDescription;
    }

    public Guid Guid { get; private set; }

    /// <summary>
    /// The network adapter with the same id (GUID), or null if Windows does not list it.
    /// </summary>
    public NetworkInterface NetworkInterface
    {
      get { return WlanNative.FindNetworkInterface(Guid); }
    }

    /// <summary>
    /// The connection name (e.g. "WLAN", as netsh uses it); the adapter description if the network
    /// adapter is not listed.
    /// </summary>
    public string Name
    {
      get
      {
        NetworkInterface lNic = NetworkInterface;
        return lNic != null ? lNic.Name : Description;
      }
    }

    public WlanInterfaceState State
    {
      get
      {
        Guid lGuid = Guid;
        uint lSize;
        IntPtr lData;
        uint lValueType;
        WlanNative.ThrowIfError(WlanNative.WlanQueryInterface(Client.Handle, ref lGuid, WlanNative.WLAN_INTF_OPCODE.wlan_intf_opcode_interface_state, IntPtr.Zero, out lSize, out lData, out lValueType));
        try
        {
          return (WlanInterfaceState)Marshal.ReadInt32(lData);
        }
        finally
        {
          WlanNative.WlanFreeMemory(lData);
        }
      }
    }

    public WlanProfileInfo[] GetProfiles()
    {
      Guid lGuid = Guid;
      IntPtr lList;
      WlanNative.ThrowIfError(WlanNative.WlanGetProfileList(Client.Handle, ref lGuid, IntPtr.Zero, out lList));
      WlanNative.WLAN_PROFILE_INFO[] lInfos = WlanNative.ReadListAndFree<WlanNative.WLAN_PROFILE_INFO>(lList);
      WlanProfileInfo[] lProfiles = new WlanProfileInfo[lInfos.Length];
      for (int i = 0; i < lInfos.Length; i++)
        lProfiles[i] = new WlanProfileInfo(lInfos[i].strProfileName);
      return lProfiles;
    }

    public WlanAvailableNetwork[] GetAvailableNetworkList(WlanGetAvailableNetworkFlags aFlags)
    {
      Guid lGuid = Guid;
      IntPtr lList;
      WlanNative.ThrowIfError(WlanNative.WlanGetAvailableNetworkList(Client.Handle, ref lGuid, (uint)aFlags, IntPtr.Zero, out lList));
      WlanNative.WLAN_AVAILABLE_NETWORK[] lInfos = WlanNative.ReadListAndFree<WlanNative.WLAN_AVAILABLE_NETWORK>(lList);
      WlanAvailableNetwork[] lNetworks = new WlanAvailableNetwork[lInfos.Length];
      for (int i = 0; i < lInfos.Length; i++)
        lNetworks[i] = new WlanAvailableNetwork(lInfos[i].dot11Ssid, lInfos[i].dot11BssType, lInfos[i].strProfileName);
      return lNetworks;
    }

    /// <summary>
    /// The profile XML as stored (key material protected); throws if the profile does not exist.
    /// </summary>
    public string GetProfileXml(string aProfileName)
    {
      Guid lGuid = Guid;
      IntPtr lXml;
      uint lFlags = 0;
      uint lAccess;
      WlanNative.ThrowIfError(WlanNative.WlanGetProfile(Client.Handle, ref lGuid, aProfileName, IntPtr.Zero, out lXml, ref lFlags, out lAccess));
      try
      {
        return Marshal.PtrToStringUni(lXml);
      }
      finally
      {
        WlanNative.WlanFreeMemory(lXml);
      }
    }

    public void SetProfileXml(WlanProfileFlags aFlags, string aProfileXml, bool aOverwrite)
    {
      Guid lGuid = Guid;
      uint lReasonCode;
      WlanNative.ThrowIfError(WlanNative.WlanSetProfile(Client.Handle, ref lGuid, (uint)aFlags, aProfileXml, null, aOverwrite, IntPtr.Zero, out lReasonCode));
    }

    public void DeleteProfile(string aProfileName)
    {
      Guid lGuid = Guid;
      WlanNative.ThrowIfError(WlanNative.WlanDeleteProfile(Client.Handle, ref lGuid, aProfileName, IntPtr.Zero));
    }

    /// <summary>
    /// Starts connecting (WlanConnect returns before the connection is made).
    /// </summary>
    public void Connect(WlanConnectionMode aMode, Dot11BssType aBssType, string aProfile)
    {
      Guid lGuid = Guid;
      WlanNative.WLAN_CONNECTION_PARAMETERS lParams = new WlanNative.WLAN_CONNECTION_PARAMETERS();
      lParams.wlanConnectionMode = aMode;
      lParams.strProfile = aProfile;
      lParams.dot11BssType = aBssType;
      WlanNative.ThrowIfError(WlanNative.WlanConnect(Client.Handle, ref lGuid, ref lParams, IntPtr.Zero));
    }

    public void Disconnect()
    {
      Guid lGuid = Guid;
      WlanNative.ThrowIfError(WlanNative.WlanDisconnect(Client.Handle, ref lGuid, IntPtr.Zero));
    }

    /// <summary>
    /// Requests a scan; it completes within about 4 seconds, after which the available network list
    /// is up to date.
    /// </summary>
    public void Scan()
    {
      Guid lGuid = Guid;
      WlanNative.ThrowIfError(WlanNative.WlanScan(Client.Handle, ref lGuid, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero));
    }
  }
}
