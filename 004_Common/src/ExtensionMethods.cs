/*
 * Extension helpers for the rest of the application. They cover WPF visibility, layout flushing,
 * window capture and placement, text measuring and font fitting, and waiting for a started process
 * under a wait cursor. They also read registry and resource values, convert bool, bool?, short and
 * ushort arrays to and from byte arrays, test ranges, look up XML elements and recode or hex-dump
 * strings. Most methods stand alone. The font-size methods build on MeasureString, Update shares
 * the EmptyDelegate field, and the window helpers reach native calls and pixel conversion through
 * WinAPI and UP.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Common
{
  public static class ExtensionMethods
  {
    #region Kopie von WindowWk
    /// <summary>
    /// Empty work item that Update queues at Render priority; the synchronous Invoke returns only
    /// after the dispatcher has handled pending operations of higher priority, so the element is
    /// drawn before the caller goes on.
    /// </summary>
    private static Action EmptyDelegate = delegate () { };
    #endregion

    #region ResXDataNode
    public static string GetRessourceString(this System.Resources.ResXDataNode aNode)
    {
      // null stays the result when the value is no string or when GetValue throws, since the empty
      // catch swallows every exception.
      string Result = null;
      try
      {
        Result = aNode.GetValue((ITypeResolutionService)null) as string;
      }
      catch
      {
      }
      return Result;
    }
    #endregion

    /// <summary>
    /// A null array is ignored. Every slot gets the same value, so with a reference type all
    /// elements point to one instance.
    /// </summary>
    public static void Fill<T>(this T[] aArray, T aValue)
    {
      if (aArray != null)
      {
        for (int I = 0; I < aArray.Length; I++)
        {
          aArray[I] = aValue;
        }
      }
    }

    #region Kopie von WindowWk
    /// <summary>
    /// Makes aOwner the application's main window only for the dialog's lifetime; finally restores
    /// the previous main window even when ShowDialog throws.
    /// </summary>
    public static bool? ShowDialog(this PrintDialog aPrintDialog, Window aOwner)
    {
      Window MainWindowBefore = Application.Current.MainWindow;
      try
      { // Diese History Funktion von PrintDialog ist uns ungeheuer wichtig !!!
        Application.Current.MainWindow = aOwner;
        return aPrintDialog.ShowDialog();
      }
      finally
      {
        Application.Current.MainWindow = MainWindowBefore;
      }
    }
    #endregion

    /// <summary>
    /// Forces a synchronous layout pass, then blocks on the dispatcher at Render priority so the
    /// change is painted; any exception is swallowed, so the call never fails.
    /// </summary>
    public static void Update(this UIElement uiElement)
    {
      try
      {
        uiElement.UpdateLayout();
        uiElement.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, EmptyDelegate);
      }
      catch
      {
      }
    }

    /// <summary>
    /// false means Collapsed, not Hidden, so the element also gives up its space in the layout.
    /// </summary>
    public static void SetVisible(this UIElement uiElement, bool aVisible)
    {
      uiElement.Visibility = aVisible ? Visibility.Visible : Visibility.Collapsed;
    }
    public static void SetVisible(this UIElement uiElement)
    {
      uiElement.Visibility = Visibility.Visible;
    }
    public static void SetCollapsed(this UIElement uiElement)
    {
      uiElement.Visibility = Visibility.Collapsed;
    }

    #region Kopie von WindowWk
    /// <summary>
    /// Reads WPF's private field _showingAsDialog by reflection, which is true while the window was
    /// opened with ShowDialog; GetField returns null if the field is not present, and the call then
    /// throws NullReferenceException.
    /// </summary>
    public static bool IsModal(this Window window)
    { 
      return (bool)typeof(Window).GetField("_showingAsDialog", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
    }
    #endregion

    #region Kopie von WindowWk
    public static void ScrollIntoSelectedItem(this ListBox aListBox)
    {
      if (aListBox.SelectedItem != null)
      {
        aListBox.ScrollIntoView(aListBox.SelectedItem);
      }
    }
    #endregion

    /// <summary>
    /// Waits until the process is idle for input and has a main window, with the wait cursor shown
    /// meanwhile. ApplicationCursor restores the previous override cursor on leaving the using
    /// block. A negative aMilliseconds means no limit: the stopwatch never starts and stays at 0,
    /// each WaitForInputIdle gets Math.Max(0, negative) = 0, and the loop polls until a main window
    /// handle exists.
    /// </summary>
    public static bool WaitForInputIdleWk(this Process aProcess, int aMilliseconds)
    {
      bool Result = false;
      using (new ApplicationCursor(Cursors.Wait))
      {
        Result = false;
        Stopwatch Uhr = new Stopwatch();
        if (aMilliseconds >= 0)
        {
          Uhr.Start();
        }
        do
        {
          // Each pass waits only for the time that is left. Example: with aMilliseconds 5000,
          // input idle after 1200 ms but no window yet gives a second wait of 3800 ms. The loop
          // ends when the handle is set or more than 5000 ms have passed, and the result is that
          // of the last call.
          Result = aProcess.WaitForInputIdle(Math.Max(0, aMilliseconds - (int)Uhr.ElapsedMilliseconds));
        }
        while (aProcess.MainWindowHandle == IntPtr.Zero && (aMilliseconds < 0 || Uhr.ElapsedMilliseconds <= aMilliseconds));
        return Result;
      }
    }

    /// <summary>
    /// null and empty come back unchanged. A negative maxLength on a non-empty string makes
    /// Substring throw ArgumentOutOfRangeException.
    /// </summary>
    public static string Truncate(this string value, int maxLength)
    {
      if (string.IsNullOrEmpty(value)) return value;
      return value.Length <= maxLength ? value : value.Substring(0, maxLength);
    }

    #region Kopie von UtilityProcess
    /// <summary>
    /// A string value (REG_SZ or REG_EXPAND_SZ) becomes a one-element array, and a non-empty
    /// multi-string is returned as is. A missing value, an empty multi-string or any other type
    /// such as a DWORD gives null.
    /// </summary>
    public static string[] GetStrings(this Microsoft.Win32.RegistryKey aKey, string aName)
    {
      object Value = aKey.GetValue(aName);
      if (Value != null)
      {
        if (Value is string)
        {
          return new string[] { (string)Value };
        }
        else if (Value is string[] && ((string[])Value).Length > 0)
        {
          return (string[])Value;
        }
      }
      return null;
    }
    #endregion

    #region ByteArrayOperationen
    #region bool
    /// <summary>
    /// One byte per element, 1 for true and 0 for false. aDstArray needs room for aSrcCount bytes
    /// from aDstOffset, otherwise IndexOutOfRangeException.
    /// </summary>
    public static void ToByteArray(this bool[] aSrcArray, int aSrcOffset, int aSrcCount, byte[] aDstArray, int aDstOffset)
    {
      int DstOffset = aDstOffset;
      for (int SrcOffset = aSrcOffset; SrcOffset < aSrcOffset + aSrcCount; SrcOffset++)
      {
        aDstArray[DstOffset++] = aSrcArray[SrcOffset] ? (byte)0x01 : (byte)0x00;
      }
    }

    public static void FromByteArray(this bool[] aDstArray, byte[] aSrcArray, int aSrcOffset, int aDstOffset, int aDstCount)
    {
      int SrcOffset = aSrcOffset;
      for (int DstOffset = aDstOffset; DstOffset < aDstOffset + aDstCount; DstOffset++)
      {
        // Any non-zero byte reads as true, so 0x02 or 0xFF also give true.
        aDstArray[DstOffset] = aSrcArray[SrcOffset++] != 0x00;
      }
    }
    #endregion
    #region bool?
    public static void ToByteArray(this bool?[] aSrcArray, int aSrcOffset, int aSrcCount, byte[] aDstArray, int aDstOffset)
    {
      int DstOffset = aDstOffset;
      for (int SrcOffset = aSrcOffset; SrcOffset < aSrcOffset + aSrcCount; SrcOffset++)
      {
        // null is stored as 0xFF. Such data must be read back with the bool? overload, because the
        // bool overload would turn null into true.
        aDstArray[DstOffset++] = aSrcArray[SrcOffset].HasValue ? ((bool)aSrcArray[SrcOffset] ? (byte)0x01 : (byte)0x00) : (byte)0xff;
      }
    }


    public static void FromByteArray(this bool?[] aDstArray, byte[] aSrcArray, int aSrcOffset, int aDstOffset, int aDstCount)
    {
      int SrcOffset = aSrcOffset;
      for (int DstOffset = aDstOffset; DstOffset < aDstOffset + aDstCount; DstOffset++)
      {
        // 0xFF gives null, 0x00 false and every other byte true.
        aDstArray[DstOffset] = (aSrcArray[SrcOffset] == 0xff) ? (bool?)null : (aSrcArray[SrcOffset] == 0x00) ? (bool?)false : (bool?)true;
        SrcOffset++;
      }
    }
    #endregion

    #region short
    /// <summary>
    /// Little-endian, two bytes per element, so the destination needs 2 * aSrcCount bytes from
    /// aDstOffset; for example -2 (0xFFFE) is written as 0xFE then 0xFF.
    /// </summary>
    public static void ToByteArray(this short[] aSrcArray, int aSrcOffset, int aSrcCount, byte[] aDstArray, int aDstOffset)
    {
      int DstOffset = aDstOffset;
      for (int SrcOffset = aSrcOffset; SrcOffset < aSrcOffset + aSrcCount; SrcOffset++)
      {
        aDstArray[DstOffset++] = (byte)(aSrcArray[SrcOffset] & 0xff);
        aDstArray[DstOffset++] = (byte)(((ushort)aSrcArray[SrcOffset]) >> 8);
      }
    }

    public static void FromByteArray(this short[] aDstArray, byte[] aSrcArray, int aSrcOffset, int aDstOffset, int aDstCount)
    {
      int SrcOffset = aSrcOffset;
      for (int DstOffset = aDstOffset; DstOffset < aDstOffset + aDstCount; DstOffset++)
      {
        // C# evaluates operands left to right, so the first byte read is the low one: 0xFE + (0xFF
        // << 8) = 0xFFFE, which the cast to short turns back into -2 in the default unchecked
        // context.
        aDstArray[DstOffset] = (short)(aSrcArray[SrcOffset++] + (aSrcArray[SrcOffset++] << 8));
      }
    }
    #endregion
    #region ushort
    public static void ToByteArray(this ushort[] aSrcArray, int aSrcOffset, int aSrcCount, byte[] aDstArray, int aDstOffset)
    {
      int DstOffset = aDstOffset;
      for (int SrcOffset = aSrcOffset; SrcOffset < aSrcOffset + aSrcCount; SrcOffset++)
      {
        aDstArray[DstOffset++] = (byte)(aSrcArray[SrcOffset] & 0xff);
        aDstArray[DstOffset++] = (byte)(aSrcArray[SrcOffset] >> 8);
      }
    }

    public static void FromByteArray(this ushort[] aDstArray, byte[] aSrcArray, int aSrcOffset, int aDstOffset, int aDstCount)
    {
      int SrcOffset = aSrcOffset;
      for (int DstOffset = aDstOffset; DstOffset < aDstOffset + aDstCount; DstOffset++)
      {
        // Same two-byte little-endian layout as the short overload, without sign: 0xFE, 0xFF gives
        // 65534.
        aDstArray[DstOffset] = (ushort)(aSrcArray[SrcOffset++] + (aSrcArray[SrcOffset++] << 8));
      }
    }
    #endregion
    #endregion

    #region IsBetween
    /// <summary>
    /// Inclusive test that accepts the bounds in either order. An item strictly between them
    /// compares +1 and -1, and an item equal to one bound gives 0 against a non-zero sign, so both
    /// count. Example with (1, 10): 5 gives +1/-1 and true, 10 gives +1/0 and true, 11 gives +1/+1
    /// and false. Equal bounds accept only an equal item.
    /// </summary>
    public static bool IsBetween<T>(this T aItem, T aOne, T aTwo) where T : IComparable
    {
      if (aOne.CompareTo(aTwo) == 0)
      {
        return aOne.CompareTo(aItem) == 0;
      }
      else
      {
        return Math.Sign(aItem.CompareTo(aOne)) != Math.Sign(aItem.CompareTo(aTwo));
      }
    }
    #endregion

    #region Window
    /// <summary>
    /// GetClientRect reports left and top as 0, so Right and Bottom are the client width and height
    /// in pixels. The bitmap uses UP's DPI, and the window needs a native handle already.
    /// </summary>
    public static RenderTargetBitmap CaptureClient(this Window aWindow)
    {
      WinAPI.RECT ClientRect;
      WinAPI.GetClientRect(new WindowInteropHelper(aWindow).Handle, out ClientRect);
      RenderTargetBitmap RenderTargetBitmap = new RenderTargetBitmap(ClientRect.Right, ClientRect.Bottom, UP.DpiX, UP.DpiY, PixelFormats.Default);
      RenderTargetBitmap.Render(aWindow);
      return RenderTargetBitmap;
    }

    public static void MoveWindow(this Window aWindow, double aLeft, double aTop, double aWidth, double aHeight)
    {
      // Converts device-independent left, top, width and height to pixels through UP. The native
      // MoveWindow then repaints the window because the last argument is true.
      WinAPI.MoveWindow(new WindowInteropHelper(aWindow).Handle, UP.TransformToPixelsX(aLeft), UP.TransformToPixelsY(aTop), UP.TransformToPixelsX(aWidth), UP.TransformToPixelsY(aHeight), true);
    }
    #endregion

    #region SetRect
    /// <summary>
    /// Positions through the left and top margin and clears the right and bottom margin. The
    /// element lands at aRect only where the parent lays children out from its top-left corner.
    /// </summary>
    public static void SetRect(this FrameworkElement aFrameworkElement, Rect aRect)
    {
      aFrameworkElement.Margin = new Thickness(aRect.Left, aRect.Top, 0, 0);
      aFrameworkElement.Width = aRect.Width;
      aFrameworkElement.Height = aRect.Height;
    }
    #endregion

    #region MeasureString
    /// <summary>
    /// Measures the text in the control's typeface at aFontSize with no width limit. The brush is
    /// only required by the constructor and does not change the size.
    /// </summary>
    public static Size MeasureString(this Control aControl, string aString, double aFontSize)
    {
      FormattedText FormattedText = new FormattedText(
          aString,
          System.Globalization.CultureInfo.CurrentUICulture,
          FlowDirection.LeftToRight,
          new Typeface(aControl.FontFamily, aControl.FontStyle, aControl.FontWeight, aControl.FontStretch),
          aFontSize,
          Brushes.Black);
      return new Size(FormattedText.Width, FormattedText.Height);
    }

    public static Size MeasureString(this Control aControl, string aString)
    {
      return MeasureString(aControl, aString, aControl.FontSize);
    }

    public static Size MeasureString(this TextBlock aTextBlock)
    {
      FormattedText FormattedText = new FormattedText(
          aTextBlock.Text,
          System.Globalization.CultureInfo.CurrentUICulture,
          FlowDirection.LeftToRight,
          new Typeface(aTextBlock.FontFamily, aTextBlock.FontStyle, aTextBlock.FontWeight, aTextBlock.FontStretch),
          aTextBlock.FontSize,
          Brushes.Black);
      // With a known width the text wraps inside the padding, so the height covers all wrapped
      // lines; before layout, with ActualWidth 0, the text is measured unwrapped.
      if (aTextBlock.ActualWidth != 0)
      {
        FormattedText.MaxTextWidth = aTextBlock.ActualWidth - aTextBlock.Padding.Left - aTextBlock.Padding.Right;
      }
      return new Size(FormattedText.Width, FormattedText.Height);
    }

    /// <summary>
    /// Fits aText into the inner area. It starts at the size whose line height fills the inner
    /// height, scales down by the width overshoot, then steps down 1 % at a time until the text
    /// fits. Example: inner width 200 and text 300 wide at size 30 give 30 / (300 / 200) = 20; if
    /// it still measures wider, 19.8, 19.602 and so on. NaN means there is no layout size yet.
    /// </summary>
    public static double GetMaxFontSize(this Control aControl, string aText)
    {
      if (aControl.ActualWidth == 0 || aControl.ActualHeight == 0)
      {
        return double.NaN;
      }
      else
      {
        // Padding larger than the control clamps the inner size to 0 instead of going negative.
        Size ActualSize = new Size(
          ((aControl.ActualWidth - aControl.Padding.Left - aControl.Padding.Right) < 0) ? 0 : aControl.ActualWidth - aControl.Padding.Left - aControl.Padding.Right,
          ((aControl.ActualHeight - aControl.Padding.Top - aControl.Padding.Bottom) < 0) ? 0 : aControl.ActualHeight - aControl.Padding.Top - aControl.Padding.Bottom);
        double Result = UP.GetFontSizeFromHeight(aControl.FontFamily, ActualSize.Height);
        // Below the minimum, UP.MinFontSize is returned at once without checking the width.
        if (Result < UP.MinFontSize)
        {
          return UP.MinFontSize;
        }
        Size TextSize = MeasureString(aControl, aText, Result);
        if (TextSize.Width > ActualSize.Width)
        {
          Result /= TextSize.Width / ActualSize.Width;
          Size NewTextSize = MeasureString(aControl, aText, Result);
          if (NewTextSize.Width > ActualSize.Width)
          {
            do
            {
              Result *= 0.99;
              NewTextSize = MeasureString(aControl, aText, Result);
            } while (NewTextSize.Width > ActualSize.Width);
          }
        }
        return Result;
      }
    }

    public static double GetMaxFontSize(this Label aLabel)
    {
      // Content that is no string is measured by its text form, no content as empty text.
      return GetMaxFontSize(aLabel, aLabel.Content?.ToString() ?? string.Empty);
    }

    /// <summary>
    /// Leaves FontSize unchanged while the label has no layout size, which is when GetMaxFontSize
    /// returns NaN.
    /// </summary>
    public static void SetMaxFontSize(this Label aLabel)
    {
      double aFontSize = GetMaxFontSize(aLabel);
      if (!double.IsNaN(aFontSize))
      {
        aLabel.FontSize = aFontSize;
      }
    }
    #endregion

    /// <summary>
    /// Reads WPF's private field _disposed through UP.GetFieldValue; anything other than a boxed
    /// true, including null, counts as not disposed.
    /// </summary>
    public static bool IsDisposed(this System.Windows.Window aWindow) =>
      UP.GetFieldValue(aWindow, "_disposed") is bool Result && Result;

    /// <summary>
    /// True when more than aMs milliseconds have passed since aStartTicks (a value of UP.TicksNow).
    /// </summary>
    public static bool TicksAreMsOver(this long aStartTicks, int aMs) =>
      UP.TicksNow - aStartTicks > aMs * UP.TicksPerMs;

    #region Xml
    /// <summary>
    /// The text of the first element named aPath[0] (at any depth, namespace ignored), then of
    /// the first element named aPath[1] inside it, and so on, e.g. ("SSID", "name") in a WLAN
    /// profile. A missing element gives string.Empty; text that is no XML throws.
    /// </summary>
    public static string GetXmlElement(this string aXml, params string[] aPath)
    {
      System.Xml.Linq.XContainer lContainer = System.Xml.Linq.XDocument.Parse(aXml);
      foreach (string lName in aPath)
      {
        System.Xml.Linq.XElement lFound = null;
        // Descendants walks the whole subtree in document order, so the match can sit deep inside
        // an earlier branch; the next name is searched only below that match.
        foreach (System.Xml.Linq.XElement lElement in lContainer.Descendants())
        {
          if (lElement.Name.LocalName == lName)
          {
            lFound = lElement;
            break;
          }
        }
        if (lFound == null)
        {
          return string.Empty;
        }
        lContainer = lFound;
      }
      // Value joins the text of all text nodes below the element. With an empty aPath the loop
      // does not run, and casting the XDocument throws InvalidCastException.
      return ((System.Xml.Linq.XElement)lContainer).Value;
    }
    #endregion

    #region Coding
    /// <summary>
    /// Recodes each character in 0x20..0x7E to another one in that range, mirrored around a
    /// point that depends on aKey and the position; other characters stay. Applying it twice
    /// gives the text back.
    /// </summary>
    public static string CodeOrDecodeString20To7E(this string aString, int aKey)
    {
      const int First = 0x20;
      const int Count = 0x7E - First + 1;
      char[] lChars = aString.ToCharArray();
      for (int i = 0; i < lChars.Length; i++)
      {
        int lCode = lChars[i] - First;
        if (lCode >= 0 && lCode < Count)
        {
          // Code c at position i becomes (aKey + i - c) mod 95. Adding Count before the second
          // modulo keeps it non-negative, and the long cast keeps aKey + i from overflowing.
          // Example: aKey 10, i 0, 'A' (c = 33) gives (10 - 33) mod 95 = 72, which is 'h'. Coding
          // 'h' again gives (10 - 72) mod 95 = 33, which is 'A'.
          lChars[i] = (char)(First + (int)((((long)aKey + i - lCode) % Count + Count) % Count));
        }
      }
      return new string(lChars);
    }

    /// <summary>
    /// Each character as hex digits (two for 0x00..0xFF), joined by aSeparator.
    /// </summary>
    public static string ToHexString(this string aString, string aSeparator)
    {
      string[] lHex = new string[aString.Length];
      for (int i = 0; i < aString.Length; i++)
      {
        // X2 sets only a minimum of two digits, so characters above 0xFF give three or four
        // digits, for example U+0100 gives "100".
        lHex[i] = ((int)aString[i]).ToString("X2");
      }
      return string.Join(aSeparator, lHex);
    }
    #endregion
  }
}
