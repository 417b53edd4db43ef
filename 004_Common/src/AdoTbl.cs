using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using System.Data;
using System.Linq;

namespace Common
{
    /// <summary>
    /// Einzelner Datensatz
    /// </summary>
    public abstract class AdoTbl : IDisposable
    {
        /// <summary>
        /// Dummy-Feldname für die BoolValueT-Bits
        /// </summary>
        private const string s_BoolValueT = "BoolValueT";

        /// <summary>
        /// Dummy-Feldname für die BoolValueF-Bits
        /// </summary>
        private const string s_BoolValueF = "BoolValueF";


        /// <summary>
        /// Fester Wert für "keine Zahl"
        /// </summary>
        protected const Single vbNoSingle = 3.4028233e+38f;

        /// <summary>
        /// Fester Wert für "keine Zahl"
        /// </summary>
        protected const Double vbNoDouble = 1.7976931348623155e+308;



        /// <summary>
        /// Schedult immer ein Update. Der Rest wird im App-Thread ausgeführt.
        /// Ist eher unsinnig und sollte unbedingt ganz am Schluß im App-Thread gemacht
        /// werden. Wird auch kaum benutzt
        /// </summary>
        protected bool IsAutoUpdate;


        /// <summary>
        /// Update + ImportSchema bereits im App-Thread gemacht
        /// </summary>
        protected bool IsSchemaChanged;

        /// <summary>
        /// Gibt an, daß mindestens ein Datensatz vorhanden sein sollte
        /// </summary>
        protected bool MustHaveARecord;

        /// <summary>
        /// Dataset, in dem diese Tabelle liegt
        /// </summary>
        protected readonly Ado ado;

        /// <summary>
        /// Lokale Version der Zieltabelle
        /// </summary>
        protected DataTable tbl;

        /// <summary>
        /// Kann Datenbank von mehreren Rechnern gleichzeitig benutzt werden ?
        /// </summary>
        private bool isMultiUser;

        /// <summary>
        /// Name der Datenbank zur Fehlerausgabe
        /// </summary>
        public readonly string DatabaseName;



        /// <summary>
        /// Versetztes Datenbank-Id
        /// </summary>
        public abstract string MDB_IdGuid { get; }

        /// <summary>
        /// Fügt am Ende der Tabelle einen Row ein und setzt rowIdx auf diese Row
        /// </summary>
        /// <param name="aArgs">Zu setzende Werte</param>
        public abstract bool AddNewRecord(params NameValueStruct[] aArgs);

        /// <summary>
        /// Kann Datenbank von mehreren Rechnern gleichzeitig benutzt werden ?
        /// </summary>
        public bool IsMultiUser { get { return isMultiUser; } protected set { isMultiUser = value; } }

        /// <summary>
        /// Tabelle
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public DataTable _dataTable { get { return tbl; } set { tbl = value; } }

        /// <summary>
        /// Name der Tabelle
        /// </summary>
        public string Name { get { return tbl.TableName; } }

        /// <summary>
        /// Muß vor <see cref="Ado.RefillDataset(AdoTbl,string)"/> gesetzt werden, denn die Angaben wirken sich auf SELECT-Clause des SQL-Statements aus.
        /// </summary>
        public bool AutoUpdate
        {
            get
            {
                return IsAutoUpdate;
            }

            set
            {
                try
                {
                    if (IsAutoUpdate != value) // Nur im Änderungsfall ausführen
                    {
                        // A multi-user table must not use AutoUpdate. Turning it off is still
                        // allowed.
                        if (IsMultiUser && value)
                            throw new ProgrammersException(
                                "Das Ado-Objekt ist mit MultiUser=true erstellt worden. Das AdoTbl-Objekt der Tabelle \"{0}\" kann deshalb nicht AutoUpdate=true verwenden.",
                                tbl.TableName);

                        // Switching the mode flushes pending changes with Update first, while
                        // IsAutoUpdate is still false. Update would refuse to run once the flag is
                        // true.
                        if (IsInit && !IsAutoUpdate)
                            Update();

                        // The flag is only assigned after the flush, so Update does not reject the
                        // call.
                        IsAutoUpdate = value;
                    }
                }
                catch (Exception exc)
                {
                    ExceptionHandlerAdoTbl(exc);
                }
            }
        }

        /// <summary>
        /// Muß vor <see cref="Ado.RefillDataset(AdoTbl,string)"/> gesetzt werden, denn die Angaben wirken sich auf SELECT-Clause des SQL-Statements aus.
        /// </summary>
        public ConflictOption ConflictOption
        {
            get
            {
                return conflictOption;
            }

            set
            {
                try
                {
                    // Single-user tables accept only CompareAllSearchableValues.
                    if (!IsMultiUser && (value != ConflictOption.CompareAllSearchableValues))
                        throw new ProgrammersException(
                            "Das Ado-Objekt ist mit MultiUser=false erstellt worden. Das AdoTbl-Objekt der Tabelle \"{0}\" kann deshalb nur mit ConflictOption=CompareAllSearchableValues arbeiten.",
                            tbl.TableName);
                    conflictOption = value;
                }
                catch (Exception exc)
                {
                    ExceptionHandlerAdoTbl(exc);
                }
            }
        }

        /// <summary>
        /// All 128 bits set. This is the fallback value for columns holding flags whose Default is
        /// true.
        /// </summary>
        private readonly Guid GuidFF =
            new Guid(
                new Byte[]
                {
                    255, 255, 255, 255, 255, 255,
                    255, 255, 255, 255, 255, 255,
                    255, 255, 255, 255
                });

        /// <summary>
        /// Tabelle über <see cref="ado.FillDataset(Tables)"/> gefüllt
        /// </summary>
        protected bool IsInit = false;

        /// <summary>
        /// Aktueller Datensatz
        /// </summary>
        protected int rowIdx = -1;

        /// <summary>
        /// Änderungen der Tabelle ins Server-Dataset übernehmen: In <see cref="ado.Update(AdoTbl)"/> allerdings wird die gesamte aktuelle Tabelle als Änderung aufgefaßt?? <br></br>
        /// {Default = False}
        /// </summary>
        public bool UpdateChangedTableData = false;

        /// <summary>
        /// {Default = CompareAllSearchableValues} Beim Update wird, wenn <see cref="IsMultiUser"/> true ist, 
        /// einfach die gesamte Zeile geschrieben.<br />
        /// <para>Wenn das Datenbankobjekt mit IsMultiUser=false erstellt worden ist, dann geht bei allen 
        /// anderen Einstellung als <see cref="ConflictOption.CompareAllSearchableValues"/> ein Exception los.
        /// Damit soll vermieden ausgeschlossen warden, daß man bei Einzelbenutzerbetrieb
        /// einen Update auf eine geänderte Zeile macht und hinterher nur wundert warum
        /// die Änderung nicht gesetzt worden ist.
        /// </para>
        /// </summary>
        protected ConflictOption conflictOption = ConflictOption.CompareAllSearchableValues;

        /// <summary>
        /// Wie <see cref="AutoUpdate"/> nur für UpdateChangedTableData=true
        /// </summary>
        public LogMode UpdateLogMode = LogMode.AllWithoutException;

