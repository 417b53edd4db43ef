/*
 * Declares user32 and kernel32 functions for C# callers, with the rectangle and monitor structs
 * they fill. PostMessage and SendMessage take int message parameters and widen them to
 * pointer-sized values before calling the private native entry points, and GlobalGetAtomName wraps
 * its native call in a buffer and returns a managed string. The other functions are called
 * directly; those declared with SetLastError leave their Win32 error code for
 * Marshal.GetLastWin32Error after they fail.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Common
{
  /// <summary>
  /// user32/kernel32 declarations. Strings go through the Unicode (W) entry points.
  /// </summary>
  public static class WinAPI
  {
    #region Structs and constants
    /// <summary>
    /// Sequential layout keeps the four ints in Win32 order, so the struct can be passed by ref or
    /// out as the native RECT.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
      public int Left;
      public int Top;
      /// <summary>
      /// Right and Bottom are edges, not a size: a window 100 pixels wide at Left 50 has Right 150.
      /// </summary>
      public int Right;
      public int Bottom;
    }

    /// <summary>
    /// cbSize must be set to Marshal.SizeOf (104 bytes: szDevice holds 32 WCHARs) before GetMonitorInfo.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct MONITORINFOEX
    {
      public int cbSize;
      public RECT rcMonitor;
      public RECT rcWork;
      public uint dwFlags;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
      public string szDevice;
    }

    /// <summary>
    /// With this flag MonitorFromWindow returns the monitor closest to the window even when the
    /// window lies on none.
    /// </summary>
    public const uint MONITOR_DEFAULTTONEAREST = 0x00000002;
    public const uint WM_CLOSE = 0x0010;
    #endregion

    #region Messages
    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern uint RegisterWindowMessage(string lpString);

    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

    /// <summary>
    /// Kept private because it takes IntPtr parameters; callers use the int-taking PostMessage
    /// below.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "PostMessageW", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool PostMessageNative(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

    [DllImport("user32.dll", EntryPoint = "SendMessageW", SetLastError = true)]
    private static extern IntPtr SendMessageNative(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// WPARAM and LPARAM are pointer-sized; the int arguments are widened (sign-extended) here so the
    /// upper half of the register is defined on 64 bit.
    /// </summary>
    public static bool PostMessage(IntPtr aHWnd, uint aMsg, int aWParam, int aLParam)
    {
      // For example, -1 becomes 0xFFFFFFFFFFFFFFFF on 64 bit rather than 0x00000000FFFFFFFF.
      return PostMessageNative(aHWnd, aMsg, new IntPtr(aWParam), new IntPtr(aLParam));
    }

    public static IntPtr SendMessage(IntPtr aHWnd, uint aMsg, int aWParam, int aLParam)
    {
      // Same widening as PostMessage; the result is the value the target window returns for the
      // message.
      return SendMessageNative(aHWnd, aMsg, new IntPtr(aWParam), new IntPtr(aLParam));
    }
    #endregion

    #region Atoms
    [DllImport("kernel32.dll", EntryPoint = "GlobalGetAtomNameW", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern uint GlobalGetAtomNameNative(ushort nAtom, StringBuilder lpBuffer, int nSize);

    /// <summary>
    /// Text of a global atom (at most 255 characters), null if the atom does not exist.
    /// </summary>
    public static string GlobalGetAtomName(ushort aAtom)
    {
      // The capacity of 256 holds the longest atom name of 255 characters plus the terminating
      // null.
      StringBuilder lBuffer = new StringBuilder(256);
      // The native call returns the count of characters copied without the null, or 0 when it
      // fails.
      uint lLen = GlobalGetAtomNameNative(aAtom, lBuffer, lBuffer.Capacity);
      if (lLen == 0)
        return null;
      // Only the lLen copied characters are returned.
      return lBuffer.ToString(0, (int)lLen);
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern ushort GlobalDeleteAtom(ushort nAtom);
    #endregion

    #region Rectangles and windows
    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool SetRectEmpty(out RECT lprc);

    /// <summary>
    /// [In] passes the struct by reference without copying it back afterwards.
    /// </summary>
    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool IsRectEmpty([In] ref RECT lprc);

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

    [DllImport("user32.dll")]
    public static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);

    /// <summary>
    /// rcWork is the monitor's work area, which leaves out the taskbar.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "GetMonitorInfoW", CharSet = CharSet.Unicode)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFOEX lpmi);

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool BringWindowToTop(IntPtr hWnd);

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, [MarshalAs(UnmanagedType.Bool)] bool bRepaint);
    #endregion
  }
}
