using System;
using System.Configuration;

namespace Common
{
  /// <summary>
  /// The configuration section (WindowWkSettings) in which WindowWk keeps the placement of each
  /// window by its settings key.
  /// </summary>
  public class WindowWkSettingsCfgSect : ConfigurationSection
  {
    private const string s_Windows = "windows";

    [ConfigurationProperty(s_Windows, IsDefaultCollection = false)]
    public WindowWkSettingsCfgEleColl EleColl
    {
      get { return (WindowWkSettingsCfgEleColl)this[s_Windows]; }
    }
  }
}