        /// <summary>
        /// Tabelle
        /// </summary>
        /// <param name="aAdo">Noch nicht initialisiert.</param>
        /// <param name="aTbl">(SELECT * FROM aTbl.Name)</param>
        /// <param name="aMultiUser">Über MSSQL-Server arbeiten ?</param>
        /// <param name="aAutoUpdate">IsAutoUpdate ?</param>
        /// <param name="aMustHaveARecord">Für MoveFirst, MoveNext, etc. muß die Tabelle aus mindestens einem Record bestehen.</param>
        /// <param name="aUpdateLogMode">Wie soll im Fehlerfall geloggt werden.</param>
        public AdoTbl(Ado aAdo, DataTable aTbl, bool aMultiUser, bool aAutoUpdate, bool aMustHaveARecord, LogMode aUpdateLogMode)
        {
            // DatabaseName and tbl must be set before AutoUpdate, because its setter and error
            // handler read tbl.TableName and ado.
            ado = aAdo;
            DatabaseName = aAdo.DatabaseName;
            tbl = aTbl;
            IsMultiUser = aMultiUser;
            // This goes through the property setter, so the multi-user check applies. A table that
            // is not yet initialised (IsInit false) is not flushed here.
            AutoUpdate = aAutoUpdate;
            MustHaveARecord = aMustHaveARecord;
            UpdateLogMode = aUpdateLogMode;
            // The cursor starts on the first row when rows exist, and stays at -1 for an empty
            // table.
            if (tbl.Rows.Count > 0)
                rowIdx = 0;
        }


        /// <summary>
        /// Virtuelle Tabelle
        /// </summary>
        /// <param name="aMustHaveARecord">Für MoveFirst, MoveNext, etc. muß die Tabelle aus mindestens einem Record bestehen.</param>
        public AdoTbl(bool aMustHaveARecord)
        {
            tbl = null;
            MustHaveARecord = aMustHaveARecord;
            if (tbl != null && tbl.Rows.Count > 0)
                rowIdx = 0;
        }

        /// <summary>
        /// Objekt wird nicht sofort zerstört.  Alle Änderungen müssen vorher in die DB mit <see cref="Update"/>
        /// abgespeichert werden, wenn bei <see cref="AutoUpdate"/> = False gearbeitet worden ist.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // This is called before the check, so the finaliser stays suppressed even if the
                // check below throws.
                System.GC.SuppressFinalize(this);

                int cAdded = 0;
                int cDeleted = 0;
                int cModified = 0;

                // Counts pending changes. A table that still holds unsaved rows raises an
                // exception instead of being released.
                foreach (DataRow row in tbl.Rows)
                {
                    DataRowState s = row.RowState;
                    if ((s & DataRowState.Added) != 0)
                        cAdded++;
                    if ((s & DataRowState.Deleted) != 0)
                        cDeleted++;
                    if ((s & DataRowState.Modified) != 0)
                        cModified++;
                }

                if ((cAdded != 0) || (cDeleted != 0) || (cModified != 0))
                    throw new ProgrammersException(
                        "Datensätze (Added={0}, Deleted={1}, Modified={2}) in Tabelle \"{3}\" wurde nicht in der Datenbank abgespeichert.",
                        cAdded,
                        cDeleted,
                        cModified,
                        tbl.TableName);

