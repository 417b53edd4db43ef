using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Common
{
  /// <summary>
  /// The monitor that holds a WPF window, with its working area in device-independent units
  /// (1/96 inch) like the window's Left, Top, Width and Height, and helpers that keep a window on
  /// a monitor.
  /// </summary>
  public class Screen
  {
    private readonly System.Windows.Forms.Screen screen;
    private readonly DpiScale dpi;

    private Screen(System.Windows.Forms.Screen aScreen, DpiScale aDpi)
    {
      screen = aScreen;
      dpi = aDpi;
    }

    /// <summary>
    /// The working area (without taskbar and docked bars) in device-independent units.
    /// </summary>
    public Rect WorkingArea
    {
      get { return PixelToDip(screen.WorkingArea, dpi); }
    }

    #region FromWindow
    /// <summary>
    /// The monitor that holds aWindow (nearest to it). The callers run once the window has its
    /// handle (SourceInitialized, Loaded).
    /// </summary>
    public static Screen FromWindow(Window aWindow)
    {
      return new Screen(System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(aWindow).Handle), VisualTreeHelper.GetDpi(aWindow));
    }
    #endregion

    #region BringWindowToWorkingArea
    /// <summary>
    /// Moves aWindow (and shrinks a resizable one that is too large) into the working area of its
    /// monitor, e.g. after a restore from a monitor layout that no longer exists. aTolerance
    /// units may stay outside on each side (the invisible resize border of Windows 10 is 7).
    /// A window without Left/Top is left to its WindowStartupLocation.
    /// </summary>
    public static void BringWindowToWorkingArea(Window aWindow, int aTolerance)
    {
      if (double.IsNaN(aWindow.Left) || double.IsNaN(aWindow.Top))
      {
        return;
      }

      Rect lArea = FromWindow(aWindow).WorkingArea;
      lArea.Inflate(aTolerance, aTolerance);

      if (UP.CanWindowResize(aWindow))
      {
        if (!double.IsNaN(aWindow.Width) && aWindow.Width > lArea.Width)
        {
          aWindow.Width = lArea.Width;
        }
        if (!double.IsNaN(aWindow.Height) && aWindow.Height > lArea.Height)
        {
          aWindow.Height = lArea.Height;
        }
      }

      Size lSize = GetSize(aWindow);
      // Right and bottom edge first, then left and top, so that a window larger than the area
      // keeps its title bar and left edge visible.
      if (aWindow.Left + lSize.Width > lArea.Right)
      {
        aWindow.Left = lArea.Right - lSize.Width;
      }
      if (aWindow.Top + lSize.Height > lArea.Bottom)
      {
        aWindow.Top = lArea.Bottom - lSize.Height;
      }
      if (aWindow.Left < lArea.Left)
      {
        aWindow.Left = lArea.Left;
      }
      if (aWindow.Top < lArea.Top)
      {
        aWindow.Top = lArea.Top;
      }
    }
    #endregion

    #region MoveWindowToNonHiddenScreen
    /// <summary>
    /// Centres aWindow on the primary monitor when its title bar lies in the working area of no
    /// monitor, so the user could neither see nor drag it.
    /// </summary>
    public static void MoveWindowToNonHiddenScreen(Window aWindow)
    {
      if (double.IsNaN(aWindow.Left) || double.IsNaN(aWindow.Top))
      {
        return;
      }

      DpiScale lDpi = VisualTreeHelper.GetDpi(aWindow);
      Size lSize = GetSize(aWindow);
      Rect lTitleBar = new Rect(aWindow.Left, aWindow.Top, Math.Max(lSize.Width, 1), Math.Max(SystemParameters.CaptionHeight, 1));

      bool lVisible = System.Windows.Forms.Screen.AllScreens.Any(s => PixelToDip(s.WorkingArea, lDpi).IntersectsWith(lTitleBar));
      if (!lVisible)
      {
        CenterWindowOn(aWindow, new Screen(System.Windows.Forms.Screen.PrimaryScreen, lDpi).WorkingArea);
      }
    }
    #endregion

    #region CenterWindowOnScreen
    /// <summary>
    /// Centres aWindow on the working area of its monitor. Before the window is shown its size
    /// may not be known yet (SizeToContent); then WPF centres it when it opens.
    /// </summary>
    public static void CenterWindowOnScreen(Window aWindow)
    {
      if (new WindowInteropHelper(aWindow).Handle == IntPtr.Zero)
      {
        aWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
      }
      else
      {
        CenterWindowOn(aWindow, FromWindow(aWindow).WorkingArea);
      }
    }
    #endregion

    #region private
    private static void CenterWindowOn(Window aWindow, Rect aArea)
    {
      Size lSize = GetSize(aWindow);
      aWindow.Left = aArea.Left + (aArea.Width - lSize.Width) / 2;
      aWindow.Top = aArea.Top + (aArea.Height - lSize.Height) / 2;
    }

    /// <summary>
    /// The window's size: the laid-out size once there is one, else Width/Height, else 0.
    /// </summary>
    private static Size GetSize(Window aWindow)
    {
      double lWidth = aWindow.ActualWidth > 0 ? aWindow.ActualWidth : aWindow.Width;
      double lHeight = aWindow.ActualHeight > 0 ? aWindow.ActualHeight : aWindow.Height;
      return new Size(double.IsNaN(lWidth) ? 0 : lWidth, double.IsNaN(lHeight) ? 0 : lHeight);
    }

    private static Rect PixelToDip(System.Drawing.Rectangle aRect, DpiScale aDpi)
    {
      return new Rect(aRect.X / aDpi.DpiScaleX, aRect.Y / aDpi.DpiScaleY, aRect.Width / aDpi.DpiScaleX, aRect.Height / aDpi.DpiScaleY);
    }
    #endregion
  }
}
