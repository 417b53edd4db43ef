using System;
using Common;

namespace Upat5
{
  /// <summary>
  /// The outline and sensor layout of a sole, as the device's configuration gives it (see
  /// Upat5WLAN.ReadUmriss). Fields, because RandPunkte is passed by ref.
  /// </summary>
  public class CUmriss
  {
    /// <summary>
    /// Size of the sole: the configuration's SensorSize1000X/Y divided by 10.
    /// </summary>
    public float Size1000X;
    public float Size1000Y;
    /// <summary>
    /// Positions of the forefoot/midfoot and midfoot/heel borders and of the left/right divide,
    /// each 0..1000.
    /// </summary>
    public int VorMittelfuss;
    public int MittelfussFerse;
    public int LinksRechts;
    /// <summary>
    /// Outline points; a closed outline repeats its first point at the end.
    /// </summary>
    public DXPoint[] RandPunkte;
    /// <summary>
    /// Positions of the sensor lines and columns.
    /// </summary>
    public float[] Zeilen;
    public float[] Spalten;
    /// <summary>
    /// One flag per sensor: the sensor exists.
    /// </summary>
    public bool[] SenExist;
    /// <summary>
    /// Existence flags of a 64-sensor layout; ReadUmriss leaves it null.
    /// </summary>
    public bool[] SenExist64;
  }
}
