/*
 * Wraps an AdoTbl whose rows are keyed by a Guid in column "GUID". It adds rows with a fresh Guid,
 * deletes the current row while choosing where the cursor lands, finds rows by Guid, tests for
 * duplicates and merges rows from other tables. The inherited rowIdx is the shared cursor into
 * tbl.Rows: add, delete, find and enumeration all move it, while EQDoppelt and UniqueID restore it
 * through a bookmark. With IsAutoUpdate set, AddNewRecord, DeleteRecord and ClearTable pass the
 * table to ado._Update at once. The merge methods instead call Update after their loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;

namespace Common
{
    public class AdoTblGuid : AdoTbl
    {
        /// <summary>
        /// Key column name; MDB_IdGuid returns it for this class, and
        /// DataRowHelper.GetGuid(DataRow) reads the same column.
        /// </summary>
        public const string MDB_GUID = "GUID";

        // ueerschreiben der Virtual Funktions
        public override string MDB_IdGuid { get { return MDB_GUID; } }

        /// <summary>
        /// Where DeleteRecord leaves the cursor: MovePrevOrNext tries the previous row before the
        /// next one, MoveNextOrPrev the reverse, and MoveNone has no case in the switch, so rowIdx
        /// keeps the deleted row's position.
        /// </summary>
        public enum DeleteRecordOption
        {
            MoveNext,
            MovePrevious,
            MovePrevOrNext,
            MoveNextOrPrev,
            MoveNone
        }

        /// <summary>
        /// Spezielle Konstruktor für Tabellen mit einer GUID in Spalte "GUID"
        /// </summary>
        public AdoTblGuid(Ado aAdo, DataTable aTbl, bool aMultiUser, bool aAutoUpdate, bool aMustHaveARecord, LogMode aUpdateLogMode, bool aIsSchemaChanged = false)
            : 
            base(aAdo, aTbl, aMultiUser, aAutoUpdate, aMustHaveARecord, aUpdateLogMode)
        {
            IsInit = true;
            IsSchemaChanged = aIsSchemaChanged;

            if (aAdo is Sql)
            {
                ((Sql)aAdo).SetGuidPrimaryKey(aTbl.TableName);
            }
        }

        public AdoTblGuid(bool aMustHaveARecord)
            : base(aMustHaveARecord)
        {
            IsInit = true;

        }

        #region Get, Set, GetDefault Funktionen

        /// <summary>
        /// Lesen von GUID
        /// </summary>
        public Guid GetGuid()
        {
            return (Guid)_GetValue(MDB_GUID, typeof(Guid), Guid.Empty);
        }

        /// <summary>
        /// GetGuid runs inside a HideExceptionHandler scope, and any exception reaching the catch
        /// yields Guid.Empty, so a caller cannot tell a failed read from a stored empty Guid.
        /// </summary>
        public Guid GetSafeGuid()
        {
            try
            {
                using (new HideExceptionHandler())
                {
                    return GetGuid();
                }
            }
            catch
            {
                return Guid.Empty;
            }
        }



        public Guid GetGuid(Guid aDefault)
        {
            return (Guid)_GetValue(MDB_GUID, typeof(Guid), aDefault);
        }

        #endregion

        /// <summary>
        /// Neuanlegen eines Datensatzes
        /// </summary>
        public override bool AddNewRecord(params NameValueStruct[] aArgs)
        {
            try
            {
                DataRow newRow = tbl.NewRow();
                // The fresh Guid is set before aArgs are applied, so an argument naming the GUID
                // column overrides it; AppendAndReplace uses this to carry a source row's Guid
                // over.
                newRow[MDB_GUID] = Guid.NewGuid();

                if (aArgs.Length > 0)
                {                    
                    for (int i = 0; i < aArgs.Length; i++)
                    {
                        // A missing column is created with the runtime type of the value; a null
                        // Value makes GetType throw, which lands in the catch and returns false.
                        if (!tbl.Columns.Contains(aArgs[i].ColumnName))
                            AddColumn(aArgs[i].ColumnName, aArgs[i].Value.GetType());

                        newRow[aArgs[i].ColumnName] = aArgs[i].Value;
                    }
                }
                tbl.Rows.Add(newRow);
                rowIdx = tbl.Rows.Count - 1;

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
        /// Löscht den die aktulle Zeile. Im Gegensatz zu Delete ist hier der BOF ode EOF-Status gegen Exception geschützt.
        /// </summary>
        /// <param name="aDeleteRecordOption"></param>
        /// <returns></returns>
        public bool DeleteRecord(DeleteRecordOption aDeleteRecordOption)
        {
            try
            {
                // With MustHaveARecord, the last row may not be deleted; RecordCount leaves out
                // rows already marked deleted.
                if (MustHaveARecord && RecordCount == 1)
                {
                    // The throw is caught by this method's own catch, so the caller gets false and
                    // no row is deleted.
                    throw new ProgrammersException("Der letzte Record dieser Tabelle darf nicht gelöscht werden.");
                }
                DataRow row = tbl.Rows[rowIdx];
                // In ADO.NET a row in state Added is removed from tbl.Rows by Delete and becomes
                // Detached, shifting later rows down one index; any other row stays in place
                // marked Deleted. The switch reads the state after the optional _Update.
                row.Delete();

                if (IsAutoUpdate) ado._Update(this);
                switch (aDeleteRecordOption)
                {
                    case DeleteRecordOption.MoveNext:
                        if (row.RowState == DataRowState.Deleted)
                        {
                            MoveNext();
                        }
                        else
                        {
                            if (row.RowState == DataRowState.Detached)
                            {
                                // After a detach the following row has slid into rowIdx. Example:
                                // rows 0..2 with rowIdx 1 leave Count 2, and index 1 is the former
                                // third row; with rowIdx 2 there is no next row, so rowIdx becomes
                                // -1.
                                if (tbl.Rows.Count > rowIdx)
                                {
                                    // alles Ok EOF besteht noch
                                }
                                else
                                {
                                    rowIdx = -1;
                                }
                            }
                        }
                        break;

                    case DeleteRecordOption.MovePrevious:
                        if (row.RowState == DataRowState.Deleted)
                        {
                            MovePrevious();
                        }
                        else
                        {
                            if (row.RowState == DataRowState.Detached)
                            {
                                // Rows before a detached one keep their indices, so rowIdx - 1 is
                                // the previous row; at index 0 none exists.
                                if (rowIdx > 0)
                                    rowIdx--;
                                else
                                    rowIdx = -1;
                            }
                        }
                        break;

                    case DeleteRecordOption.MovePrevOrNext:
                        if (row.RowState == DataRowState.Deleted)
                        {
                            // rowIdx is restored before MoveNext so the forward move starts from
                            // the deleted row's position, whatever the failed MovePrevious left
                            // behind.
                            int idx = rowIdx;
                            if (!MovePrevious())
                            {
                                rowIdx = idx;
                                MoveNext();
                            }
                        }
                        else
                        {                            
                            if (row.RowState == DataRowState.Detached)
                            {
                                // Prefer the previous row; at index 0 fall back to the row that
                                // slid into index 0, or to -1 when no rows remain.
                                if (rowIdx > 0)
                                    rowIdx--;
                                else
                                {
                                    if (tbl.Rows.Count > rowIdx) 
                                    {
                                        // alles Ok EOF besteht noch
                                    }
                                    else
                                        rowIdx = -1;
                                }
                            }
                        }
                        break;

                    case DeleteRecordOption.MoveNextOrPrev:
                        if (row.RowState == DataRowState.Deleted)
                        {                            
                            int idx = rowIdx;
                            if (!MoveNext())
                            { 
                                rowIdx = idx;
                                MovePrevious();
                            }
                        }
                        else
                        {
                            if (row.RowState == DataRowState.Detached)
                            {
                                // Keep the row that slid into rowIdx; only when the deleted row
                                // was last step back, or set -1 when it was the only row.
                                if (tbl.Rows.Count > rowIdx)
                                {
                                    // alles Ok EOF besteht noch
                                }
                                else
                                {
                                    if (rowIdx > 0)
                                        rowIdx--;
                                    else
                                        rowIdx = -1;
                                }
                            }
                        }
                        break;
                }
                

                return true;
            }
            catch (Exception ex)
            {
                ExceptionHandlerAdoTbl(ex);
                return false;
            }
        }

        public bool ClearTable()
        {
            try
            {
                // Rows are deleted from the end, because Delete removes rows in state Added from
                // the collection and would shift the indices a forward loop has not yet visited.
                for (int i = tbl.Rows.Count - 1; i >= 0; i--)
                {
                    tbl.Rows[i].Delete();
                }
                rowIdx = -1;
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
        /// The current row is tested first and kept when it already holds aGUID; otherwise the
        /// first non-deleted match becomes current. On no match rowIdx is unchanged; a missing GUID
        /// column or a DBNull value makes the indexer or cast throw, which also yields false.
        /// </summary>
        public bool FindGuidRecord(Guid aGUID)
        {
            try
            {
                int guidCol = tbl.Columns.IndexOf(MDB_GUID);
                // rowNeu counts deleted rows too, so it stays equal to the row's index in
                // tbl.Rows.
                int rowNeu = 0;

                if (rowIdx >= 0)
                {
                    // test aktuelle Record
                    if (tbl.Rows[rowIdx].RowState != System.Data.DataRowState.Deleted)
                    {
                        if (aGUID == (Guid)tbl.Rows[rowIdx][guidCol])
                        {
                            // alles OK
                            return true;
                        }
                    }
                }

                foreach (DataRow row in tbl.Rows)
                {
                    if (row.RowState != DataRowState.Deleted)
                    {
                        if (aGUID == (Guid)row[guidCol])
                        {
                            rowIdx = rowNeu;
                            return true;
                        }
                    }
                    rowNeu++;
                }
                return false;
            }
            catch (Exception ex)
            {
                ExceptionHandlerAdoTbl(ex);
                return false;
            }
        }

        /// <summary>
        /// Test ob schon ein Wert vorhanden ist
        /// 
        /// Beispiel für eine Ueberprüfung nach 2 Spalten (z.B. NAME und GRUPPE)
        ///            if (EQDoppelt(guid, NameValueStruct(adoFNR.FNR_NAME, txtName.Text)
        ///                          new NameValueStruct(adoFNR.F_GRUPPE, txtGruppe[0].Text)))
        /// </summary>
        public bool EQDoppelt(Guid aGuid, params NameValueStruct[] aFindArr)
        {
            if (IsTableEmpty)
                return false;

            Bookmark pos = GetBookmark();
            try
            {
                bool found;
                foreach (DataRow row in tbl.Rows)
                {
                    if (row.RowState == DataRowState.Deleted)
                        continue;
                    found = true;
                    for (int i = 0; i < aFindArr.Length; i++)
                    {
                        // object.Equals compares the boxed values including their type: an Int32
                        // column holding 5 does not match a value of 5L, and DBNull.Value does not
                        // match null.
                        if (!object.Equals(row[aFindArr[i].ColumnName], aFindArr[i].Value))
                        {
                            found = false;
                            break;
                        }
                    }
                    if (found)
                    {
                        // The row carrying aGuid is excluded, so a record being edited is not
                        // reported as its own duplicate.
                        if ((Guid)row[MDB_GUID] != aGuid)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            finally
            {
                SetBookmark(pos);
            }
        }

        
        /// <summary>
        /// Alle Records von aSrcTable in die akuelle Tabelle hinzufügen.
        /// </summary>
        public void AppendAndReplace(AdoTblGuid aSrcTable)
        {
            if (aSrcTable.MoveFirst())
            {
                do
                {
                    Guid guid = aSrcTable.GetGuid();

                    if (!FindGuidRecord(guid))
                        AddNewRecord(new NameValueStruct(MDB_GUID, guid));

                    CopyRecord(aSrcTable, MDB_GUID);

                } while (aSrcTable.MoveNext());
                Update();
            }
        }


        /// <summary>
        /// Alle Records von aSrcTable in die akuelle Tabelle hinzufügen.
        /// </summary>
        public void Append(AdoTblGuid aSrcTable, string aColumnNameWithStrings)
        {
            if (aSrcTable.MoveFirst())
            {
                do
                {
                    string str = aSrcTable.GetString(aColumnNameWithStrings, "");
                    if (!FindEQRecord(new NameValueStruct(aColumnNameWithStrings, str)))
                    {
                        AddNewRecord(new NameValueStruct(aColumnNameWithStrings, str));
                        CopyRecord(aSrcTable, MDB_GUID);
                    }
                } while (aSrcTable.MoveNext());
                Update();
            }
        }

        /// <summary>
        /// Same as the overload above for an ID-keyed source; CopyRecord is called without a column
        /// name here.
        /// </summary>
        public void Append(AdoTblID aSrcTable, string aColumnNameWithStrings)
        {
            if (aSrcTable.MoveFirst())
            {
                do
                {
                    string str = aSrcTable.GetString(aColumnNameWithStrings, "");
                    if (!FindEQRecord(new NameValueStruct(aColumnNameWithStrings, str)))
                    {
                        AddNewRecord(new NameValueStruct(aColumnNameWithStrings, str));
                        CopyRecord(aSrcTable);
                    }
                } while (aSrcTable.MoveNext());
                Update();
            }
        }

        /// <summary>
        /// Saves the text of the faulty value, writes aDefault into the column and shows one
        /// message naming database, table, current Guid, column and value. For value types aDefault
        /// is never null, so aValue is always replaced; a null reference-type default leaves aValue
        /// and the column unchanged.
        /// </summary>
        public void ValueError<T>(string aColumnName, ref T aValue, T aDefault, string aComment)
        {
            string idName = "???";
            string idWert = "???";
            string aValWert = "???";
            string defWert = string.Empty;

            try
            {
                // zuerst aValue sichern für die Message. Danach wird nochmal mit dem Default korrigiert
                aValWert = aValue.ToString();

                if (aDefault != null)
                {
                    aValue = aDefault;
                    if (SetValue(aColumnName, aValue))
                        defWert = string.Format("; Durch Defaultwert({0}) ersetzt und korrigiert.", aDefault);
                    else
                        defWert = string.Format("; Durch Defaultwert({0}) ersetzt.", aDefault);
                }
                if (!IsTableEmpty)
                {
                    idName = MDB_GUID;
                    idWert = GetGuid().ToString();
                }
                string mt = string.Format("Fehler in Datenbank='{0}', Tabelle='{1}', {2}='{3}', Spalte='{4}', Wert='{5}'{6}", DatabaseName, Name, idName, idWert, aColumnName, aValWert, defWert);
                if (!string.IsNullOrEmpty(aComment))
                    mt += ("; " + aComment);

                Common.UP.BenutzerHinweis(mt);
            }
            catch (Exception ex)
            {
                ExceptionHandlerAdoTbl(ex);
            }
        }

        public void ValueError<T>(string aColumnName, ref T aValue, T aDefault)
        {
            ValueError<T>(aColumnName, ref aValue, aDefault, string.Empty);
        }


        public void CheckValueError<T>(string aColumnName, ref T aValue, T aMin, T aMax, T aDefault)
          where T : IComparable
        {
            // Bounds are inclusive: with aMin 0 and aMax 100, 100 passes and 101 is replaced by
            // aDefault through ValueError.
            if (aValue.CompareTo(aMin) < 0 || aValue.CompareTo(aMax) > 0)
                ValueError<T>(aColumnName, ref aValue, aDefault, string.Empty);
        }

        public void CheckValueError<T>(string aColumnName, ref T aValue, T aMin, T aMax, T aDefault, string aComment)
            where T : IComparable
        {
            if (aValue.CompareTo(aMin) < 0 || aValue.CompareTo(aMax) > 0)
                ValueError<T>(aColumnName, ref aValue, aDefault, aComment);
        }


        /// <summary>
        /// Ermöglicht foreach (typ varial in dav)
        /// </summary>
        public IEnumerator<Guid> GetEnumerator()
        {
            if (MoveFirst())
            {
                do
                {
                    yield return GetGuid();
                    
                } while (MoveNext());
            }
        }


        public string WriteTableToCSV(string aFileName, List<Guid> aList)
        {
            try
            {
                CTextFileWrite file = new CTextFileWrite(aFileName, FileModeEx.Create, LogModeEx.None, Encoding.Default);
                if (file.Open())
                {
                    try
                    {
                        string txt = string.Empty;

                        // Spaltenname schreiben
                        DataColumnCollection cols = GetDataColumns();

                        // Header of column names joined by UP.ExcelListSeparator; Remove then
                        // drops the last character, which is the trailing separator when it is one
                        // character long.
                        foreach (DataColumn c in cols)
                        {
                            txt += (c.ColumnName + UP.ExcelListSeparator);
                        }
                        txt = txt.Remove(txt.Length - 1);
                        file.WriteLine(txt);


                        // Only rows whose Guid occurs in aList are written, found by a linear
                        // search per row; values go out via ToString without quoting, so DBNull
                        // becomes an empty field.
                        foreach (Guid g in this)
                        {
                            bool found = false;
                            foreach (Guid gAusw in aList)
                            {
                                if (g == gAusw)
                                {
                                    found = true;
                                    break;
                                }
                            }

                            if (!found)
                                continue;

                            txt = string.Empty;
                            // rowIdx is the row the enumerator just moved to, so this reads the
                            // row of g.
                            object[] objectArr = tbl.Rows[rowIdx].ItemArray;

                            foreach (object o in objectArr)
                            {
                                txt += (o.ToString() + UP.ExcelListSeparator);
                            }
                            txt = txt.Remove(txt.Length - 1);

                            file.WriteLine(txt);

                        }
                        // An empty string means success; any other return value is error text from
                        // the failed Open or a caught exception.
                        return string.Empty;
                    }
                    finally
                    {
                        file.Dispose();
                    }
                }
                else
                    return string.Format(Res.Fehler_bei_x_, "file.Open");

            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }


        /// <summary>
        /// Renumbers column "ID" in cursor order, e.g. three rows get 1, 2 and 3, then restores the
        /// cursor; the RecordCount check keeps MoveFirst off an empty table.
        /// </summary>
        public void UniqueID()
        {
            if (RecordCount > 0)
            {
                Bookmark bm = GetBookmark();
                try
                {
                    MoveFirst();
                    int id = 1;
                    do
                    {
                        SetValue("ID", id++);
                    } while (MoveNext());
                }
                finally
                {
                    SetBookmark(bm);
                }
            }
        }
    }
}
