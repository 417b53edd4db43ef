using System;

namespace Common
{
  /// <summary>
  /// Argument of the MsmDwordEventHandler delegate declared in Enum.cs; it carries no data of its own.
  /// </summary>
  public class MsmDwordEventArgs : EventArgs
  {
  }
}
