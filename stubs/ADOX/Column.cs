// Stand-in for ADOX.Column of the ADOX interop assembly (ADO Ext. for DDL and Security), which is
// not served here. Setting Name renames the column in the database (late-bound COM).
using System.Reflection;
using ADODB;

namespace ADOX
{
  public class Column
  {
    private readonly object comObject;

    internal Column(object aComObject)
    {
      comObject = aComObject;
    }

    public string Name
    {
      set { Connection.Invoke(comObject, "Name", BindingFlags.SetProperty, value); }
    }
  }
}
