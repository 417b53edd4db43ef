using System;

namespace Common
{
  /// <summary>
  /// Argument of the AcmAdhocNetworkStateChange delegate declared in Enum.cs; it carries no data of its own.
  /// </summary>
  public class AcmAdhocNetworkStateChangeEventArgs : EventArgs
  {
  }
}
