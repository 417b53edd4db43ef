using System;
using System.Configuration;

namespace Common
{
  /// <summary>
  /// The window placements of the WindowWkSettings section, one WindowWkSettingsCfgEle per
  /// settings key.
  /// </summary>
  [ConfigurationCollection(typeof(WindowWkSettingsCfgEle))]
  public class WindowWkSettingsCfgEleColl : ConfigurationElementCollection
  {
    protected override ConfigurationElement CreateNewElement()
    {
      return new WindowWkSettingsCfgEle();
    }

    protected override object GetElementKey(ConfigurationElement aElement)
    {
      return ((WindowWkSettingsCfgEle)aElement).Key;
    }

    /// <summary>
    /// The placement stored under aKey, or null when there is none.
    /// </summary>
    public new WindowWkSettingsCfgEle this[string aKey]
    {
      get { return (WindowWkSettingsCfgEle)BaseGet(aKey); }
    }

    /// <summary>
    /// Adds aElement; an element with the same key is replaced.
    /// </summary>
    public void Add(WindowWkSettingsCfgEle aElement)
    {
      BaseAdd(aElement, false);
    }
  }
}
