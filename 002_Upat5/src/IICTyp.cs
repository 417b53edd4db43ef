using System;

namespace Upat5
{
  /// <summary>
  /// Sensor type as the device's configuration block gives it. It is a field of that Pack=1
  /// block, so its size is part of the wire layout: two bytes.
  /// </summary>
  public enum IICTyp : ushort
  {
    /// <summary>
    /// Sole with 240 sensors.
    /// </summary>
    SS240 = G.iic_240SS
  }
}
