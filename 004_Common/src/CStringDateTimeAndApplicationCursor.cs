using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace Common
{
  public class CStringDateTime
  {
    public string String;
    public DateTime DateTime;
    public CStringDateTime(string aString, DateTime aDateTime)
    {
      String = aString;
      DateTime = aDateTime;
    }
    public override string ToString()
    {
      return String;
    }
  }

  public class ApplicationCursor : IDisposable 
  {
    public ApplicationCursor(Cursor aCursor) 
    {
      // The previous override is pushed so nested cursors come back in reverse order; instances
      // must be disposed in LIFO order.
      CursorList.Add(Mouse.OverrideCursor);
      Mouse.OverrideCursor = aCursor;
    }

    public void Dispose()
    {
      // Pending mouse and keyboard input is dropped only when the cursor being removed is the wait
      // cursor.
      if (Mouse.OverrideCursor == Cursors.Wait)
      { // mit diesem kurzen Kunstgriff, verschwindet der WaitCursor von Fenstern die sich NICHt UEBER unserem Fenster dranhängen wollen
        // ist aber nur im Release zu beobachten, da wir im Release für Show wirklich WaitForInputIdle verwenden.
        UP.RemoveMouseAndKeyMessages();
      }
      Mouse.OverrideCursor = CursorList[CursorList.Count - 1];
      CursorList.RemoveAt(CursorList.Count - 1);
    }
    private static volatile List<Cursor> CursorList = new List<Cursor>();
  }
}
