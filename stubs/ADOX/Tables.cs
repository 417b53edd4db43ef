// Stand-in for ADOX.Tables of the ADOX interop assembly (ADO Ext. for DDL and Security), which is
// not served here: the catalog's table collection, indexed by name or number (late-bound COM).
namespace ADOX
{
  public class Tables
  {
    private readonly object comObject;

    internal Tables(object aComObject)
    {
      comObject = aComObject;
    }

    public Table this[object Item]
    {
      get { return new Table(ComLateBound.Item(comObject, Item)); }
    }
  }
}
