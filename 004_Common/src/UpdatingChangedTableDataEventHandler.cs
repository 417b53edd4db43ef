namespace Common
{
  /// <summary>
  /// Raised by Jet and Sql after an update has written changed rows of aTbl to the database.
  /// </summary>
  public delegate void UpdatingChangedTableDataEventHandler(Ado sender, AdoTbl aTbl);
}
