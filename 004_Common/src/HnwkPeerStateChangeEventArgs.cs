using System;

namespace Common
{
  /// <summary>
  /// Argument of the HnwkPeerStateChangeEventHandler delegate declared in Enum.cs; it carries no data of its own.
  /// </summary>
  public class HnwkPeerStateChangeEventArgs : EventArgs
  {
  }
}
