// Stand-in for ADOX.Table of the ADOX interop assembly (ADO Ext. for DDL and Security), which is
// not served here. Only Columns is used (late-bound COM).
using System.Reflection;
using ADODB;

namespace ADOX
{
  public class Table
  {
    private readonly object comObject;

    internal Table(object aComObject)
    {
      comObject = aComObject;
    }

    public Columns Columns
    {
      get { return new Columns(Connection.Invoke(comObject, "Columns", BindingFlags.GetProperty)); }
    }
  }
}
