/*
 * Counts nesting in the static NoExceptionHandler: construction increments it and Dispose
 * decrements it.
 */
using System;

namespace Common
{
  public class HideExceptionHandler : IDisposable
  {
    public static int NoExceptionHandler = 0;
    public HideExceptionHandler()
    {
      NoExceptionHandler++;
    }
    public void Dispose()
    {
      NoExceptionHandler--;
    }
  }
}
