using Microsoft.Win32;
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace Common
{
  public static partial class UP
  {
    #region Network adapters
    /// <summary>
    /// The registry key of the network adapter classes; below it {guid}\Connection holds each
    /// adapter's PnP instance ID.
    /// </summary>
    private const string NetworkAdapterClassKey = @"SYSTEM\CurrentControlSet\Control\Network\{4D36E972-E325-11CE-BFC1-08002BE10318}\";

    /// <summary>
    /// The registry key with each adapter's TCP/IP configuration ({guid}: EnableDHCP, IPAddress,
    /// SubnetMask, DefaultGateway).
    /// </summary>
    private const string TcpipInterfacesKey = @"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters\Interfaces\";

    /// <summary>
    /// The PnP instance ID (e.g. PCI\VEN_...) of the network adapter with the interface GUID
    /// aGuid, as devcon takes it; null when the adapter isn't registered.
    /// </summary>
    public static string GetNetworkCardPnpInstanceID(Guid aGuid)
    {
      using (RegistryKey lKey = Registry.LocalMachine.OpenSubKey(NetworkAdapterClassKey + aGuid.ToString("B").ToUpperInvariant() + @"\Connection"))
      {
        return lKey == null ? null : lKey.GetValue(@"PnpInstanceID") as string;
      }
    }

    /// <summary>
    /// True when one of the IPv4 addresses in aAddresses is aIPAddress with the subnet mask
    /// aSubnetMask.
    /// </summary>
    public static bool IpV4AndSubnetMaskOK(UnicastIPAddressInformationCollection aAddresses, IPAddress aIPAddress, IPAddress aSubnetMask)
    {
      foreach (UnicastIPAddressInformation lAddress in aAddresses)
      {
        if (lAddress.Address.AddressFamily == AddressFamily.InterNetwork
          && lAddress.Address.Equals(aIPAddress)
          && aSubnetMask.Equals(lAddress.IPv4Mask))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Gives the adapter named aInterfaceName the fixed IPv4 address aIPAddress with the subnet
    /// mask aSubnetMask and no gateway, with netsh as administrator. True when netsh succeeded.
    /// </summary>
    public static bool NetshSetIPAddressAndSubnetMask(string aInterfaceName, IPAddress aIPAddress, IPAddress aSubnetMask)
    {
      // Positional parameters, which every netsh version takes: name, source, address, mask,
      // gateway.
      bool lResult = CommandOK(@"netsh.exe", true, string.Format(@"interface ip set address ""{0}"" static {1} {2} none", aInterfaceName, aIPAddress, aSubnetMask));
      DbgView(@"NetshSetIPAddressAndSubnetMask(Interface={0}, IPAddress={1}, SubnetMask={2})={3}", aInterfaceName, aIPAddress, aSubnetMask, lResult);
      return lResult;
    }

    /// <summary>
    /// Enables or disables a network adapter as administrator: first with netsh by its name
    /// aInterfaceName, and when that fails (e.g. Windows XP can't do it for WLAN adapters) with
    /// devcon by its PnP instance ID aPnpInstanceID. devcon is taken from the program's directory
    /// when it lies there, otherwise from the search path. True when one of them succeeded.
    /// </summary>
    public static bool NetshOrDevConEnableAdapter(string aInterfaceName, string aPnpInstanceID, bool aEnable)
    {
      bool lResult = false;
      if (!string.IsNullOrEmpty(aInterfaceName))
      {
        lResult = CommandOK(@"netsh.exe", true, string.Format(@"interface set interface name=""{0}"" admin={1}", aInterfaceName, aEnable ? @"enabled" : @"disabled"));
      }
      if (!lResult && !string.IsNullOrEmpty(aPnpInstanceID))
      {
        string lDevCon = Path.Combine(ApplicationStartupPath, @"devcon.exe");
        if (!File.Exists(lDevCon))
        {
          lDevCon = @"devcon.exe";
        }
        // devcon ends with 0 when done and with 1 when done but a restart is needed.
        int? lExitCode = CommandExitCode(lDevCon, true, string.Format(@"{0} ""@{1}""", aEnable ? @"enable" : @"disable", aPnpInstanceID));
        lResult = lExitCode == 0 || lExitCode == 1;
      }
      DbgView(@"NetshOrDevConEnableAdapter(Interface={0}, PnpInstanceID={1}, Enable={2})={3}", aInterfaceName, aPnpInstanceID, aEnable, lResult);
      return lResult;
    }
    #endregion

    #region WLAN
    /// <summary>
    /// Whether the WLAN adapter aInterface has the IPv4 address aIPAddress with the subnet mask
    /// aSubnetMask: in its current addresses, or in its fixed TCP/IP configuration, which also
    /// holds while the adapter is disconnected. null when neither can be read.
    /// aRoutesExist is only determined when it comes in as null (callers pass false to save the
    /// work): then it becomes true when the adapter has a default gateway, i.e. routes beyond its
    /// own subnet, which a static configuration for the sensor network must not have.
    /// </summary>
    public static bool? WlanContainsIPAddressesAndSubnetMasks(WlanInterface aInterface, IPAddress aIPAddress, IPAddress aSubnetMask, ref bool? aRoutesExist)
    {
      try
      {
        bool lContains = false;
        bool lRead = false;
        bool lGateway = false;
        NetworkInterface lNetworkInterface = aInterface.NetworkInterface;
        if (lNetworkInterface != null)
        {
          IPInterfaceProperties lProperties = lNetworkInterface.GetIPProperties();
          lRead = true;
          lContains = IpV4AndSubnetMaskOK(lProperties.UnicastAddresses, aIPAddress, aSubnetMask);
          foreach (GatewayIPAddressInformation lGatewayAddress in lProperties.GatewayAddresses)
          {
            if (lGatewayAddress.Address.AddressFamily == AddressFamily.InterNetwork && !lGatewayAddress.Address.Equals(IPAddress.Any))
            {
              lGateway = true;
            }
          }
        }
        using (RegistryKey lKey = Registry.LocalMachine.OpenSubKey(TcpipInterfacesKey + aInterface.Guid.ToString("B").ToUpperInvariant()))
        {
          if (lKey != null)
          {
            lRead = true;
            if (!lContains && !(lKey.GetValue(@"EnableDHCP") is int lDhcp && lDhcp != 0))
            {
              string[] lAddresses = lKey.GetStrings(@"IPAddress");
              string[] lMasks = lKey.GetStrings(@"SubnetMask");
              if (lAddresses != null && lMasks != null)
              {
                for (int i = 0; i < lAddresses.Length && i < lMasks.Length; i++)
                {
                  IPAddress lAddress, lMask;
                  if (IPAddress.TryParse(lAddresses[i], out lAddress) && IPAddress.TryParse(lMasks[i], out lMask)
                    && lAddress.Equals(aIPAddress) && lMask.Equals(aSubnetMask))
                  {
                    lContains = true;
                    break;
                  }
                }
              }
            }
            string[] lGateways = lKey.GetStrings(@"DefaultGateway");
            if (lGateways != null)
            {
              foreach (string lGatewayText in lGateways)
              {
                if (!string.IsNullOrWhiteSpace(lGatewayText))
                {
                  lGateway = true;
                }
              }
            }
          }
        }
        if (!lRead)
        {
          return null;
        }
        if (aRoutesExist == null)
        {
          aRoutesExist = lGateway;
        }
        return lContains;
      }
      catch (Exception ex)
      {
        DbgView(@"WlanContainsIPAddressesAndSubnetMasks({0}): {1}", aInterface.Name, ex.Message);
        return null;
      }
    }

    /// <summary>
    /// The first WLAN adapter of aClient that has the IPv4 address aIPAddress with the subnet mask
    /// aSubnetMask (see WlanContainsIPAddressesAndSubnetMasks, also for aRoutesExist), or null.
    /// </summary>
    public static WlanInterface WlanGetInterfaceWithIPAddressesAndSubnetMasks(WlanClient aClient, IPAddress aIPAddress, IPAddress aSubnetMask, ref bool? aRoutesExist)
    {
      if (aClient == null)
      {
        return null;
      }
      foreach (WlanInterface lInterface in aClient.Interfaces)
      {
        bool? lRoutesExist = aRoutesExist;
        if (WlanContainsIPAddressesAndSubnetMasks(lInterface, aIPAddress, aSubnetMask, ref lRoutesExist) == true)
        {
          aRoutesExist = lRoutesExist;
          return lInterface;
        }
      }
      return null;
    }

    /// <summary>
    /// Restarts the WLAN connection of aInterface: disconnects it from the network it is on (e.g.
    /// one that gave it an address by DHCP) and starts a scan, so the caller can connect it to
    /// the wanted network. With aWait the call waits (at most 5 s) until the adapter reports
    /// Disconnected. aInterface stays valid (a WlanInterface queries its adapter by GUID each
    /// time), so aClient is not needed to fetch it anew.
    /// </summary>
    public static void WlanRestart(WlanClient aClient, ref WlanInterface aInterface, bool aWait)
    {
      DbgView(@"WlanRestart({0}): State={1}", aInterface.Name, aInterface.State);
      if (aInterface.State != WlanInterfaceState.Disconnected)
      {
        aInterface.Disconnect();
      }
      if (aWait)
      {
        DateTime lEnd = DateTime.Now.AddSeconds(5);
        while (aInterface.State != WlanInterfaceState.Disconnected && DateTime.Now < lEnd)
        {
          Thread.Sleep(100);
        }
      }
      try
      {
        aInterface.Scan();
      }
      catch (Exception ex)
      {
        // A scan already running or a switched-off radio only costs the fresh network list.
        DbgView(@"WlanRestart({0}): Scan: {1}", aInterface.Name, ex.Message);
      }
      DbgView(@"WlanRestart({0}): State={1}", aInterface.Name, aInterface.State);
    }
    #endregion
  }
}
