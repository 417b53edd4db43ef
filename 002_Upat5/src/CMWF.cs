using System;

namespace Upat5
{
  /// <summary>
  /// The values of one sensor set in one frame, one raw 10-bit value (0..1023) per sensor.
  /// </summary>
  [Serializable]
  public class CMWF
  {
    public UInt16[] MW;

    public CMWF(int aSensorAnz)
    {
      MW = new UInt16[aSensorAnz];
    }

    /// <summary>
    /// Deep copy: the copy has its own value array.
    /// </summary>
    public CMWF Clone()
    {
      CMWF lClone = (CMWF)MemberwiseClone();
      lClone.MW = (UInt16[])MW.Clone();
      return lClone;
    }
  }
}
