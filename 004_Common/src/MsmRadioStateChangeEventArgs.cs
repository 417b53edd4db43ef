using System;

namespace Common
{
  /// <summary>
  /// Argument of the MsmRadioStateChangeEventHandler delegate declared in Enum.cs; it carries no data of its own.
  /// </summary>
  public class MsmRadioStateChangeEventArgs : EventArgs
  {
  }
}
