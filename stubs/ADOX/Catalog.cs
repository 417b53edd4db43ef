// Stand-in for ADOX.Catalog of the ADOX interop assembly (ADO Ext. for DDL and Security), which is
// not served here. Only what Jet.RenameColumn uses: new(), ActiveConnection and Tables[name]. The
// calls go late-bound to the COM class "ADOX.Catalog", so on Windows the real catalog does the work.
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ADOX
{
  public class Catalog
  {
    private readonly object comObject;
    private object activeConnection;

    public Catalog()
    {
      Type lType = Type.GetTypeFromProgID("ADOX.Catalog", true);
      comObject = Activator.CreateInstance(lType);
    }

    /// <summary>
    /// An ADODB.Connection or a connection string, as in ADOX; null detaches the catalog
    /// (VB: Set cat.ActiveConnection = Nothing).
    /// </summary>
    public object ActiveConnection
    {
      get { return activeConnection; }
      set
      {
        if (value == null)
        {
          ComLateBound.Invoke(comObject, "ActiveConnection", BindingFlags.PutRefDispProperty, new DispatchWrapper(null));
        }
        else if (value is ADODB.Connection lConnection)
        {
          ComLateBound.Invoke(comObject, "ActiveConnection", BindingFlags.PutRefDispProperty, lConnection.ComObject);
        }
        else
        {
          ComLateBound.Invoke(comObject, "ActiveConnection", BindingFlags.PutDispProperty, value);
        }
        activeConnection = value;
      }
    }

    public Tables Tables
    {
      get { return new Tables(ComLateBound.Invoke(comObject, "Tables", BindingFlags.GetProperty)); }
    }
  }
}
