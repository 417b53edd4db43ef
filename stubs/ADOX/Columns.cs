// Stand-in for ADOX.Columns of the ADOX interop assembly (ADO Ext. for DDL and Security), which is
// not served here: a table's column collection, indexed by name (late-bound COM).
using System.Reflection;
using ADODB;

namespace ADOX
{
  public class Columns
  {
    private readonly object comObject;

    internal Columns(object aComObject)
    {
      comObject = aComObject;
    }

    public Column this[string Item]
    {
      get { return new Column(Connection.Invoke(comObject, "Item", BindingFlags.GetProperty, Item)); }
    }
  }
}
