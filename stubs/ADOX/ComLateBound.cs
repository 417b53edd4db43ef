// Part of the stand-in for the ADOX interop assembly (ADO Ext. for DDL and Security), which is not
// served here: the late-bound IDispatch calls that Catalog, Tables, Table, Columns and Column make.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace ADOX
{
  internal static class ComLateBound
  {
    public static object Invoke(object aComObject, string aName, BindingFlags aFlags, params object[] aArgs)
    {
      try
      {
        return aComObject.GetType().InvokeMember(aName, aFlags, null, aComObject, aArgs);
      }
      catch (TargetInvocationException ex) when (ex.InnerException != null)
      {
        // The COM error (e.g. a COMException from the provider) is what the caller should see.
        ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
        throw;
      }
    }

    /// <summary>
    /// Reads the item aIndex (name or number) of a COM collection through its default member Item.
    /// </summary>
    public static object Item(object aCollection, object aIndex)
    {
      return Invoke(aCollection, "Item", BindingFlags.GetProperty, aIndex);
    }
  }
}