                // The table is only detached when no changes are pending.
                _dataTable = null;
            }
            catch (Exception exc)
            {
                ExceptionHandlerAdoTbl(exc);
            }
        }

        /// <summary>
        /// Logs the error with server, database and table names and then always rethrows. Callers'
        /// catch blocks therefore never complete normally, and their return values after this call
        /// are not reached.
        /// </summary>
        protected void ExceptionHandlerAdoTbl(Exception aException)
        {
            if (ado is Sql adosql)
            {
                UP.ExceptionHandler(
                    1,
                    aException,
                    string.Format(Res.Server_x_Datenbank_x_Tabelle_x_, adosql.ServerName, adosql.DatabaseName, tbl.TableName));
            }
            else
            {
                UP.ExceptionHandler(1, aException, string.Format("{0}, Tabelle '{1}'", ado.DatabaseName, tbl.TableName));
            }

            // The rethrow passes the original exception on to the caller after it has been logged.
            throw aException;
        }

        /// <summary>Gibt Stringnamen und String von aIndex als Zeichenkette zurück. Zum Beispiel für Datenbankspalten.</summary>
        public static string StringAndIndex(string aString, int aIndex)
        {
            return aString + "(" + aIndex.ToString() + ")";
        }

        /// <summary>
        /// Ob Tabelle einen Record aufweist.
        /// </summary>
        public bool IsTableEmpty
        {
            get
            {
                // Rows marked Deleted still stay in Rows until the changes are accepted, so they
                // are skipped here.
                foreach (DataRow row in tbl.Rows)
                {
                    if (row.RowState != DataRowState.Deleted)
                        return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Anzahl Datensätze
        /// </summary>
        public int RecordCount
        {
            get
            {
                int cRecords = 0;

                foreach (DataRow row in tbl.Rows)
                {
                    // Deleted rows are excluded, so this count can be smaller than tbl.Rows.Count.
                    if (row.RowState != DataRowState.Deleted)
                        cRecords++;
                }

                return cRecords;
            }
        }

        /// <summary>
        /// Ungelöschte Werte aus aColumnName als Array zurückgeben.
        /// </summary>
        /// <returns>Gibt ein Array des Typs des Inhalt der Tabellenzelle "aColumnName" zurück.</returns>
        public T[] GetTableFieldArr<T>(string aColumnName, T aDummyWithCorrectType)
        {
            int recordCount = RecordCount;
            // The array is sized by non-deleted rows. Cells holding DBNull keep default(T), and a
            // missing column leaves the whole array at default values.
            T[] aRet = new T[recordCount];

            if (recordCount > 0)
            {
                if (CheckForColumn(aColumnName))
                {
                    int idx = 0;
                    foreach (DataRow rowCurr in tbl.Rows)
                    {
                        if (rowCurr.RowState != DataRowState.Deleted)
                        {
                            object v = rowCurr[aColumnName];
                            if (v != System.DBNull.Value)
                                aRet[idx] = (T)v;
                            idx++;
                        }
                    }
                }
            }

            return aRet;
        }

        /// <summary>
        /// Gibt die Spaltennamenssammlung zurück.
        /// </summary>
        public DataColumnCollection GetDataColumns()
        {
            return tbl.Columns;
        }

        /// <summary>Überprüft, ob eine Spalte existiert.</summary>
        public bool CheckForColumn(string aColumnName)
        {
            try
            {
                return tbl.Columns.Contains(aColumnName);
            }
            catch (Exception exc)
            {
                ExceptionHandlerAdoTbl(exc);
                return false;
            }
        }

        /// <summary>
        /// Fügt der Tabelle mit <see cref="Ado._UpdateSchema(string)"/> eine neue Spalte hinzu.
        /// </summary>
        public bool AddColumn(string aColumnName, Type aValueType)
        {
            try
            {
                tbl.Columns.Add(aColumnName, aValueType);
                // Wenn Update nicht erfolgreich, im App-Thread nachholen
                IsSchemaChanged = !ado._UpdateSchema(tbl.TableName);
                return true;
            }
            catch (Exception exc)
            {
                ExceptionHandlerAdoTbl(exc);
                return false;
            }
        }

        /// <summary>
        /// Fügt der Tabelle mit <see cref="Ado._UpdateSchema(string)"/> hinzu auch falls vorhanden neue Spalte(n) hinzu.
        /// </summary>
        public void AddColumns(DataTable aDataTable)
        {
            foreach (DataColumn srcColumn in aDataTable.Columns)
            {
                var aKey = srcColumn.ColumnName;
                if (CheckForColumn(aKey))
                {
                    // Existing columns are kept, but a differing type aborts the loop. Columns
                    // already added before that point stay added.
                    if (tbl.Columns[aKey].DataType != srcColumn.DataType)
                        throw new ArgumentException(string.Format("Tabelle '{0}', Spalte '{1}': Typen unterschiedlich Ist: '{2}' Soll: '{3}'", Name, aKey, tbl.Columns[aKey].DataType,
                            srcColumn.DataType));
                }
                else
                {
                    AddColumn(aKey, srcColumn.DataType);
                }
            }
        }

        /// <summary>
        /// Entfernt die Spalte aus der Tabelle
        /// </summary>
        /// <param name="aColumnName">Spaltenname</param>
        /// <param name="aWithProgrammersException">Entweder Taktische- oder ProgrammersException, wenn Speltenname nicht existiert</param>
        public bool RemoveColumn(string aColumnName, bool aWithProgrammersException)
        {
            try
            {
                try
                {
                    // Columns.Remove throws ArgumentException for an unknown name and also for a
                    // column that cannot be removed. The Contains check that follows tells these
                    // two cases apart.
                    tbl.Columns.Remove(aColumnName);
                    // Wenn Update nicht erfolgreich, im App-Thread nachholen
                    IsSchemaChanged = !ado._UpdateSchema(tbl.TableName);
                    return true;
                }
                catch (ArgumentException)
                {
                    if (aWithProgrammersException)
                    {
                        if (!tbl.Columns.Contains(aColumnName))
                            throw new ProgrammersException(
                                "Spalte \"{0}\" in Tabelle \"{1}\" existiert nicht.",
                                aColumnName,
                                tbl.TableName);
                        throw new ProgrammersException(
                            "Spalte \"{0}\" in Tabelle \"{1}\" existiert, aber kann nicht gelöscht werden.",
                            aColumnName,
                            tbl.TableName);
                    }

                    // Without aWithProgrammersException, a failed removal is reported only as
                    // false.
                    return false;
                }
            }
            catch (Exception exc)
            {
                ExceptionHandlerAdoTbl(exc);
                return false;
            }
        }

        /// <summary>
        /// Valuename in Tabelle umbenennen.
        /// </summary>
        public bool RenameColumn(string aColumnName, string aNewColumnName)
        {
            try
            {
                // The local name is changed first. If the database rename then fails, the
                // in-memory column already carries the new name.
                tbl.Columns[aColumnName].ColumnName = aNewColumnName;
                ado.RenameColumn(tbl.TableName, aColumnName, aNewColumnName);
                return true;
            }
            catch (Exception exc)
            {
                ExceptionHandlerAdoTbl(exc);
                return false;
            }
        }

        /// <summary>
        /// Ermittelt den DataValueType
        /// </summary>
        public Type GetColumnDataType(string aColumnName)
        {
            try
            {
                return tbl.Columns[aColumnName].DataType;
            }
            catch (Exception exc)
            {
                ExceptionHandlerAdoTbl(exc);
                return null;
            }
        }

        /// <summary>Erzeugt eine Warteschlange anhand der Reihenfolge im Dataset.</summary>
        public DataView CreateDataView(string aRowFilter, string aSort, DataViewRowState aDataViewRowState)
        {
            return new DataView(this._dataTable, aRowFilter, aSort, aDataViewRowState);
        }

        /// <summary>
        /// Kopiert aktuelle Zeile von aSrcTable in diese Zeile der aktuellen Tabelle.
        /// </summary>
        /// <param name="aSrcTable">Falls Nothing = CopyRecordAdd</param>
        /// <param name="aUpdate">Update gleich starten</param>
        /// <param name="aMdbNullConvert">"MDB_NULL" beim Kopieren in System.DBNull.Value umwandeln</param>
        /// <param name="aNoCopyColumns">Diese Columns nicht kopieren (ID + DBVER).</param>
        /// <remarks>Braucht ein "ID-AUTOINCREMENT"-Feld, damit es wenig Zugriffsverletzungen gibt.</remarks>
        public bool CopyRecord(AdoTbl aSrcTable, bool aUpdate, bool aMdbNullConvert, params string[] aNoCopyColumns)
        {
            try
            {
                var bRememberIsAutoUpdate = IsAutoUpdate;
                // AutoUpdate is switched off while copying, so that every SetValue does not
                // trigger its own update. It is restored in finally, and a single update follows
                // only when aUpdate is set.
                IsAutoUpdate = false;

                DataTable srcTbl = null;
                DataRow srcRow = null;
                try
                {
                    // When copying within the same table, the source row is captured before
                    // AddNewRecord moves the cursor to the new row.
                    if (aSrcTable == null || aSrcTable == this)
                    {
                        srcTbl = _dataTable;
                        srcRow = GetDataRow();
                        AddNewRecord();
                    }
                    else
                    {
                        srcTbl = aSrcTable._dataTable;
                        srcRow = aSrcTable.GetDataRow();
                    }

                    foreach (DataColumn clm in srcTbl.Columns)
                    {
                        var aColumnName = clm.ColumnName;
                        if (!aNoCopyColumns.Contains(aColumnName))
                        {
                            var aValue = srcRow[aColumnName];
                            // With aMdbNullConvert, the text "MDB_NULL" is written as an empty
                            // string.
                            if (aMdbNullConvert && (aValue.GetType() == Ado.typeString) && ((string)aValue == "MDB_NULL"))
                                aValue = "";
                            // DBNull source values are skipped, so the target keeps whatever it
                            // already holds in those columns.
                            if (!Convert.IsDBNull(aValue))
                            {
                                // A text value in a "GUID" column is converted to Guid to match a
                                // Guid-typed (or missing) target column; a text-typed target
                                // column keeps the text. This throws if the text cannot be parsed.
                                if (clm.ColumnName == "GUID" && aValue.GetType() == Ado.typeString
                                    && tbl.Columns[aColumnName]?.DataType != Ado.typeString)
                                    aValue = new Guid(aValue.ToString());

                                // Columns missing in the target are created with the source
                                // value's type by SetValue.
                                SetValue(aColumnName, aValue);
                            }
                        }
                    }
                }
                finally
                {
                    srcTbl = null;
                    srcRow = null;
                    IsAutoUpdate = bRememberIsAutoUpdate;
                }

                if (aUpdate)
                    ado._Update(this);

                return true;
            }
            catch (Exception exc)
            {
                ExceptionHandlerAdoTbl(exc);
                return false;
            }
        }

        /// <summary>
        /// Kopiert aktuelle Zeile von aSrcTable in diese Zeile der aktuellen Tabelle.
        /// </summary>
        /// <param name="aSrcTable">Falls Nothing = CopyRecordAdd</param>
        /// <param name="aNoCopyColumns">Diese Columns nicht kopieren (ID + DBVER).</param>
        /// <remarks>Braucht ein "ID-AUTOINCREMENT"-Feld, damit es wenig Zugriffsverletzungen gibt.</remarks>
        public bool CopyRecord(AdoTbl aSrcTable, params string[] aNoCopyColumns)
        {
            return CopyRecord(aSrcTable, AutoUpdate, false, aNoCopyColumns);
        }

        /// <summary>
        /// Hängt einen neuen Record an und kopiert aktuelle Zeile von aSrcTable in diese Zeile der aktuellen Tabelle.
        /// </summary>
        /// <param name="aSrcTable">Falls Nothing = CopyRecordAdd</param>
        /// <param name="aUpdate">Update gleich starten</param>
        /// <param name="aMdbNullConvert">"MDB_NULL" beim Kopieren in System.DBNull.Value umwandeln</param>
        /// <param name="aNoCopyColumns">Diese Columns nicht kopieren (ID + DBVER).</param>
        /// <remarks>Braucht ein "ID-AUTOINCREMENT"-Feld, damit es wenig Zugriffsverletzungen gibt.</remarks>
        public bool CopyRecordAdd(AdoTbl aSrcTable, bool aUpdate, bool aMdbNullConvert, params string[] aNoCopyColumns)
        {
            // Appends a row, so CopyRecord writes into it. A null source then copies the new,
            // empty row and appends yet another one.
            AddNewRecord();
            return CopyRecord(aSrcTable, aUpdate, aMdbNullConvert, aNoCopyColumns);
        }

        /// <summary>
        /// Hängt einen neuen Record an und kopiert aktuelle Zeile von aSrcTable in diese Zeile der aktuellen Tabelle.
        /// </summary>
        /// <param name="aSrcTable">Falls Nothing = CopyRecordAdd</param>
        /// <param name="aNoCopyColumns">Diese Columns nicht kopieren (ID + DBVER).</param>
        /// <remarks>Braucht ein "ID-AUTOINCREMENT"-Feld, damit es wenig Zugriffsverletzungen gibt.</remarks>
        public bool CopyRecordAdd(AdoTbl aSrcTable, params string[] aNoCopyColumns)
        {
            AddNewRecord();

            return CopyRecord(aSrcTable, aNoCopyColumns);
        }

        /// <summary>
        /// Gibt die in aRowIdx-angegebene Zeile der aktuellen Tabelle zurück.
        /// </summary>
        /// <param name="aRowIdx">Siehe <see cref="GetBookmark"/>.</param>
        public DataRow GetDataRow(int aRowIdx)
        {
            try
            {
                return tbl.Rows[aRowIdx];
            }
            catch (Exception exc)
            {
                ExceptionHandlerAdoTbl(exc);
                return null;
            }
        }

        /// <summary>
        /// Gibt die in rowIdx-angegebene Zeile der aktuellen Tabelle zurück.
        /// </summary>
        public DataRow GetDataRow()
        {
            return GetDataRow(rowIdx);
        }

        /// <summary>
        /// Holt einen Wert aus einer Spalte des aktuellen Datensatzes / Zeile.
        /// </summary>
        protected object _GetValue(string aColumnName, Type aValueType, object aDefault)
        {
            try
            {
                // The default has to carry the same type, because it is returned unconverted
                // whenever the cell is DBNull or the column had to be created.
                if (aValueType != aDefault.GetType())
                    throw new ProgrammersException(
                        "Spalte \"{0}\": aValueType ({1}) stimmt nicht mit Typ von aDefault ({2}) überein.",
                        aColumnName,
                        aValueType.ToString(),
                        aDefault.GetType().ToString());
                // Reading an unknown column creates it. A read can therefore change the schema and
                // set IsSchemaChanged.
                if (!tbl.Columns.Contains(aColumnName))
                {
                    if (!AddColumn(aColumnName, aValueType))
                        return aDefault;
                }
                else if (tbl.Columns[aColumnName].DataType != aValueType)
                    throw new ProgrammersException(
                        "Spalte \"{0}\": Typ ({1}) stimmt nicht mit Typ von aValue ({2}) überein.",
                        aColumnName,
                        tbl.Columns[aColumnName].DataType.ToString(),
                        aValueType.ToString());

                // The cursor rowIdx must point to a valid row. At -1, the indexer throws and the
                // error goes through ExceptionHandlerAdoTbl.
                return Convert.IsDBNull(tbl.Rows[rowIdx][aColumnName]) ? aDefault : tbl.Rows[rowIdx][aColumnName];
            }
            catch (Exception exc)
            {
                ExceptionHandlerAdoTbl(exc);


                return aDefault;
            }
        }

        /// <summary>
        /// Holt einen Wert aus einer Spalte des aktuellen Datensatzes / Zeile mit 
        /// </summary>
        protected object _GetValue(string aColumnName, Type aValueType)
        {
            try
            {
                if (!tbl.Columns.Contains(aColumnName))
                {
                    if (!AddColumn(aColumnName, aValueType))
                        return null;
                }
                else if (tbl.Columns[aColumnName].DataType != aValueType)
                    throw new ProgrammersException(
                        "Spalte \"{0}\": Typ ({1}) stimmt nicht mit Typ von aValue ({2}) überein.",
                        aColumnName,
                        tbl.Columns[aColumnName].DataType.ToString(),
                        aValueType.ToString());

                return Convert.IsDBNull(tbl.Rows[rowIdx][aColumnName]) ? null : tbl.Rows[rowIdx][aColumnName];
            }
            catch (Exception exc)
            {
                ExceptionHandlerAdoTbl(exc);

                return null;
            }
        }

        /// <summary>
        /// Holt BoolValueT oder BoolValueS aus der Tabelle
        /// </summary>
        private string GetBoolValueColumnName(BoolValue aBoolValue)
        {
            // Flags with Default=true and Default=false are kept in separate columns, because each
            // column's fallback Guid is all ones or all zeros respectively.
            var baseName = aBoolValue.Default ? s_BoolValueT : s_BoolValueF;

            // int.MinValue means the flag has no index, so the bare name is used; otherwise the
            // name is built as in StringAndIndex, for example "BoolValueT(3)".
            return aBoolValue.Index == int.MinValue ? baseName : StringAndIndex(baseName, aBoolValue.Index);
        }



        /// <summary>
        /// Holt das Bool-Value-Bit aus dem aktuellen Datensatz / Zeile und schreibt es in aBoolValue.
        /// </summary>
        /// <param name="aAlways"> Wenn True, immer holen, auch wenn die Datenbanktabelle nicht erweitert worden ist.</param>
        public void GetBoolValue(ref BoolValue aBoolValue, bool aAlways)
        {
            if (aAlways || aBoolValue.IsAvailable)
            {
                var aColumnName = GetBoolValueColumnName(aBoolValue);

                // The default Guid decides what every bit reads as before anything has been stored
                // in the column.
                var binaryV = GetGuid(aColumnName, aBoolValue.Default ? GuidFF : System.Guid.Empty);

                var bArr = binaryV.ToByteArray();

                // Same byte and mask arithmetic as in SetBoolValue. A missing or null column
                // yields GuidFF for Default=true and Guid.Empty otherwise, so an unset flag reads
                // back as its Default.
                aBoolValue.Value = (bArr[aBoolValue.Bit >> 3] & checked((byte)(1 << (aBoolValue.Bit & 7)))) != 0;
            }
        }
        /// <summary>
        /// Holt das Bool-Value-Bit aus dem aktuellen Datensatz / Zeile und schreibt es in aBoolValue.
        /// </summary>
        public void GetBoolValue(ref BoolValue aBoolValue)
        {
            GetBoolValue(ref aBoolValue, false);
        }

        /// <summary>
        /// Holt alle Bool-Value-Bits aus dem aktuellen Datensatz / Zeile und schreibt sie in aBoolValueArray.
        /// </summary>
        public void GetBoolValueArr(ref BoolValueArray aBoolValueArray)
        {
            for (var t = 0; t <= 1; t = checked(t + 1))
            {
                var ar = t == 0 ? aBoolValueArray.BoolValueT : aBoolValueArray.BoolValueF;

                // 128 matches the number of bits in one Guid. Null entries are skipped, so sparse
                // arrays are allowed.
                for (var i = 0; i < 128; ++i)
                {
                    if (ar[i] != null)
                        GetBoolValue(ref ar[i]);
                }
            }
        }

        /// <summary>
        /// Holt einen Wert aus einer Spalte des aktuellen Datensatzes / Zeile als String.
        /// </summary>
        public string GetString(string aColumnName, string aDefault = "")
        {
            return (string)_GetValue(aColumnName, typeof(string), aDefault);
        }

        /// <summary>
        /// Holt einen Wert aus einer Spalte des aktuellen Datensatzes / Zeile als String mit einem Index.
        /// </summary>
        public string GetStringIdx(string aColumnName, int aIndex, string aDefault = "")
        {
            return (string)_GetValue(StringAndIndex(aColumnName, aIndex), typeof(string), aDefault);
        }

        /// <summary>
        /// Holt einen Wert aus einer String-Spalte des aktuellen Datensatzes / Zeile als Guid.
        /// </summary>
        public Guid GetStringAsGuid(string aColumnName, Guid aDefault)
        {
            var xStr = (string)_GetValue(aColumnName, typeof(string), aDefault.ToString("B"));

            // An empty string gives Guid.Empty, not aDefault. aDefault only applies when the cell
            // is DBNull or the column is newly created.
            if (xStr == string.Empty)
            {
                return Guid.Empty;
            }
            else
            {
                try
                {
                    return Guid.Parse(xStr);
                }
                catch (Exception parseException)
                {
                    UP.ExceptionHandler(parseException);

                    return Guid.Empty;
                }
            }
        }

        public Guid GetStringAsGuid(string aColumnName)
        {
            return GetStringAsGuid(aColumnName, Guid.Empty);
        }

        public Guid GetStringIdxAsGuid(string aColumnName, int aIndex, Guid aDefault)
        {
            var xStr = (string)_GetValue(StringAndIndex(aColumnName, aIndex), typeof(string), aDefault.ToString("B"));

            if (xStr == string.Empty)
            {
                return Guid.Empty;
            }
            else
            {
                try
                {
                    return Guid.Parse(xStr);
                }
                catch (Exception parseException)
                {
                    UP.ExceptionHandler(parseException);

                    return Guid.Empty;
                }
            }
        }

        public Guid GetStringIdxAsGuid(string aColumnName, int aIndex)
        {
            return GetStringIdxAsGuid(aColumnName, aIndex, Guid.Empty);
        }

        /// <summary>
        /// Holt einen Wert aus einer Spalte des aktuellen Datensatzes / Zeile als Bool.
        /// </summary>
        public bool GetBool(string aColumnName, bool aDefault = false)
        {
            return (bool)_GetValue(aColumnName, typeof(bool), aDefault);
        }

        public bool GetBoolIdx(string aColumnName, int aIndex, bool aDefault = false)
        {
            return (bool)_GetValue(StringAndIndex(aColumnName, aIndex), typeof(bool), aDefault);
        }

        public int GetInt(string aColumnName, int aDefault = 0)
        {
            return (int)_GetValue(aColumnName, typeof(int), aDefault);
        }

        public int GetIntIdx(string aColumnName, int aIndex, int aDefault = 0)
        {
            return (int)_GetValue(StringAndIndex(aColumnName, aIndex), typeof(int), aDefault);
        }

        public int? GetIntNull(string aColumnName)
        {
            return (int?)_GetValue(aColumnName, typeof(int));
        }

        public int? GetIntIdxNull(string aColumnName, int aIndex)
        {
            return (int?)_GetValue(StringAndIndex(aColumnName, aIndex), typeof(int));
        }

        public long GetLong(string aColumnName, long aDefault = 0L)
        {
            return (long)_GetValue(aColumnName, typeof(long), aDefault);
        }

        public long GetLongIdx(string aColumnName, int aIndex, long aDefault = 0L)
        {
            return (long)_GetValue(StringAndIndex(aColumnName, aIndex), typeof(long), aDefault);
        }

        public Guid GetGuid(string aColumnName, Guid aDefault)
        {
            return (Guid)_GetValue(aColumnName, typeof(Guid), aDefault);
        }

        public Guid GetGuid(string aColumnName)
        {
            return GetGuid(aColumnName, Guid.Empty);
        }

        public Guid GetGuidIdx(string aColumnName, int aIndex, Guid aDefault)
        {
            return (Guid)_GetValue(StringAndIndex(aColumnName, aIndex), typeof(Guid), aDefault);
        }

        public Guid GetGuidIdx(string aColumnName, int aIndex)
        {
            return GetGuidIdx(aColumnName, aIndex, Guid.Empty);
        }

        public DateTime GetDateTime(string aColumnName, DateTime aDefault)
        {
            return (DateTime)_GetValue(aColumnName, typeof(DateTime), aDefault);
        }

        public DateTime GetDateTime(string aColumnName)
        {
            return GetDateTime(aColumnName, DateTime.MinValue);
        }

        public DateTime GetDateTimeIdx(string aColumnName, int aIndex, DateTime aDefault)
        {
            return (DateTime)_GetValue(StringAndIndex(aColumnName, aIndex), typeof(DateTime), aDefault);
        }

        public DateTime GetDateTimeIdx(string aColumnName, int aIndex)
        {
            return GetDateTimeIdx(aColumnName, aIndex, DateTime.MinValue);
        }

        public float GetSingle(string aColumnName, float aDefault = 0f)
        {
            var rc = (float)_GetValue(aColumnName, typeof(float), aDefault);
            // The marker written by SetValue for NaN is turned back into NaN here.
            return rc == vbNoSingle ? float.NaN : rc;
        }

        public float GetSingleIdx(string aColumnName, int aIndex, float aDefault = 0f)
        {
            var rc = (float)_GetValue(StringAndIndex(aColumnName, aIndex), typeof(float), aDefault);
            return rc == vbNoSingle ? float.NaN : rc;
        }

        /// <summary>
        /// Holt die beiden float-Werte aus einer Double-Spalte im aktuellen Datensatz / Zeile
        /// </summary>
        public void GetTwoSingle(string aColumnName, out float aValue1, out float aValue2, float aDefault1, float aDefault2)
        {
            // The two floats are packed into one double column through UP. A NaN or infinite half
            // falls back to its own default.
            UP.DoubleToTwoSingle(GetDouble(aColumnName, UP.TwoSingleToDouble(aDefault1, aDefault2)), out aValue1, out aValue2);
            if (float.IsNaN(aValue1) || float.IsInfinity(aValue1))
                aValue1 = aDefault1;
            if (float.IsNaN(aValue2) || float.IsInfinity(aValue2))
                aValue2 = aDefault2;
        }

        /// <summary>
        /// Holt die beiden float-Werte aus einer Double-Spalte im aktuellen Datensatz / Zeile
        /// </summary>
        public void GetTwoSingleIdx(string aColumnName, int aIndex, out float aValue1, out float aValue2, float aDefault1, float aDefault2)
        {
            UP.DoubleToTwoSingle(GetDoubleIdx(aColumnName, aIndex, UP.TwoSingleToDouble(aDefault1, aDefault2)), out aValue1, out aValue2);
            if (float.IsNaN(aValue1) || float.IsInfinity(aValue1))
                aValue1 = aDefault1;
            if (float.IsNaN(aValue2) || float.IsInfinity(aValue2))
                aValue2 = aDefault2;
        }

        public double GetDouble(string aColumnName, double aDefault = 0d)
        {
            var rc = (double)_GetValue(aColumnName, typeof(double), aDefault);
            // The marker written by SetValue for NaN is turned back into NaN here.
            return rc == vbNoDouble ? double.NaN : rc;
        }

        public double GetDoubleIdx(string aColumnName, int aIndex, double aDefault = 0d)
        {
            var rc = (double)_GetValue(StringAndIndex(aColumnName, aIndex), typeof(double), aDefault);
            return rc == vbNoDouble ? double.NaN : rc;
        }

        public byte[] GetByteArr(string aColumnName, byte[] aDefault)
        {
            // The result is cloned, so changes to the array do not affect the row. The default
            // array is cloned as well.
            return (byte[])((byte[])_GetValue(aColumnName, typeof(byte[]), aDefault)).Clone();
        }

        /// <summary>
        /// Holt einen Wert aus einer Spalte des aktuellen Datensatzes / Zeile als Bytearray.
        /// </summary>
        /// <remarks>Gibt ein Clone des aktuellen Wertes aus der Tabelle zurück.</remarks>
        public byte[] GetByteArr(string aColumnName)
        {
            return GetByteArr(aColumnName, new byte[0]);
        }

        public byte[] GetByteArrIdx(string aColumnName, int aIndex, byte[] aDefault)
        {
            return (byte[])_GetValue(StringAndIndex(aColumnName, aIndex), typeof(byte[]), aDefault);
        }

        public byte[] GetByteArrIdx(string aColumnName, int aIndex)
        {
            return GetByteArrIdx(aColumnName, aIndex, new byte[0]);
        }

        /// <summary>
        /// Bei AutoUpdate nicht mehr notwendig.
        /// </summary>
        public bool Update()
        {
            try
            {
                if (IsAutoUpdate)
                    throw new ProgrammersException(string.Format(
                        "Die Tabelle \"{0}\" hat AutoUpdate=true. Der Aufruf von Update ist daher unzulässig.",
                        tbl.TableName));

                // A schema change that failed earlier is retried before the row data is written.
                if (IsSchemaChanged)
                    IsSchemaChanged = !ado._UpdateSchema(tbl.TableName);
                return ado._Update(this);
            }
            catch (Exception exc)
            {
                ExceptionHandlerAdoTbl(exc);
                return false;
            }
        }

        /// <summary>
        /// Speicherort: AdoDataSet.DataSetDS, Meldung wird von "ado.RefillDataset(this)" zurückgegeben.
        /// </summary>
        public bool Refill()
        {
            try
            {
                // Clearing resets the cursor, because the old row indices become invalid. After
                // the refill it points to row 0 if any rows arrived.
                tbl.Clear();
                rowIdx = -1;
                ado._RefillDataset(this);
                if (tbl.Rows.Count > 0)
                    rowIdx = 0;
                return true;
            }
            catch (Exception exc)
            {
                ExceptionHandlerAdoTbl(exc);
                return false;
            }
        }

        /// <summary>
        /// aColumnName sollte sich auf die aktuelle Zeile beziehen, ansonsten ist ein Update notwendig.
        /// </summary>
        public bool SetValue(string aColumnName, object aValue)
        {
            try
            {
                if (aValue != null)
                {
                    // An unknown column is created with the runtime type of the value and pushed
                    // to the schema through AddColumn.
                    if (!tbl.Columns.Contains(aColumnName))
                    {
                        if (!AddColumn(aColumnName, aValue.GetType()))
                            return false;
                    }
                    else if (tbl.Columns[aColumnName].DataType != aValue.GetType())
                        throw new ProgrammersException(
                            "Spalte \"{0}\": Typ ({1}) stimmt nicht mit Typ von aValue ({2}) überein.",
                            aColumnName,
                            tbl.Columns[aColumnName].DataType.ToString(),
                            aValue.GetType().ToString());
                }

                object v = aValue;

                // NaN is stored as the vbNoSingle or vbNoDouble marker. GetSingle and GetDouble
                // map that marker back to NaN when reading.
                if (aValue is float && float.IsNaN((float)aValue))
                    v = vbNoSingle;
                if (aValue is double && double.IsNaN((double)aValue))
                    v = vbNoDouble;
                // A null value becomes DBNull. The type checks above are skipped for null, so the
                // column must already exist, otherwise nothing is written and true is returned.
                if (aValue == null)
                    v = DBNull.Value;

                // The row is only written when the column exists. With AutoUpdate, only the
                // changed column is passed to the update.
                if (tbl.Columns.Contains(aColumnName) && tbl.Rows[rowIdx][aColumnName] != v)
                {
                    tbl.Rows[rowIdx][aColumnName] = v;

                    if (IsAutoUpdate)
                        return ado._Update(this, aColumnName);
                }

                return true;
            }
            catch (Exception exc)
            {
                ExceptionHandlerAdoTbl(exc);
                return false;
            }
        }


        /// <summary>
        /// Prüft, ob Inhalt der aktuellen Zeile Typ ist System.DBNull.Value.
        /// </summary>
        public bool IsDBNull(string aColumnName)
        {
            try
            {
                return tbl.Columns.Contains(aColumnName) && Convert.IsDBNull(tbl.Rows[rowIdx][aColumnName]);
            }
            catch (Exception exc)
            {
                ExceptionHandlerAdoTbl(exc);
                return false;
            }
        }

        /// <summary>
        /// Prüft, ob Inhalt der aktuellen Zeile nicht Typ ist System.DBNull.Value.
        /// </summary>
        public bool IsNotDBNull(string aColumnName)
        {
            try
            {
                return tbl.Columns.Contains(aColumnName) && !Convert.IsDBNull(tbl.Rows[rowIdx][aColumnName]);
            }
            catch (Exception exc)
            {
                ExceptionHandlerAdoTbl(exc);
                return false;
            }
        }

        /// <summary>
        /// aColumnName sollte sich auf die aktuelle Zeile beziehen, ansonsten ist ein Update notwendig.
        /// </summary>
        public bool SetDBNull(string aColumnName, Type aValueType)
        {
            try
            {
                if (!tbl.Columns.Contains(aColumnName))
                {
                    if (!AddColumn(aColumnName, aValueType))
                        return false;
                }
                else if (tbl.Columns[aColumnName].DataType != aValueType)
                    throw new ProgrammersException(
                        "Spalte \"{0}\": Typ ({1}) stimmt nicht mit Typ von aValue ({2}) überein.",
                        aColumnName,
                        tbl.Columns[aColumnName].DataType.ToString(),
                        aValueType.ToString());

                if (!Convert.IsDBNull(tbl.Rows[rowIdx][aColumnName]))
                {
                    tbl.Rows[rowIdx][aColumnName] = DBNull.Value;

                    if (IsAutoUpdate)
                        return ado._Update(this, aColumnName);
                }

                return true;
            }
            catch (Exception exc)
            {
                ExceptionHandlerAdoTbl(exc);
                return false;
            }
        }

        public bool SetDBNullIndex(string aColumnName, int aIndex, Type aValueType)
        {
            return SetDBNull(StringAndIndex(aColumnName, aIndex), aValueType);
        }

        public bool SetValueIdx(string aColumnName, int aIndex, object aValue)
        {
            return SetValue(StringAndIndex(aColumnName, aIndex), aValue);
        }

        /// <summary>
        /// Speichert BoolValue aufgrund der TransaktionsID aden aktuellen Datensatz / die Zeile der aktuellen Tabelle.
        /// </summary>
        /// <param name="aAlways">
        /// Wenn True, auch wenn die Datenbanktabelle nicht erweitert worden ist,
        /// <para>stets abspeichern. Vorausgesetzt die Datenbankspalte ist der richtige Typ und existiert...</para>
        /// </param>
        public bool SetBoolValue(BoolValue aBoolValue, bool aAlways)
        {
            if (aAlways || aBoolValue.IsAvailable)
            {
                var aDBValueName = this.GetBoolValueColumnName(aBoolValue);

                // The stored Guid is read first so that only the one bit changes and the other 127
                // flags in the same column keep their values.
                var xGuid = GetGuid(aDBValueName, aBoolValue.Default ? GuidFF : System.Guid.Empty);

                var bArr = xGuid.ToByteArray();

                if (aBoolValue.Value)
                    bArr[aBoolValue.Bit >> 3] |= (byte)(1 << (aBoolValue.Bit & 7));
                else
                    bArr[aBoolValue.Bit >> 3] &= (byte)~(1 << (aBoolValue.Bit & 7));

                // This writes back the whole 16-byte value, so with AutoUpdate on, each single bit
                // change triggers its own update of the column.
                return SetValue(aDBValueName, new Guid(bArr));
            }

            return true;
        }

        /// <summary>
        /// Speichert BoolValue aufgrund der TransaktionsID aden aktuellen Datensatz / die Zeile der aktuellen Tabelle.
        /// </summary>
        public bool SetBoolValue(BoolValue aBoolValue)
        {
            return SetBoolValue(aBoolValue, false);
        }

        /// <summary>
        /// Speichert Alle True/False-Bits einer TransaktionsID aden aktuellen Datensatz / die Zeile der aktuellen Tabelle.
        /// </summary>
        public void SetBoolValueArr(BoolValueArray aBoolValueArray)
        {
            for (var t = 0; t <= 1; t = checked(t + 1))
            {
                var ar = t == 0 ? aBoolValueArray.BoolValueT : aBoolValueArray.BoolValueF;

                // Same 0..127 range as the bits of one Guid; null slots are left untouched in the
                // row.
                for (var i = 0; i < 128; ++i)
                {
                    if (ar[i] != null)
                        SetBoolValue(ar[i]);
                }
            }
        }

        public bool SetGuidValueAsString(string aColumnName, System.Guid aValue)
        {
            return SetValue(aColumnName, aValue.ToString("B"));
        }

        public bool SetGuidValueAsStringIdx(string aColumnName, int aIndex, System.Guid aValue)
        {
            return SetValueIdx(aColumnName, aIndex, aValue.ToString("B"));
        }

        private bool _MoveNext()
        {
            do
            {
                // Skips rows marked Deleted. Running past the end leaves the cursor at -1, not at
                // the last row.
                if (++rowIdx >= tbl.Rows.Count)
                {
                    rowIdx = -1;
                    return false;
                }
            }
            while (tbl.Rows[rowIdx].RowState == DataRowState.Deleted);

            return true;
        }

        private bool _MovePrevious()
        {
            do
            {
                // Running before the start also leaves the cursor at -1, the same value as past
                // the end.
                if (--rowIdx < 0 || rowIdx >= tbl.Rows.Count)
                {
                    rowIdx = -1;
                    return false;
                }
            }
            while (tbl.Rows[rowIdx].RowState == DataRowState.Deleted);

            return true;
        }

        /// <summary>
        /// Walk-Kursor auf die erste Zeile des Datensatzes
        /// </summary>
        public bool MoveFirst()
        {
            rowIdx = -1;
            return _MoveNext();
        }

        /// <summary>
        /// Walk-Kursor auf die letzte Zeile des Datensatzes
        /// </summary>
        public bool MoveLast()
        {
            // Starts one past the end so that _MovePrevious lands on the last row that is not
            // deleted.
            rowIdx = tbl.Rows.Count;
            return _MovePrevious();
        }

        /// <summary>
        /// Walk-Kursor auf die nächste Zeile des Datensatzes
        /// </summary>
        public bool MoveNext()
        {
            // With a cursor at -1, MoveNext does not restart; MoveFirst must be called.
            if (rowIdx >= 0)
                return _MoveNext();
            return false;
        }

        /// <summary>
        /// Walk-Kursor auf die vorhergehende Zeile des Datensatzes
        /// </summary>
        public bool MovePrevious()
        {
            // At -1, this call steps to -2 inside _MovePrevious, which sets the cursor back to -1
            // and returns false.
            if (rowIdx < tbl.Rows.Count)
                return _MovePrevious();
            return false;
        }

        /// <summary>
        /// Sucht in dieser Tabelle nach den Suchkriterien.
        /// </summary>
        public bool FindEQRecord(params NameValueStruct[] aFindArr)
        {
            try
            {
                var aFindIdxArr = new int[aFindArr.Length];
                var aFindTypeIsStringArr = new bool[aFindArr.Length];
                var aFindTypeIsDateTimeArr = new bool[aFindArr.Length];


                for (var i = 0; i < aFindArr.Length; i++)
                {
                    // An unknown column means no match. The cursor is set to -1 and false is
                    // returned without an exception.
                    aFindIdxArr[i] = tbl.Columns.IndexOf(aFindArr[i].ColumnName);
                    if (aFindIdxArr[i] == -1)
                    {
                        rowIdx = -1;
                        return false;
                    }

                    var aTypeLocal = tbl.Columns[aFindIdxArr[i]].DataType;
                    // The search value must have exactly the column's type. A null Value throws
                    // here and goes through the error handler.
                    if (aTypeLocal != aFindArr[i].Value.GetType())
                        throw new ProgrammersException(
                            "Spalte \"{0}\": Typ ({1}) stimmt nicht mit Typ von aValue ({2}) überein.",
                            aFindArr[i].ColumnName,
                            aTypeLocal.ToString(),
                            aFindArr[i].Value.GetType().ToString());

                    aFindTypeIsStringArr[i] = aTypeLocal == Ado.typeString;
                    aFindTypeIsDateTimeArr[i] = aTypeLocal == Ado.typeDateTime;
                }

                var idx = 0;
                foreach (DataRow rowCurr in tbl.Rows)
                {
                    if (rowCurr.RowState != DataRowState.Deleted)
                    {
                        var cntOk = 0;
                        for (var i = 0; i < aFindArr.Length; i++)
                        {
                            var aValue = rowCurr[aFindIdxArr[i]];

                            if (aFindTypeIsStringArr[i])
                            {
                                // An empty search string also matches DBNull and "MDB_NULL" cells.
                                if ((string)aFindArr[i].Value == "")
                                {
                                    if (Convert.IsDBNull(aValue))
                                    {
                                        cntOk++;
                                        continue;
                                    }
                                    else if ((string)aValue == "MDB_NULL")
                                    {
                                        cntOk++;
                                        continue;
                                    }
                                }
                            }

                            if (aFindTypeIsDateTimeArr[i])
                            {
                                // DateTime.MinValue also matches DBNull cells. Other values fall
                                // through to Equals.
                                if ((DateTime)aFindArr[i].Value == DateTime.MinValue)
                                {
                                    if (Convert.IsDBNull(aValue))
                                    {
                                        cntOk++;
                                        continue;
                                    }
                                }
                            }

                            // Stops at the first criterion that fails, so cntOk reaches Length
                            // only when all criteria match.
                            if (!aValue.Equals(aFindArr[i].Value))
                                break;

                            cntOk++;
                        }

                        if (cntOk == aFindArr.Length)
                        {
                            rowIdx = idx;
                            return true;
                        }
                    }

                    // idx counts every row, including deleted ones, so it remains a valid index
                    // into tbl.Rows.
                    idx++;
                }

                rowIdx = -1;
                return false;
            }
            catch (Exception exc)
            {
                ExceptionHandlerAdoTbl(exc);
                rowIdx = -1;
                return false;
            }
        }

        /// <summary>
        /// Sucht in dieser Tabelle nach dem Suchkriterium.
        /// </summary>
        public bool FindEQRecord(string aColumnName, object aValue)
        {
            try
            {
                var aFindIdx = tbl.Columns.IndexOf(aColumnName);
                if (aFindIdx == -1)
                {
                    rowIdx = -1;
                    return false;
                }


                var aTypeLocal = tbl.Columns[aFindIdx].DataType;
                if (aTypeLocal != aValue.GetType())
                    throw new ProgrammersException(
                        "Spalte \"{0}\": Typ ({1}) stimmt nicht mit Typ von aValue ({2}) überein.",
                        aColumnName,
                        aTypeLocal.ToString(),
                        aValue.GetType().ToString());

                var idx = 0;
                if (aTypeLocal == Ado.typeString)
                {
                    foreach (DataRow rowCurr in tbl.Rows)
                    {
                        if (rowCurr.RowState != DataRowState.Deleted)
                        {
                            var aValueInTable = rowCurr[aFindIdx];
                            // An empty search string matches DBNull or "MDB_NULL" first, and then
                            // falls back to an exact comparison.
                            if ((string)aValue == "")
                            {
                                if (Convert.IsDBNull(aValueInTable) || ((string)aValueInTable == "MDB_NULL"))
                                {
                                    rowIdx = idx;
                                    return true;
                                }
                            }

                            if (aValueInTable.Equals(aValue))
                            {
                                rowIdx = idx;
                                return true;
                            }
                        }

                        idx++;
                    }
                }
                else if (aTypeLocal == Ado.typeDateTime)
                {
                    foreach (DataRow rowCurr in tbl.Rows)
                    {
                        if (rowCurr.RowState != DataRowState.Deleted)
                        {
                            var aValueInTable = rowCurr[aFindIdx];
                            // MinValue matches only DBNull cells in this branch, and never a
                            // stored MinValue.
                            if ((DateTime)aValue == DateTime.MinValue)
                            {
                                if (Convert.IsDBNull(aValueInTable))
                                {
                                    rowIdx = idx;
                                    return true;
                                }
                            }
                            else
                            {
                                if (aValueInTable.Equals(aValue))
                                {
                                    rowIdx = idx;
                                    return true;
                                }
                            }
                        }

                        idx++;
                    }
                }
                else
                {
                    foreach (DataRow rowCurr in tbl.Rows)
                    {
                        if (rowCurr.RowState != DataRowState.Deleted)
                        {
                            if (rowCurr[aFindIdx].Equals(aValue))
                            {
                                rowIdx = idx;
                                return true;
                            }
                        }

                        idx++;
                    }
                }

                rowIdx = -1;
                return false;
            }
            catch (Exception exc)
            {
                ExceptionHandlerAdoTbl(exc);
                rowIdx = -1;
                return false;
            }
        }

        /// <summary>
        /// Erzeugt eine InconsistenceException
        /// </summary>
        public void GenerateInconsistenceException(string aDescription)
        {
            throw new InconsistenceException(
                "Datenbank: \"{0}\", Tabelle: \"{1}\", Fehler: {2}",
                DatabaseName,
                Name,
                aDescription);
        }

        /// <summary>
        /// Erzeugt eine InconsistenceException
        /// </summary>
        public void InconsistenceException(string aFormat, object aArg0)
        {
            GenerateInconsistenceException(string.Format(aFormat, aArg0));
        }

        /// <summary>
        /// Holt BookMark des aktuellen Cursor.
        /// </summary>
        public Bookmark GetBookmark()
        {
            return new Bookmark(rowIdx);
        }

        /// <summary>
        /// Setzt Kursor auf die Stelle, die im Bookmark codiert worden ist.
        /// </summary>
        public void SetBookmark(Bookmark aBookmark)
        {
            // A bookmark holds a raw row index. It is not checked against the current row count or
            // against deleted rows.
            if (aBookmark is null)
                throw new ArgumentNullException();
            rowIdx = aBookmark.RowIdx;
        }

    }

}
