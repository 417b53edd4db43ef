/*
 * Declares P/Invoke entry points into the Windows HID library hid.dll. They read device
 * attributes, serial numbers, capabilities and reports, and send feature and output reports. The
 * device calls take a SafeFileHandle, and four also have an IntPtr overload, where the handle's
 * lifetime stays with the caller. Each import sets SetLastError, so after a false return
 * Marshal.GetLastWin32Error gives the Windows error. The only managed method wraps the private
 * HidD_GetHidGuid import and returns the GUID as a value.
 */
using System;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Printing;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Windows.Media.Effects;
using System.Xml.XPath;

namespace Common
{
  public static class UsbHid
  {
    #region Konstanten
    /// <summary>
    /// The status that HidP_GetCaps and HidP_GetValueCaps return on success; their Int32 result is
    /// compared with it, since they do not return bool.
    /// </summary>
    public const int HIDP_STATUS_SUCCESS = 1114112;
    #endregion

    #region Hid.dll-Funktionen
    [DllImport("hid.dll", SetLastError = true)]
    public static extern bool HidD_FlushQueue(Microsoft.Win32.SafeHandles.SafeFileHandle hidDeviceObject);
    [DllImport("hid.dll", SetLastError = true)]
    public static extern bool HidD_FreePreparsedData(IntPtr preparsedData);
    [DllImport("hid.dll", SetLastError = true)]
    public static extern bool HidD_GetAttributes(Microsoft.Win32.SafeHandles.SafeFileHandle hidDeviceObject, ref HidD_Attributes attributes);
    [DllImport("hid.dll", SetLastError = true)]
    public static extern bool HidD_GetFeature(Microsoft.Win32.SafeHandles.SafeFileHandle hidDeviceObject, byte[] lpReportBuffer, int reportBufferLength);
    [DllImport("hid.dll", SetLastError = true)]
    public static extern bool HidD_GetInputReport(Microsoft.Win32.SafeHandles.SafeFileHandle hidDeviceObject, byte[] lpReportBuffer, int reportBufferLength);
    [DllImport("hid.dll", SetLastError = true)]
    static extern void HidD_GetHidGuid(ref Guid hidGuid);
    [DllImport("hid.dll", SetLastError = true)]
    public static extern bool HidD_GetNumInputBuffers(Microsoft.Win32.SafeHandles.SafeFileHandle hidDeviceObject, ref Int32 numberBuffers);
    /// <summary>
    /// The preparsed data is allocated by the system and has to be released with
    /// HidD_FreePreparsedData once HidP_GetCaps or HidP_GetValueCaps no longer need it.
    /// </summary>
    [DllImport("hid.dll", SetLastError = true)]
    public static extern bool HidD_GetPreparsedData(Microsoft.Win32.SafeHandles.SafeFileHandle hidDeviceObject, ref IntPtr preparsedData);
    [DllImport("hid.dll", SetLastError = true)]
    public static extern bool HidD_SetFeature(Microsoft.Win32.SafeHandles.SafeFileHandle hidDeviceObject, byte[] lpReportBuffer, int reportBufferLength);
    [DllImport("hid.dll", SetLastError = true)]
    public static extern bool HidD_SetNumInputBuffers(Microsoft.Win32.SafeHandles.SafeFileHandle hidDeviceObject, int numberBuffers);
    [DllImport("hid.dll", SetLastError = true)]
    public static extern bool HidD_SetOutputReport(Microsoft.Win32.SafeHandles.SafeFileHandle hidDeviceObject, byte[] lpReportBuffer, int reportBufferLength);
    /// <summary>
    /// Takes the preparsed data pointer, not a device handle, and fills the HidpCaps structure
    /// passed by reference.
    /// </summary>
    [DllImport("hid.dll", SetLastError = true)]
    public static extern Int32 HidP_GetCaps(IntPtr preparsedData, ref HidpCaps capabilities);
    [DllImport("hid.dll", SetLastError = true)]
    public static extern Int32 HidP_GetValueCaps(Int32 reportType, Byte[] valueCaps, ref Int32 valueCapsLength, IntPtr preparsedData);
    /// <summary>
    /// The device writes the serial number into Buffer as a UTF-16 string, so it is decoded as
    /// Unicode; BufferLength counts bytes.
    /// </summary>
    [DllImport("hid.dll", SetLastError = true)]
    public static extern bool HidD_GetSerialNumberString(Microsoft.Win32.SafeHandles.SafeFileHandle hididDeviceObject, Byte[] Buffer, Int32 BufferLength);
    [DllImport("hid.dll", SetLastError = true)]
    public static extern bool HidD_GetPreparsedData(IntPtr hidDeviceObject, ref IntPtr preparsedData);
    [DllImport("hid.dll", SetLastError = true)]
    public static extern bool HidD_SetNumInputBuffers(IntPtr hidDeviceObject, Int32 numberBuffers);
    [DllImport("hid.dll", SetLastError = true)]
    public static extern bool HidD_GetSerialNumberString(IntPtr hididDeviceObject, Byte[] Buffer, Int32 BufferLength);
    [DllImport("hid.dll", SetLastError = true)]
    public static extern bool HidD_GetAttributes(IntPtr hidDeviceObject, ref HidD_Attributes attributes);
    #endregion

    #region Common Methoden

    /// <summary>
    /// Passes a new Guid by reference for the import to fill; the result is the interface GUID
    /// under which HID devices are enumerated.
    /// </summary>
    static public Guid HidD_GetHidGuid()
    {
      var result = new Guid();
      HidD_GetHidGuid(ref result);
      return result;
    }
    #endregion
  }
}
