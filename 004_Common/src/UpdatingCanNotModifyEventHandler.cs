using System.Data;

namespace Common
{
  /// <summary>
  /// Raised by Jet and Sql when aRow of aTbl could not be written because another user changed it
  /// (aDeleted false) or deleted it (aDeleted true); the handler may change aLogMode, the mode in
  /// which the error is logged afterwards.
  /// </summary>
  public delegate void UpdatingCanNotModifyEventHandler(Ado sender, AdoTbl aTbl, DataRow aRow, bool aDeleted, ref LogMode aLogMode);
}
