using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Common
{
  public static partial class UP
  {
    #region Ticks
    /// <summary>
    /// Ticks of 100 ns (TimeSpan ticks) since an arbitrary start, taken from the monotonic
    /// high-resolution counter, so clock changes don't disturb time-outs measured with it.
    /// </summary>
    public static long TicksNow
    {
      get
      {
        long lTimestamp = Stopwatch.GetTimestamp();
        long lFrequency = Stopwatch.Frequency;
        // Split into whole seconds and the rest, so the multiplication can't overflow.
        return lTimestamp / lFrequency * TimeSpan.TicksPerSecond + lTimestamp % lFrequency * TimeSpan.TicksPerSecond / lFrequency;
      }
    }

    /// <summary>
    /// TicksNow ticks per millisecond.
    /// </summary>
    public const long TicksPerMs = TimeSpan.TicksPerMillisecond;

    /// <summary>
    /// TimeSpan and DateTime ticks per microsecond (10).
    /// </summary>
    public const long TimeSpan_TicksPerMicrosecond = TimeSpan.TicksPerMillisecond / 1000;

    public static readonly long DateTimeMinTicks = DateTime.MinValue.Ticks;
    public static readonly long DateTimeMaxTicks = DateTime.MaxValue.Ticks;
    #endregion

    #region StopUhr
    private static readonly Dictionary<string, Stopwatch> s_StopUhren = new Dictionary<string, Stopwatch>();

    /// <summary>
    /// Starts (or restarts) the stopwatch named aName.
    /// </summary>
    public static void StartStopUhr(string aName)
    {
      lock (s_StopUhren)
      {
        s_StopUhren[aName] = Stopwatch.StartNew();
      }
    }

    /// <summary>
    /// Stops the stopwatch named aName and writes its time to DbgView. Stopping it again, or one
    /// never started, only writes that it isn't running.
    /// </summary>
    public static void StopStopUhr(string aName)
    {
      Stopwatch lUhr;
      lock (s_StopUhren)
      {
        if (s_StopUhren.TryGetValue(aName, out lUhr))
        {
          s_StopUhren.Remove(aName);
        }
      }
      if (lUhr == null)
      {
        DbgView(@"StopUhr {0}: not started", aName);
      }
      else
      {
        lUhr.Stop();
        DbgView(@"StopUhr {0}: {1:0.000} ms", aName, lUhr.Elapsed.TotalMilliseconds);
      }
    }
    #endregion
  }
}
