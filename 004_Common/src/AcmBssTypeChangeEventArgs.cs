using System;

namespace Common
{
  /// <summary>
  /// Argument of the AcmBssTypeChangeEventHandler delegate declared in Enum.cs; it carries no data of its own.
  /// </summary>
  public class AcmBssTypeChangeEventArgs : EventArgs
  {
  }
}
