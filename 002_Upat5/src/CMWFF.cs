using System;

namespace Upat5
{
  /// <summary>
  /// One measurement frame over all sensor sets: the values of each set at one timestamp and
  /// what is known about them.
  /// </summary>
  [Serializable]
  public class CMWFF
  {
    public DateTime TimeStamp = DateTime.MinValue;
    /// <summary>
    /// Values per sensor set; always filled, an empty frame holds zeros.
    /// </summary>
    public CMWF[] MWF;
    /// <summary>
    /// The set delivered values for this frame.
    /// </summary>
    public bool[] HasMW;
    /// <summary>
    /// The device answered a refetch with "this frame is not available".
    /// </summary>
    public bool[] UpatNoMW;
    /// <summary>
    /// The values came from a refetch (playback) rather than live.
    /// </summary>
    public bool[] IsPlayBack;
    /// <summary>
    /// Mean value of the existing sensors per set.
    /// </summary>
    public float[] DuSchni;

    public CMWFF(int aUpatAnz, int aSensorAnz)
    {
      MWF = new CMWF[aUpatAnz];
      for (int i = 0; i < MWF.Length; i++)
      {
        MWF[i] = new CMWF(aSensorAnz);
      }
      HasMW = new bool[aUpatAnz];
      UpatNoMW = new bool[aUpatAnz];
      IsPlayBack = new bool[aUpatAnz];
      DuSchni = new float[aUpatAnz];
    }

    /// <summary>
    /// Deep copy: the copy shares no array with this frame.
    /// </summary>
    public CMWFF Clone()
    {
      CMWFF lClone = (CMWFF)MemberwiseClone();
      lClone.MWF = new CMWF[MWF.Length];
      for (int i = 0; i < MWF.Length; i++)
      {
        lClone.MWF[i] = MWF[i].Clone();
      }
      lClone.HasMW = (bool[])HasMW.Clone();
      lClone.UpatNoMW = (bool[])UpatNoMW.Clone();
      lClone.IsPlayBack = (bool[])IsPlayBack.Clone();
      lClone.DuSchni = (float[])DuSchni.Clone();
      return lClone;
    }
  }
}
