using System;
using System.Configuration;
using System.Windows;

namespace Common
{
  /// <summary>
  /// One window's placement in the WindowWkSettings section of the user settings file: Left, Top,
  /// Width, Height and WindowState under the window's settings key.
  /// </summary>
  public class WindowWkSettingsCfgEle : ConfigurationElement
  {
    private const string s_Key = "key";
    private const string s_Left = "left";
    private const string s_Top = "top";
    private const string s_Width = "width";
    private const string s_Height = "height";
    private const string s_WindowState = "windowState";

    /// <summary>
    /// Used by the configuration system when it reads the section.
    /// </summary>
    public WindowWkSettingsCfgEle()
    {
    }

    /// <summary>
    /// Takes the placement of aWindow. A maximized or minimized window stores its normal bounds
    /// (RestoreBounds), so that restoring it as normal window gives its last normal size; a size
    /// left to the content (NaN) is stored as the actual size once the window is laid out.
    /// </summary>
    public WindowWkSettingsCfgEle(string aKey, WindowWk aWindow)
    {
      Key = aKey;
      WindowState = aWindow.WindowState;

      Rect lRestoreBounds = aWindow.RestoreBounds;
      if (aWindow.WindowState != System.Windows.WindowState.Normal && !lRestoreBounds.IsEmpty)
      {
        Left = lRestoreBounds.Left;
        Top = lRestoreBounds.Top;
        Width = lRestoreBounds.Width;
        Height = lRestoreBounds.Height;
      }
      else
      {
        Left = aWindow.Left;
        Top = aWindow.Top;
        Width = double.IsNaN(aWindow.Width) && aWindow.ActualWidth > 0 ? aWindow.ActualWidth : aWindow.Width;
        Height = double.IsNaN(aWindow.Height) && aWindow.ActualHeight > 0 ? aWindow.ActualHeight : aWindow.Height;
      }
    }

    [ConfigurationProperty(s_Key, IsRequired = true, IsKey = true)]
    public string Key
    {
      get { return (string)this[s_Key]; }
      set { this[s_Key] = value; }
    }

    [ConfigurationProperty(s_Left, DefaultValue = double.NaN)]
    public double Left
    {
      get { return (double)this[s_Left]; }
      set { this[s_Left] = value; }
    }

    [ConfigurationProperty(s_Top, DefaultValue = double.NaN)]
    public double Top
    {
      get { return (double)this[s_Top]; }
      set { this[s_Top] = value; }
    }

    [ConfigurationProperty(s_Width, DefaultValue = double.NaN)]
    public double Width
    {
      get { return (double)this[s_Width]; }
      set { this[s_Width] = value; }
    }

    [ConfigurationProperty(s_Height, DefaultValue = double.NaN)]
    public double Height
    {
      get { return (double)this[s_Height]; }
      set { this[s_Height] = value; }
    }

    [ConfigurationProperty(s_WindowState, DefaultValue = System.Windows.WindowState.Normal)]
    public WindowState WindowState
    {
      get { return (WindowState)this[s_WindowState]; }
      set { this[s_WindowState] = value; }
    }
  }
}
