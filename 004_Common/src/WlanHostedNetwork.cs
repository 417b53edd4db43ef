using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;

namespace Common
{
  /// <summary>
  /// The wireless hosted network of a WlanClient (wlanapi WlanHostedNetwork* functions, Windows 7
  /// and later). The properties query the WLAN service on each read; a failing query throws a
  /// Win32Exception.
  /// </summary>
  public class WlanHostedNetwork
  {
    private readonly WlanClient Client;

    internal WlanHostedNetwork(WlanClient aClient)
    {
      Client = aClient;
    }

    private WlanNative.WLAN_HOSTED_NETWORK_STATUS QueryStatus()
    {
      IntPtr lData;
      WlanNative.ThrowIfError(WlanNative.WlanHostedNetworkQueryStatus(Client.Handle, out lData, IntPtr.Zero));
      return WlanNative.ReadAndFree<WlanNative.WLAN_HOSTED_NETWORK_STATUS>(lData);
    }

    public WlanHostedNetworkState State
    {
      get { return QueryStatus().HostedNetworkState; }
    }

    public bool Started
    {
      get { return State == WlanHostedNetworkState.Active; }
    }

    /// <summary>
    /// The virtual adapter of the hosted network (status IPDeviceID), or null when the status names
    /// none or Windows does not list it.
    /// </summary>
    public NetworkInterface NetworkInterface
    {
      get { return WlanNative.FindNetworkInterface(QueryStatus().IPDeviceID); }
    }

    /// <summary>
    /// The configured SSID (connection settings); its Ssid property is the text.
    /// </summary>
    public Dot11Ssid Ssid
    {
      get
      {
        uint lSize;
        IntPtr lData;
        uint lValueType;
        WlanNative.ThrowIfError(WlanNative.WlanHostedNetworkQueryProperty(Client.Handle, WlanNative.WLAN_HOSTED_NETWORK_OPCODE.wlan_hosted_network_opcode_connection_settings, out lSize, out lData, out lValueType, IntPtr.Zero));
        return WlanNative.ReadAndFree<WlanNative.WLAN_HOSTED_NETWORK_CONNECTION_SETTINGS>(lData).hostedNetworkSSID;
      }
    }

    /// <summary>
    /// The secondary (user) key. A passphrase comes as ASCII text with a terminating zero. With no
    /// key set, the key material is empty.
    /// </summary>
    public Key SecondaryKey
    {
      get
      {
        uint lLength;
        IntPtr lData;
        bool lIsPassPhrase;
        bool lPersistent;
        uint lFailReason;
        WlanNative.ThrowIfError(WlanNative.WlanHostedNetworkQuerySecondaryKey(Client.Handle, out lLength, out lData, out lIsPassPhrase, out lPersistent, out lFailReason, IntPtr.Zero));
        if (lData == IntPtr.Zero)
          return new Key(string.Empty, lIsPassPhrase);
        byte[] lBytes = new byte[lLength];
        try
        {
          Marshal.Copy(lData, lBytes, 0, (int)lLength);
        }
        finally
        {
          WlanNative.WlanFreeMemory(lData);
        }
        return new Key(Encoding.ASCII.GetString(lBytes).TrimEnd('\0'), lIsPassPhrase);
      }
    }

    /// <summary>
    /// Stops the hosted network for all clients (WlanHostedNetworkForceStop, needs elevated rights).
    /// Does not throw (Upat5WLAN.Dispose calls it unguarded); true if the call succeeded.
    /// </summary>
    public bool Stop()
    {
      uint lFailReason;
      return WlanNative.WlanHostedNetworkForceStop(Client.Handle, out lFailReason, IntPtr.Zero) == WlanNative.ERROR_SUCCESS;
    }

    /// <summary>
    /// A hosted network key; two keys are equal when material (case-sensitive) and kind match.
    /// </summary>
    public class Key
    {
      public Key(string aKeyMaterial, bool aIsPassPhrase)
      {
        KeyMaterial = aKeyMaterial ?? string.Empty;
        IsPassPhrase = aIsPassPhrase;
      }

      public string KeyMaterial { get; private set; }

      public bool IsPassPhrase { get; private set; }

      public override bool Equals(object aObj)
      {
        Key lOther = aObj as Key;
        return lOther != null && lOther.IsPassPhrase == IsPassPhrase && string.Equals(lOther.KeyMaterial, KeyMaterial, StringComparison.Ordinal);
      }

      public override int GetHashCode()
      {
        return KeyMaterial.GetHashCode() ^ IsPassPhrase.GetHashCode();
      }
    }
  }
}
