using System;
using System.Windows.Threading;

namespace Upat5
{
  public delegate void DSNewDataEventHandler(CMWFF[] aDSData, bool aRecording);

  /// <summary>
  /// Base of the sensor protocol classes: the thread events are raised on, the frame event and
  /// the time window in which frame timestamps are accepted.
  /// </summary>
  public class Upat
  {
    /// <summary>
    /// Dispatcher of the owner window; events are handed to its thread. Null raises them on the
    /// calling thread.
    /// </summary>
    public Dispatcher SynchronizingObject { get; set; }

    /// <summary>
    /// New frames, in time order; aRecording tells whether they come from a recording.
    /// </summary>
    public event DSNewDataEventHandler DSNewData;

    /// <summary>
    /// A frame is accepted when its timestamp lies between now minus TSDataValidBackward and now
    /// plus TSDataValidForward; buffered frames older than now minus TSDataValidBackward are dropped.
    /// </summary>
    protected readonly TimeSpan TSDataValidBackward = TimeSpan.FromSeconds(2);
    protected readonly TimeSpan TSDataValidForward = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Raises DSNewData. From another thread it is queued on the SynchronizingObject's thread and
    /// not waited for, because the caller may hold a lock that thread takes as well. The frames
    /// then belong to the receivers, so aNewData is cleared.
    /// </summary>
    protected void DSNewDataEvent(ref CMWFF[] aNewData, bool aRecording)
    {
      DSNewDataEventHandler lHandler = DSNewData;
      if (lHandler != null)
      {
        if (SynchronizingObject != null && !SynchronizingObject.CheckAccess())
        {
          SynchronizingObject.BeginInvoke(lHandler, aNewData, aRecording);
        }
        else
        {
          lHandler(aNewData, aRecording);
        }
      }
      aNewData = null;
    }

    /// <summary>
    /// The name of a known sensor type, otherwise its number.
    /// </summary>
    public static string IICTypToText(IICTyp aIICTyp)
    {
      return aIICTyp.ToString();
    }
  }
}
