/*
 * Pairs a display string with an object or a Guid, so the pair can sit in a list or combo box
 * showing its text, because ToString returns the string. The comparer classes and CStringGuid's
 * IComparable all order by that string with string.CompareTo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Common
{
  public class CStringObject
  {
    public string String;
    public object Object;
    public CStringObject(string aString, object aObject)
    {
      String = aString;
      Object = aObject;
    }
    public override string ToString()
    {
      return String;
    }
  }

#nullable enable
  public class CStringObject_StringComparer : IComparer<CStringObject>
  {
    public int Compare(CStringObject? x, CStringObject? y) => x!.String!.CompareTo(y!.String);
  }
#nullable restore

  public class CStringGuid : IComparable
  {
    public string String;
    public Guid Guid;
    public CStringGuid(string aString, Guid aGuid)
    {
      String = aString;
      Guid = aGuid;
    }
    public override string ToString()
    {
      return String;
    }
    public int CompareTo(object aOther)
    {
      // A null other sorts before this item, and any other type than CStringGuid throws
      // InvalidCastException at the cast.
      if (aOther == null) return 1;
      return String.CompareTo(((CStringGuid)aOther).String);
    }
  }

#nullable enable
  public class CStringGuid_StringComparer : IComparer<CStringGuid>
  {
    public int Compare(CStringGuid? x, CStringGuid? y) => x!.String!.CompareTo(y!.String);
  }
#nullable restore
}
