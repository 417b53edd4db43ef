using System;

namespace Common
{
  /// <summary>
  /// Argument of the AcmPowerSettingChangeEventHandler delegate declared in Enum.cs; it carries no data of its own.
  /// </summary>
  public class AcmPowerSettingChangeEventArgs : EventArgs
  {
  }
}
