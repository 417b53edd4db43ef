using System;
using System.Runtime.InteropServices;

namespace Common
{
  /// <summary>
  /// A session with the WLAN service (wlanapi.dll). The constructor throws a Win32Exception when
  /// the session cannot be opened (its HResult is E_FAIL; NativeErrorCode 1062 means the WLAN
  /// AutoConfig service is not running). The finalizer of the handle closes the session.
  /// </summary>
  public class WlanClient
  {
    internal WlanNative.WlanClientHandle Handle { get; private set; }

    public WlanClient()
    {
      uint lNegotiatedVersion;
      WlanNative.WlanClientHandle lHandle;
      WlanNative.ThrowIfError(WlanNative.WlanOpenHandle(WlanNative.WLAN_CLIENT_VERSION_VISTA, IntPtr.Zero, out lNegotiatedVersion, out lHandle));
      Handle = lHandle;
    }

    /// <summary>
    /// The wireless interfaces present now (WlanEnumInterfaces); enumerated anew on each call.
    /// </summary>
    public WlanInterface[] Interfaces
    {
      get
      {
        IntPtr lList;
        WlanNative.ThrowIfError(WlanNative.WlanEnumInterfaces(Handle, IntPtr.Zero, out lList));
        WlanNative.WLAN_INTERFACE_INFO[] lInfos = WlanNative.ReadListAndFree<WlanNative.WLAN_INTERFACE_INFO>(lList);
        WlanInterface[] lInterfaces = new WlanInterface[lInfos.Length];
        for (int i = 0; i < lInfos.Length; i++)
          lInterfaces[i] = new WlanInterface(this, lInfos[i].InterfaceGuid, lInfos[i].strInterfaceDescription);
        return lInterfaces;
      }
    }

    /// <summary>
    /// The wireless hosted network, or null when no adapter can host one: the status cannot be
    /// queried, or it is Unavailable although hosting is allowed. When hosting is disallowed
    /// (netsh wlan set hostednetwork mode=disallow) the state is Unavailable too; then the object is
    /// returned so that its State tells it.
    /// </summary>
    public WlanHostedNetwork HostedNetwork
    {
      get
      {
        IntPtr lData;
        if (WlanNative.WlanHostedNetworkQueryStatus(Handle, out lData, IntPtr.Zero) != WlanNative.ERROR_SUCCESS)
          return null;
        if (WlanNative.ReadAndFree<WlanNative.WLAN_HOSTED_NETWORK_STATUS>(lData).HostedNetworkState == WlanHostedNetworkState.Unavailable)
        {
          uint lSize;
          uint lValueType;
          if (WlanNative.WlanHostedNetworkQueryProperty(Handle, WlanNative.WLAN_HOSTED_NETWORK_OPCODE.wlan_hosted_network_opcode_enable, out lSize, out lData, out lValueType, IntPtr.Zero) != WlanNative.ERROR_SUCCESS)
            return null;
          bool lAllowed;
          try
          {
            lAllowed = Marshal.ReadInt32(lData) != 0;
          }
          finally
          {
            WlanNative.WlanFreeMemory(lData);
          }
          if (lAllowed)
            return null;
        }
        return new WlanHostedNetwork(this);
      }
    }
  }
}
