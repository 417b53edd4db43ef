using System;

namespace Common
{
  /// <summary>
  /// Argument of the AcmProfileNameChangeEventHandler delegate declared in Enum.cs; it carries no data of its own.
  /// </summary>
  public class AcmProfileNameChangeEventArgs : EventArgs
  {
  }
}
