// Stand-in for ADODB.Connection of the ADODB interop assembly (ADO), which is not served here.
// Only what Jet.RenameColumn uses: new(), Open(connectionString) and Close(). Each call goes
// late-bound to the COM class "ADODB.Connection", so on Windows the real ADO connection is used.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace ADODB
{
  public class Connection
  {
    /// <summary>
    /// The COM object of the class "ADODB.Connection"; ADOX.Catalog.ActiveConnection passes it on.
    /// </summary>
    internal readonly object ComObject;

    public Connection()
    {
      Type lType = Type.GetTypeFromProgID("ADODB.Connection", true);
      ComObject = Activator.CreateInstance(lType);
    }

    /// <summary>
    /// Opens the connection; UserID, Password and Options keep the defaults of ADO.
    /// </summary>
    public void Open(string ConnectionString)
    {
      Invoke(ComObject, "Open", BindingFlags.InvokeMethod, ConnectionString);
    }

    public void Close()
    {
      Invoke(ComObject, "Close", BindingFlags.InvokeMethod);
    }

    /// <summary>
    /// A late-bound IDispatch call; the ADOX stand-in makes its calls through it too.
    /// </summary>
    internal static object Invoke(object aComObject, string aName, BindingFlags aFlags, params object[] aArgs)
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
  }
}
