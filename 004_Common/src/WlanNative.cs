using System;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Common
{
  /// <summary>
  /// Declarations of the Native WiFi API (wlanapi.dll, Windows Vista and later) used by WlanClient,
  /// WlanInterface and WlanHostedNetwork. Every function returns a Win32 error code (0 = success);
  /// every list or buffer it returns is owned by wlanapi and must be released with WlanFreeMemory.
  /// </summary>
  internal static class WlanNative
  {
    #region Constants
    /// <summary>
    /// Client version 2 (Windows Vista and later); the hosted network functions need it.
    /// </summary>
    internal const uint WLAN_CLIENT_VERSION_VISTA = 2;

    internal const int ERROR_SUCCESS = 0;

    /// <summary>
    /// Offset of the first element in WLAN_INTERFACE_INFO_LIST, WLAN_PROFILE_INFO_LIST and
    /// WLAN_AVAILABLE_NETWORK_LIST (after dwNumberOfItems and dwIndex).
    /// </summary>
    private const int ListHeaderSize = 8;
    #endregion

    #region Enums
    /// <summary>
    /// WLAN_INTF_OPCODE (only the value used).
    /// </summary>
    internal enum WLAN_INTF_OPCODE
    {
      wlan_intf_opcode_interface_state = 6
    }

    /// <summary>
    /// WLAN_HOSTED_NETWORK_OPCODE.
    /// </summary>
    internal enum WLAN_HOSTED_NETWORK_OPCODE
    {
      wlan_hosted_network_opcode_connection_settings = 0,
      wlan_hosted_network_opcode_security_settings = 1,
      wlan_hosted_network_opcode_station_profile = 2,
      wlan_hosted_network_opcode_enable = 3
    }
    #endregion

    #region Structs
    /// <summary>
    /// WLAN_INTERFACE_INFO, 532 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct WLAN_INTERFACE_INFO
    {
      public Guid InterfaceGuid;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
      public string strInterfaceDescription;
      public WlanInterfaceState isState;
    }

    /// <summary>
    /// WLAN_PROFILE_INFO, 516 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct WLAN_PROFILE_INFO
    {
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
      public string strProfileName;
      public uint dwFlags;
    }

    /// <summary>
    /// WLAN_AVAILABLE_NETWORK, 628 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct WLAN_AVAILABLE_NETWORK
    {
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
      public string strProfileName;
      public Dot11Ssid dot11Ssid;
      public Dot11BssType dot11BssType;
      public uint uNumberOfBssids;
      [MarshalAs(UnmanagedType.Bool)]
      public bool bNetworkConnectable;
      public uint wlanNotConnectableReason;
      public uint uNumberOfPhyTypes;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
      public Dot11PhyType[] dot11PhyTypes;
      [MarshalAs(UnmanagedType.Bool)]
      public bool bMorePhyTypes;
      public uint wlanSignalQuality;
      [MarshalAs(UnmanagedType.Bool)]
      public bool bSecurityEnabled;
      public Dot11AuthAlgorithm dot11DefaultAuthAlgorithm;
      public Dot11CipherAlgorithm dot11DefaultCipherAlgorithm;
      public uint dwFlags;
      public uint dwReserved;
    }

    /// <summary>
    /// WLAN_CONNECTION_PARAMETERS; the pointers make it 24 bytes on 32 bit and 40 bytes on 64 bit.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct WLAN_CONNECTION_PARAMETERS
    {
      public WlanConnectionMode wlanConnectionMode;
      [MarshalAs(UnmanagedType.LPWStr)]
      public string strProfile;
      public IntPtr pDot11Ssid;
      public IntPtr pDesiredBssidList;
      public Dot11BssType dot11BssType;
      public uint dwFlags;
    }

    /// <summary>
    /// WLAN_HOSTED_NETWORK_CONNECTION_SETTINGS, 40 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct WLAN_HOSTED_NETWORK_CONNECTION_SETTINGS
    {
      public Dot11Ssid hostedNetworkSSID;
      public uint dwMaxNumberOfPeers;
    }

    /// <summary>
    /// WLAN_HOSTED_NETWORK_STATUS up to dwNumberOfPeers (40 bytes); the variable PeerList that
    /// follows is not read.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct WLAN_HOSTED_NETWORK_STATUS
    {
      public WlanHostedNetworkState HostedNetworkState;
      public Guid IPDeviceID;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
      public byte[] wlanHostedNetworkBSSID;
      public Dot11PhyType dot11PhyType;
      public uint ulChannelFrequency;
      public uint dwNumberOfPeers;
    }
    #endregion

    #region Client handle
    /// <summary>
    /// Handle of WlanOpenHandle, closed with WlanCloseHandle when disposed or finalized.
    /// </summary>
    internal sealed class WlanClientHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
      private WlanClientHandle()
        : base(true)
      {
      }

      protected override bool ReleaseHandle()
      {
        return WlanCloseHandle(handle, IntPtr.Zero) == ERROR_SUCCESS;
      }
    }
    #endregion

    #region wlanapi.dll
    [DllImport("wlanapi.dll")]
    internal static extern int WlanOpenHandle(uint dwClientVersion, IntPtr pReserved, out uint pdwNegotiatedVersion, out WlanClientHandle phClientHandle);

    [DllImport("wlanapi.dll")]
    internal static extern int WlanCloseHandle(IntPtr hClientHandle, IntPtr pReserved);

    [DllImport("wlanapi.dll")]
    internal static extern void WlanFreeMemory(IntPtr pMemory);

    [DllImport("wlanapi.dll")]
    internal static extern int WlanEnumInterfaces(WlanClientHandle hClientHandle, IntPtr pReserved, out IntPtr ppInterfaceList);

    [DllImport("wlanapi.dll")]
    internal static extern int WlanQueryInterface(WlanClientHandle hClientHandle, [In] ref Guid pInterfaceGuid, WLAN_INTF_OPCODE OpCode, IntPtr pReserved, out uint pdwDataSize, out IntPtr ppData, out uint pWlanOpcodeValueType);

    [DllImport("wlanapi.dll")]
    internal static extern int WlanGetProfileList(WlanClientHandle hClientHandle, [In] ref Guid pInterfaceGuid, IntPtr pReserved, out IntPtr ppProfileList);

    [DllImport("wlanapi.dll")]
    internal static extern int WlanGetAvailableNetworkList(WlanClientHandle hClientHandle, [In] ref Guid pInterfaceGuid, uint dwFlags, IntPtr pReserved, out IntPtr ppAvailableNetworkList);

    /// <summary>
    /// pdwFlags is in/out: 0 on input asks for the profile as stored (key material protected).
    /// </summary>
    [DllImport("wlanapi.dll", CharSet = CharSet.Unicode)]
    internal static extern int WlanGetProfile(WlanClientHandle hClientHandle, [In] ref Guid pInterfaceGuid, [MarshalAs(UnmanagedType.LPWStr)] string strProfileName, IntPtr pReserved, out IntPtr pstrProfileXml, ref uint pdwFlags, out uint pdwGrantedAccess);

    [DllImport("wlanapi.dll", CharSet = CharSet.Unicode)]
    internal static extern int WlanSetProfile(WlanClientHandle hClientHandle, [In] ref Guid pInterfaceGuid, uint dwFlags, [MarshalAs(UnmanagedType.LPWStr)] string strProfileXml, [MarshalAs(UnmanagedType.LPWStr)] string strAllUserProfileSecurity, [MarshalAs(UnmanagedType.Bool)] bool bOverwrite, IntPtr pReserved, out uint pdwReasonCode);

    [DllImport("wlanapi.dll", CharSet = CharSet.Unicode)]
    internal static extern int WlanDeleteProfile(WlanClientHandle hClientHandle, [In] ref Guid pInterfaceGuid, [MarshalAs(UnmanagedType.LPWStr)] string strProfileName, IntPtr pReserved);

    [DllImport("wlanapi.dll")]
    internal static extern int WlanConnect(WlanClientHandle hClientHandle, [In] ref Guid pInterfaceGuid, [In] ref WLAN_CONNECTION_PARAMETERS pConnectionParameters, IntPtr pReserved);

    [DllImport("wlanapi.dll")]
    internal static extern int WlanDisconnect(WlanClientHandle hClientHandle, [In] ref Guid pInterfaceGuid, IntPtr pReserved);

    [DllImport("wlanapi.dll")]
    internal static extern int WlanScan(WlanClientHandle hClientHandle, [In] ref Guid pInterfaceGuid, IntPtr pDot11Ssid, IntPtr pIeData, IntPtr pReserved);

    [DllImport("wlanapi.dll")]
    internal static extern int WlanHostedNetworkQueryProperty(WlanClientHandle hClientHandle, WLAN_HOSTED_NETWORK_OPCODE OpCode, out uint pdwDataSize, out IntPtr ppvData, out uint pWlanOpcodeValueType, IntPtr pvReserved);

    [DllImport("wlanapi.dll")]
    internal static extern int WlanHostedNetworkQueryStatus(WlanClientHandle hClientHandle, out IntPtr ppWlanHostedNetworkStatus, IntPtr pvReserved);

    [DllImport("wlanapi.dll")]
    internal static extern int WlanHostedNetworkQuerySecondaryKey(WlanClientHandle hClientHandle, out uint pdwKeyLength, out IntPtr ppucKeyData, [MarshalAs(UnmanagedType.Bool)] out bool pbIsPassPhrase, [MarshalAs(UnmanagedType.Bool)] out bool pbPersistent, out uint pFailReason, IntPtr pvReserved);

    [DllImport("wlanapi.dll")]
    internal static extern int WlanHostedNetworkForceStop(WlanClientHandle hClientHandle, out uint pFailReason, IntPtr pvReserved);
    #endregion

    #region Helpers
    /// <summary>
    /// Win32Exception for a failed call. Its HResult is E_FAIL (-2147467259) whatever the code;
    /// NativeErrorCode holds the Win32 error (e.g. 1062 when the WLAN service is not running).
    /// </summary>
    internal static void ThrowIfError(int aError)
    {
      if (aError != ERROR_SUCCESS)
        throw new Win32Exception(aError);
    }

    /// <summary>
    /// Copies the elements of a WLAN_*_LIST (dwNumberOfItems, dwIndex, then the items) and frees the
    /// list.
    /// </summary>
    internal static T[] ReadListAndFree<T>(IntPtr aList) where T : struct
    {
      try
      {
        int lCount = Marshal.ReadInt32(aList, 0);
        int lSize = Marshal.SizeOf(typeof(T));
        T[] lItems = new T[lCount];
        for (int i = 0; i < lCount; i++)
          lItems[i] = (T)Marshal.PtrToStructure(IntPtr.Add(aList, ListHeaderSize + i * lSize), typeof(T));
        return lItems;
      }
      finally
      {
        WlanFreeMemory(aList);
      }
    }

    /// <summary>
    /// Copies one struct returned by wlanapi and frees the buffer.
    /// </summary>
    internal static T ReadAndFree<T>(IntPtr aData) where T : struct
    {
      try
      {
        return (T)Marshal.PtrToStructure(aData, typeof(T));
      }
      finally
      {
        WlanFreeMemory(aData);
      }
    }

    /// <summary>
    /// The System.Net.NetworkInformation interface whose Id ("{GUID}") is aGuid, or null.
    /// </summary>
    internal static NetworkInterface FindNetworkInterface(Guid aGuid)
    {
      foreach (NetworkInterface lNic in NetworkInterface.GetAllNetworkInterfaces())
      {
        Guid lId;
        if (Guid.TryParse(lNic.Id, out lId) && lId == aGuid)
          return lNic;
      }
      return null;
    }
    #endregion
  }
}
