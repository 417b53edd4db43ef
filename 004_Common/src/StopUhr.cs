/*
 * Times a using block: starts UP's stopwatch named aName and stops it on Dispose.
 */
using System;

namespace Common
{
  public class StopUhr : IDisposable
  {
    private string Name;
    public StopUhr(string aName)
    {
      Name = aName;
      UP.StartStopUhr(aName);
    }
    public void Dispose()
    {
      UP.StopStopUhr(Name);
    }
  }
}
