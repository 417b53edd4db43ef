// Stand-in for ADOX.Columns of the ADOX interop assembly (ADO Ext. for DDL and Security), which is
// not served here: a table's column collection, indexed by name or number (late-bound COM).
namespace ADOX
{
  public class Columns
  {
    private readonly object comObject;

    internal Columns(object aComObject)
    {
      comObject = aComObject;
    }

    public Column this[object Item]
    {
      get { return new Column(ComLateBound.Item(comObject, Item)); }
    }
  }
}
