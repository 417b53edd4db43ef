// Stand-in for GARBELIOControlsExtensionMethods.ToTranslatedString of the maker's control library
// GARBELIOControls, which is not available here. Only what Upat5 uses: the translated name of an
// enum value (a SensorSet such as Links or Rechts).
using System;

namespace GARBELIOControls
{
  public static class GARBELIOControlsExtensionMethods
  {
    /// <summary>
    /// The value's name looked up in Common.Res (which holds Links, Rechts, Zusatz and Zusatz2);
    /// a name without a resource comes back as it is.
    /// </summary>
    public static string ToTranslatedString(this Enum aValue)
    {
      string lName = aValue.ToString();
      string lTranslated = Common.Res.ResourceManager.GetString(lName, Common.Res.Culture);
      return string.IsNullOrEmpty(lTranslated) ? lName : lTranslated;
    }
  }
}
