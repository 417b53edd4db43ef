using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Common
{
  /// <summary>
  /// DOT11_SSID: a length and up to 32 octets (36 bytes). The layout matches the native struct, so
  /// it can be embedded in the wlanapi structs that are read with Marshal.PtrToStructure.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public struct Dot11Ssid
  {
    public uint SsidLength;

    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
    public byte[] SsidOctets;

    /// <summary>
    /// The SSID octets as text (UTF-8, which covers plain ASCII names).
    /// </summary>
    public string Ssid
    {
      get
      {
        if (SsidOctets == null)
          return string.Empty;
        int lLen = (int)Math.Min(SsidLength, (uint)SsidOctets.Length);
        return Encoding.UTF8.GetString(SsidOctets, 0, lLen);
      }
    }

    public override string ToString()
    {
      return Ssid;
    }
  }
}
