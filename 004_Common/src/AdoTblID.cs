/*
 * Wraps an AdoTbl whose rows are keyed by an int in column "ID". AddNewRecord asks _getNewID for a
 * key under the AddRecordNewID policy fixed in the constructor, then inserts the row before the
 * first row with a larger ID, so rows stay in ascending ID order when they already were.
 * FindIDRecord and AddNewRecord set the inherited cursor rowIdx to the row they find or create,
 * and IsAutoUpdate makes AddNewRecord pass the table to ado._Update straight away.
 */
using System;
using System.Linq;
using System.Data;

namespace Common
{
    public class AdoTblID : AdoTbl
    {
        public const string MDB_ID = "ID";

        private AddRecordNewID addRecordNewID;
        
        // ueerschreiben der Virtual Funktions
        public override string MDB_IdGuid { get { return MDB_ID; } } 

        public AddRecordNewID GetAddRecordNewID { get { return addRecordNewID; } }

        /// <summary>
        /// FirstFree reuses the lowest gap above the floor; Highest takes one more than the largest
        /// ID.
        /// </summary>
        public enum AddRecordNewID
        {
            FirstFree,
            Highest
        }

        /// <summary>
        /// Spezielle Konstruktor für Tabellen mit einer ID in Spalte "ID"
        /// </summary>
        public AdoTblID(Ado aAdo, DataTable aTbl, bool aMultiUser, bool aAutoUpdate, bool aMustHaveARecord, AddRecordNewID aAddRecordNewID, LogMode aUpdateLogMode)
            :
            base(aAdo, aTbl, aMultiUser, aAutoUpdate, aMustHaveARecord, aUpdateLogMode)
        {
            addRecordNewID = aAddRecordNewID;

            IsInit = true;

            if (aAdo is Sql)
            {
                ((Sql)aAdo).SetIdPrimaryKey(aTbl.TableName);
            }
        }

        #region Get, Set, GetDefault Funktionen

        /// <summary>
        /// Lesen von ID
        /// </summary>
        public int GetID()
        {
            return (int)_GetValue(MDB_ID, typeof(int), 0);
        }

        public int GetID(int aDefault)
        {
            return (int)_GetValue(MDB_ID, typeof(int), aDefault);
        }

        /// <summary>
        /// Deleted rows enter as -1, so the array keeps Rows.Count entries and they sort to the
        /// front; e.g. IDs 3, deleted, 1 give [-1, 1, 3]. After an error null is returned.
        /// </summary>
        private int[] GetSortedIdArray()
        {
            try
            {
                int[] sortedArr = new int[tbl.Rows.Count];
                int idCol = tbl.Columns.IndexOf(MDB_ID);
                int i = 0;

                foreach (DataRow row in tbl.Rows)
                {
                    if (row.RowState == DataRowState.Deleted)
                        sortedArr[i] = -1;
                    else
                        sortedArr[i] = (int)row[idCol];
                    i++;
                }

                Array.Sort(sortedArr);
                return sortedArr;
            }
            catch (Exception ex)
            {
                ExceptionHandlerAdoTbl(ex);
                return null;
            }
        }

        /// <summary>
        /// aGreaterThen is a floor the result always exceeds. Example FirstFree with IDs [1, 2, 4]
        /// and floor 0: the candidate climbs 1, 2, 3, stops at the gap before 4 and yields 3; with
        /// floor 5 the gap is too low, the candidate becomes 5 and Math.Max lifts it to 6.
        /// </summary>
        public int _getNewID(int aGreaterThen)
        {
            int newId = 1;
            int[] sortedIdArr = GetSortedIdArray();

            switch (addRecordNewID)
            {
                case AddRecordNewID.FirstFree:

                    // erste Lücke finden
                    foreach (int i in sortedIdArr)
                    {
                        // Each consecutive ID pushes the candidate up; at the first gap the
                        // candidate is kept if it already lies above the floor, otherwise the
                        // search restarts after i. The -1 entries of deleted rows lie below
                        // the candidate and are passed over.
                        if (i < newId)
                            continue;
                        if (i == newId)
                        {
                            newId++;
                        }
                        else
                        {
                            if (newId > aGreaterThen)
                                break;
                            newId = i + 1;
                        }
                    }
                    break;

                case AddRecordNewID.Highest:
                    // An empty table gives 1; a table of only deleted rows ends in -1, so the
                    // candidate is 0 and Math.Max raises it to floor + 1.
                    if (sortedIdArr.Length > 0)
                    {
                        newId = sortedIdArr[sortedIdArr.Length - 1] + 1;
                    }
                    break;
            }
            return Math.Max(newId, aGreaterThen + 1);
        }

        #endregion

        /// <summary>
        /// Neuanlegen eines Datensatzes
        /// </summary>
        public override bool AddNewRecord(params NameValueStruct[] aArgs)
        {
            try
            {
                // Floor 0 makes new IDs start at 1.
                long newId = _getNewID(0);

                DataRow newRow = tbl.NewRow();
                newRow[MDB_ID] = newId;

                // Unknown columns are created on the fly, typed from the value, as in AdoTblGuid.
                for (int i = 0; i < aArgs.Length; i++)
                {
                    if (!tbl.Columns.Contains(aArgs[i].ColumnName))
                        AddColumn(aArgs[i].ColumnName, aArgs[i].Value.GetType());

                    newRow[aArgs[i].ColumnName] = aArgs[i].Value;
                }

                // The insert point is the first non-deleted row with a larger ID. Example: IDs [1,
                // 2, 4] and new ID 3 give idx 2, so the row goes before 4; with no larger ID it is
                // appended.
                int idx = -1;
                int idCol = tbl.Columns.IndexOf(MDB_ID);
                for (int i = 0; i < tbl.Rows.Count; i++)
                {
                    DataRow row = tbl.Rows[i];
                    if (row.RowState == DataRowState.Deleted)
                        continue;
                    if (newId < (int)row[idCol])
                    {
                        idx = i;
                        break;
                    }
                }

                if (idx < 0)
                {
                    tbl.Rows.Add(newRow);
                    rowIdx = tbl.Rows.Count - 1;
                }
                else
                {
                    tbl.Rows.InsertAt(newRow, idx);
                    rowIdx = idx;
                }

                if (IsAutoUpdate) ado._Update(this);
                return true;
            }
            catch (Exception ex)
            {
                ExceptionHandlerAdoTbl(ex);
                return false;
            }
        }


        /// <summary>
        /// The first non-deleted row with aID becomes current, its index counted over all rows
        /// including deleted ones; on no match rowIdx is unchanged.
        /// </summary>
        public bool FindIDRecord(int aID)
        {
            try
            {
                int idCol = tbl.Columns.IndexOf(MDB_ID);
                for (int i = 0; i < tbl.Rows.Count; i++)
                {
                    if (tbl.Rows[i].RowState == DataRowState.Deleted)
                        continue;
                    if (aID == (int)tbl.Rows[i][idCol])
                    {
                        rowIdx = i;
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                ExceptionHandlerAdoTbl(ex);
                return false;
            }
        }
    }
}
