// Stand-in for ADOX.Catalog of the ADOX interop assembly (ADO Ext. for DDL and Security), which is
// not served here. Only what Jet.RenameColumn uses: new(), ActiveConnection and Tables[name]. The
// calls go late-bound to the COM class "ADOX.Catalog", so on Windows the real catalog does the work.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using ADODB;

namespace ADOX
{
  public class Catalog
  {
    private readonly object comObject;

    public Catalog()
    {
      Type lType = Type.GetTypeFromProgID("ADOX.Catalog", true);
      comObject = Activator.CreateInstance(lType);
    }

    /// <summary>
    /// The open connection the catalog works on; null detaches it (VB: Set cat.ActiveConnection = Nothing).
    /// </summary>
    public Connection ActiveConnection
    {
      set { Connection.Invoke(comObject, "ActiveConnection", BindingFlags.PutRefDispProperty, value == null ? new DispatchWrapper(null) : value.ComObject); }
    }

    public Tables Tables
    {
      get { return new Tables(Connection.Invoke(comObject, "Tables", BindingFlags.GetProperty)); }
    }
  }
}
