// Stand-in for ADOX.Tables of the ADOX interop assembly (ADO Ext. for DDL and Security), which is
// not served here: the catalog's table collection, indexed by name (late-bound COM).
using System.Reflection;
using ADODB;

namespace ADOX
{
  public class Tables
  {
    private readonly object comObject;

    internal Tables(object aComObject)
    {
      comObject = aComObject;
    }

    public Table this[string Item]
    {
      get { return new Table(Connection.Invoke(comObject, "Item", BindingFlags.GetProperty, Item)); }
    }
  }
}
