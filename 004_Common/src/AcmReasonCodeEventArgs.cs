using System;

namespace Common
{
  /// <summary>
  /// Argument of the AcmReasonCodeEventHandler delegate declared in Enum.cs; it carries no data of its own.
  /// </summary>
  public class AcmReasonCodeEventArgs : EventArgs
  {
  }
}
