/*
 * Wraps an Access MDB file opened through the Jet 4 OLE DB provider as a subclass of Ado. The
 * constructors turn the Mode value into the connection string's sharing mode, clear the read-only
 * and hidden attributes, and compact the file on a countdown. OpenDatabase can create the file
 * from the bytes in Res.Empty_mdb, checks that the folder is writable and opens the shared
 * connection. CompactDatabase and RenameColumn close that connection for a while and reopen it.
 * FillDataset fills the shared DataSet and returns its adapter, and the Update overloads write
 * changes back. For multi-user tables, Update retries rows whose IDs clash, accepts deletions that
 * are already gone and reports conflicts through the events, while _UpdateSchema aligns the
 * database columns with a DataTable.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Data.OleDb;
using System.IO;
using System.Data;
using System.Data.Common;

namespace Common
{
    #region Jet
    /// <summary>
    /// Access-Kernklasse für Zugriffe auf eine MDB-Datenbank
    /// </summary>
    public class Jet : Ado
    {

        #region Jet4-Provider-Strings
        /// <summary>
        /// Provider name used in ConnectionString and again in the target connection string that
        /// CompactDatabase builds for the temporary file.
        /// </summary>
        public const String s_Jet4Provider = "Microsoft.Jet.OLEDB.4.0";
        #endregion
        private const string s_InfoTableName = "MultiUserInfoTable";

        #region Private Fields

        /// <summary>
        /// Keyword text for the Mode= part of ConnectionString, set by _Jet from the Mode enum
        /// before anything opens or compacts the file.
        /// </summary>
        protected String mode;

        /// <summary>
        /// Backing delegates for the three public events; the add and remove accessors below
        /// replace them, and Update and OnRowUpdated read them directly to raise the events.
        /// </summary>
        private UpdatingChangedTableDataEventHandler _eventHandlerUpdatingChangedTableData;
        private UpdatingCanNotModifyEventHandler _eventHandlerUpdatingCanNotModify;
        private JetRowUpdatedEventHandler _eventHandlerRowUpdated;

        #endregion

        #region public enum Mode

        /// <summary>
        /// Sharing modes offered to callers; _Jet turns each one into the matching keyword text in
        /// the Mode= part of the connection string.
        /// </summary>
        public enum Mode
        {
            Share_Deny_None = 0,
            Share_Deny_Write = 1,
            Share_Exclusive = 2,
        }

        #endregion

        #region private void _Jet

        /// <summary>
        /// Shared body of both constructors. It sets mode first because CompactDatabase(false)
        /// builds ConnectionString from it. An enum value outside the three cases throws
        /// ProgrammersException. If the file does not exist yet, nothing else happens here, and
        /// OpenDatabase may create it later.
        /// </summary>
        private void _Jet(Mode aMode)
        {
            switch (aMode)
            {
                case Mode.Share_Deny_None:
                    mode = "Share Deny None";
                    break;
                case Mode.Share_Deny_Write:
                    mode = "Share Deny Write";
                    break;
                case Mode.Share_Exclusive:
                    mode = "Share Exclusive";
                    break;
                default:
                    throw new ProgrammersException("Jet.Mode={0} noch nicht implementiert.", new object[] { aMode.ToString() });
            }

            // CompactDatabase soll nur aufgerufen werden, NACHDEM mode gesetzt wurde (Open Exclusive);
            // Read-Only-Attribut rausnehmen, wenn DB da ist
            if (File.Exists(PathAndFileName))
            {
                // The read-only and hidden flags are cleared and every other attribute is kept; a
                // read-only file could not be deleted and replaced by the compaction step.
                FileAttributes att = File.GetAttributes(PathAndFileName);
                if ((att & FileAttributes.ReadOnly) != 0 || (att & FileAttributes.Hidden) != 0)
                {
                    att = att & ~FileAttributes.ReadOnly & ~FileAttributes.Hidden; // Read-Only entfernen falls nötig
                    File.SetAttributes(PathAndFileName, att);
                }
                // Runs the compaction countdown rather than forcing a compaction: a file whose
                // counter is 0 or missing is compacted now, and otherwise the counter only goes
                // down by one.
                this.CompactDatabase(false);
            }
        }

        #endregion
        #region public Jet

        /// <summary>
        /// The base class receives a new, unopened OleDbConnection; the mode and the file
        /// attributes are then handled by _Jet.
        /// </summary>
        public Jet(String aPathAndFileName, Boolean aCreateIfNotExists, Boolean aCreateWithQuestion, Boolean aOnErrorOpenRetry, Mode aMode) : 
            base(aPathAndFileName, aCreateIfNotExists, aCreateWithQuestion, aOnErrorOpenRetry, new OleDbConnection())
        {
            _Jet(aMode);
        }

        /// <summary>
        /// Same as the first constructor, except that the database path is joined from a folder and
        /// a file name with Path.Combine.
        /// </summary>
        public Jet(String aPathName, String aFileName, Boolean aCreateIfNotExists, Boolean aCreateWithQuestion, Boolean aOnErrorOpenRetry, Mode aMode):base(Path.Combine(aPathName, aFileName), aCreateIfNotExists, aCreateWithQuestion, aOnErrorOpenRetry, new OleDbConnection())
        {
            _Jet(aMode);
        }

        #endregion

        #region Destructor ~Jet

        /// <summary>
        /// Destruktor
        /// </summary>
        ~Jet()
        {
        }

        #endregion
        #region public override void Dispose

        /// <summary>
        /// Hides Ado.Dispose instead of overriding it, so this body runs only when the call is made
        /// through a Jet-typed reference. DeleteDatabase calls it right before File.Delete.
        /// </summary>
        new public void Dispose()
        {
            base.Dispose();
            // Releases the OLE DB object pool after the base class is disposed, then forces a full
            // garbage collection.
            OleDbConnection.ReleaseObjectPool();
            GC.Collect();
        }
        #endregion
        #region protected virtual void ExceptionHandler

        /// <summary>
        /// Hands the exception to UP.ExceptionHandler together with the database path and then
        /// rethrows the same object. In this class, an exception caught by a method that calls
        /// ExceptionHandler therefore leaves that method instead of producing its return value.
        /// </summary>
        protected override void ExceptionHandler(Exception aException)
        {
            UP.ExceptionHandler(1, aException, dataBase);
            throw aException;
        }

        #endregion
        #region public String PathAndFileName

        /// <summary>
        /// Pfad+Filename für Datenbank
        /// </summary>
        public String PathAndFileName
        {
            get { return dataBase; }
        }
        #endregion
        #region public string PathName

        /// <summary>
        /// Folder part of PathAndFileName. For a bare file name such as "data.mdb" it is "", which
        /// OpenDatabase checks before creating directories.
        /// </summary>
        public string PathName
        {
            get
            {
                return Path.GetDirectoryName(PathAndFileName);
            }
        }

        #endregion

        #region protected void LogError

        /// <summary>
        /// Logs a message built from Res.Datenbank_x_Tabelle_x_Fehler_x_ with the database path,
        /// the table's DataTable name and the given text, at the log level the caller chooses.
        /// </summary>
        protected void LogError(LogMode aLogMode, AdoTbl aTbl, String aErrorDescription)
        {
            UP.LogError(
                aLogMode,
                String.Format(Res.Datenbank_x_Tabelle_x_Fehler_x_,
                    dataBase,
                    aTbl._dataTable.TableName,
                    aErrorDescription));

        }
        #endregion

        #region public override Boolean OpenDatabase

        /// <summary>
        /// Datenbank öffnen
        /// </summary>
        public override Boolean OpenDatabase()
        {
            // lCreate is true only when the file is missing, creation is allowed, and either no
            // question is asked or the user answered Yes.
            Boolean lCreate = false;
            Exception lEx;

            try
            {
                // Any connection state other than Closed is counted as open and returns true at
                // once, without checking the file or the folder.
                if (con.State == ConnectionState.Closed)
                {
                    // Missing file: with createIfNotExists false the method returns false.
                    // Otherwise it asks the user when createWithQuestion is set, and the dialog's
                    // default button is No.
                    if (!File.Exists(PathAndFileName))
                    {
                        if (createIfNotExists)
                        {
                            if (createWithQuestion)
                            {
                                lCreate = UP.MsgBox(
                                    String.Format(Res.Die_Datenbank_x_ist_nicht_vorhanden_Soll_sie_neu_angelegt_werden_, PathAndFileName),
                                    null,
                                    MessageBoxButton.YesNo,
                                    MessageBoxImage.Question,
                                    MessageBoxResult.No) == MessageBoxResult.Yes;
                            }
                            else
                            {
                                lCreate = true;
                            }

                            if (lCreate)
                            {
                                // The folder is created only when the path has a directory part;
                                // the file is then written from the empty database image, and
                                // created tells the base class that this call made it.
                                if (PathName != "") { UP.CreateDirectory(PathName); }
                                File.WriteAllBytes(PathAndFileName, Res.Empty_mdb);
                                created = true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }

                    // Checked on every open from Closed, also for files that already exist. A
                    // failure shows an error box with the exception text from the check and
                    // returns false without opening.
                    if (!UP.DirectoryCanWrite(PathName, out lEx))

                    {
                        UP.MsgBox(
                            String.Format(Res.Kann_nicht_in_das_Verzeichnis_x_schreiben_, PathName) + UP.NewLine + lEx.Message,
                            null,
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);

                        return false;
                    }

                    // The connection string is assigned right before Open, so a mode set by _Jet
                    // is always part of it.
                    con.ConnectionString = ConnectionString;
                    con.Open();

                    return true;
                }
                else
                {
                    return true; // DB ist offen
                }
            }
            catch (Exception ex)
            {
                lEx = ex;
                ExceptionHandler(lEx);
                return false;
            }
        }

        #endregion
        #region public override Boolean DeleteDatabase

        /// <summary>
        /// Disposes the connection first so the file is no longer held open, then deletes it. An
        /// exception from either step goes to ExceptionHandler, which rethrows it.
        /// </summary>
        public override Boolean DeleteDatabase(Int32 aTimeout)
        {
            try
            {
                Dispose();

                File.Delete(PathAndFileName);
                return true;
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                return false;
            }
        }

        /// <summary>
        /// Creates a scratch table named by a new GUID so that it cannot collide with existing
        /// tables. It writes and deletes dummy rows in it, then closes the database and asks
        /// UP.CloseFileHandle to close this process's handle on the file.
        /// </summary>
        public void WriteDummyCloseDatabaseAndUnlockDatebaseFile()
        {
            // der Unlock-Prozess darf nicht zur Unzulässigkeit der Datenbank beitragen. deshalb die kleinstmögliche Änderung, damit der Zeitstempel sich ändert
            // wenn ein DateTime-Feld anzulegen ist, geht unlock nicht mehr.

            AdoTblID t = OpenTableID(Guid.NewGuid().ToString(), false, false, AdoTblID.AddRecordNewID.Highest, LogMode.None, false);

            try
            {
                // Ten new records, each with the value "Dummy" written for index positions 0 to 9
                // of the "Dummy" column, are saved in a single Update call.
                for (Int32 i = 0; i < 10; i++)
                {
                    t.AddNewRecord(new NameValueStruct[0]);
                    for (Int32 j = 0; j < 10; j++)
                    {
                        t.SetValueIdx("Dummy", j, "Dummy");
                    }
                }

                t.Update();
            }
            finally
            {
                // The name is read before CloseTable because CloseTable receives t by reference
                // and the table is then dropped by name. This runs even when adding or updating
                // throws.
                String ttname = t.Name;
                CloseTable(ref t);
                DeleteTable(ttname);
            }

            // Closing comes only after the scratch table is gone, so the file is left without the
            // extra table.
            CloseDatabase();
            UP.CloseFileHandle(System.Diagnostics.Process.GetCurrentProcess(), PathAndFileName);

        }

        /// <summary>
        /// Compacts the file when aAlways is set or when the counter read through UP.GetApplReg for
        /// this path is 0 or below; otherwise it only lowers the counter by one. Starting from a
        /// missing entry (0), the file is compacted and the counter set to 20. The next 20 calls
        /// count down 19, 18, and so on to 0, and the 21st call compacts again.
        /// </summary>
        public Boolean CompactDatabase(Boolean aAlways)
        {
            Int32 lCnt;

            try
            {
                lCnt = UP.GetApplReg("CompactDatabase", PathAndFileName, 0);

                if (aAlways || lCnt <= 0)
                {
                    Boolean lConOpen = false;
                    // The connection is closed so that the file is not open here while it is
                    // compacted, deleted and replaced. The finally block reopens it only if it was
                    // open before.
                    if (IsConnnectionOpen)
                    {
                        lConOpen = true;
                        con.Close();
                    }

                    object objJRO = null;
                    try
                    {
                        // The temporary copy sits next to the database, or in the current
                        // directory when PathName is "". A leftover copy is removed first, because
                        // compaction writes to a new file.
                        String s = Path.Combine(PathName, "tmpDB.mdb");
                        if (File.Exists(s))
                        {
                            File.Delete(s);
                        }
                        // The JRO engine is created late-bound by ProgID and called by reflection,
                        // with the current connection string as source and a Jet 4 connection
                        // string for the temporary file as target.
                        objJRO = Activator.CreateInstance(Type.GetTypeFromProgID("JRO.JetEngine"));
                        object[] oParams = new object[] { ConnectionString, String.Format("Provider={0};Data Source={1};Jet OLEDB:Engine Type=5", s_Jet4Provider, s) };
                        objJRO.GetType().InvokeMember("CompactDatabase", System.Reflection.BindingFlags.InvokeMethod, null, objJRO, oParams);
                        // The original file is replaced only after compaction has finished. If
                        // compaction throws, the original stays and the temporary file may remain.
                        File.Delete(PathAndFileName);
                        File.Move(s, PathAndFileName);

                        // Resets the countdown after a successful compaction, also when aAlways
                        // forced it.
                        UP.SetApplReg("CompactDatabase", PathAndFileName, 20);
                        return true;
                    }
                    finally
                    {
                        // The engine object is released also when compaction, delete or move throws.
                        if (objJRO != null)
                        {
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(objJRO);
                        }
                        // OpenDatabase runs in the finally block, so the connection is restored
                        // even when compaction fails, and before the exception reaches the outer
                        // catch.
                        if (lConOpen)
                        {
                            OpenDatabase();
                        }
                    }
                }
                else
                {
                    // Counter above 0 and no forced run: the counter is stored one lower and true
                    // is returned without touching the file.
                    UP.SetApplReg("CompactDatabase", PathAndFileName, (lCnt - 1));
                    return true;
                }
            }
            catch (Exception e)
            {
                ExceptionHandler(e);
                return false;
            }
        }


        #endregion



        #region public OleDbConnection Con

        /// <summary>
        /// Typed view of the base connection. The getter casts, so it throws InvalidCastException
        /// if the setter was given a connection of another type.
        /// </summary>
        public OleDbConnection Con
        {
            get
            {
                return (OleDbConnection)con;
            }

            set
            {
                con = value;
            }
        }

        #endregion
        #region protected String ConnectionString

        /// <summary>
        /// Built from the provider, the file path and the keyword text in mode. OpenDatabase,
        /// CompactDatabase and the COM compaction source all use this same string.
        /// </summary>
        protected String ConnectionString
        {
            get
            {
                return String.Format(
                    "Provider={0};Data Source={1};Mode={2};OLE DB Services = -2",
                    s_Jet4Provider,
                    dataBase,
                    mode);
            }
        }


        #endregion

        #region protected override DataTable GetSchemaTables()

        /// <summary>
        /// The restriction array filters only on TABLE_TYPE "TABLE", so views and system tables are
        /// left out, while catalog, schema and table name stay open.
        /// </summary>
        protected override DataTable GetSchemaTables()
        {
            return Con.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new Object[] { null, null, null, "TABLE" });
        }
        #endregion

        #region public Int32 GetColumnType(String aTableName, String aColumnName)

        /// <summary>
        /// Looks the column up in the schema rows from GetColumns. The name match is exact and
        /// case-sensitive, the OLE DB DATA_TYPE code of the first match is returned, and -1 is
        /// returned when the table yields no rows or has no such column.
        /// </summary>
        public Int32 GetColumnType(String aTableName, String aColumnName) // 'DataType' gibt immer 'System.String' zurück, daher eine andere Methode gefunden.
        {
            DataTable lColumns;

            lColumns = GetColumns(aTableName);

            if (lColumns != null)
            {
                foreach (DataRow lColumn in lColumns.Rows)
                {
                    if (lColumn["COLUMN_NAME"].ToString() == aColumnName)
                    {
                        return (Int32)lColumn["DATA_TYPE"];
                    }
                }
            }

            return -1;
        }

        #endregion
        #region private String DataTypeToMdbTypeString

        /// <summary>
        /// Maps a CLR column type to the type keyword used by ALTER TABLE ADD COLUMN in
        /// _UpdateSchema. Strings always map to MEMO here, and _UpdateSchema may later turn short
        /// ones into TEXT(255).
        /// </summary>
        private String DataTypeToMdbTypeString(Type aType)
        {

            // Anything not listed, such as byte arrays, maps to IMAGE. Jet 4 has no 64-bit
            // integer; DECIMAL(19,0) holds every Int64 value (and reads back as Decimal).
            if (aType == Type.GetType("System.String")) return "MEMO";
            else if (aType == Type.GetType("System.Byte")) return "BYTE";
            else if (aType == Type.GetType("System.Int16")) return "INTEGER2";
            else if (aType == Type.GetType("System.Int32")) return "INTEGER4";
            else if (aType == Type.GetType("System.Int64")) return "DECIMAL(19,0)";
            else if (aType == Type.GetType("System.Single")) return "SINGLE";
            else if (aType == Type.GetType("System.Double")) return "DOUBLE";
            else if (aType == Type.GetType("System.Boolean")) return "YESNO";
            else if (aType == Type.GetType("System.DateTime")) return "DATETIME";
            else if (aType == Type.GetType("System.Guid")) return "GUID";
            else return "IMAGE";
        }

        #endregion

        #region private Boolean IsRecordInDB

        /// <summary>
        /// prüft, ob der Datensatz aGUID in die Tabelle aTableName vorhanden ist
        /// </summary>
        private Boolean IsRecordInDB(String aTableName, Guid aGUID)
        {
            try
            {
                // The GUID is written as a braced literal, for example
                // {0f8fad5b-d9cb-4f07-9c3d-1a2b3c4d5e6f}, inside the WHERE clause. The result is
                // true only when exactly one row matches.
                using (OleDbCommand lcmd = new OleDbCommand(String.Format("SELECT COUNT(*) FROM {0} WHERE {1}={2}",
                    QuoteString(aTableName),
                    QuoteString("GUID"),
                    "{" + aGUID.ToString() + "}"),
                    Con))
                {
                    return ((Int32)lcmd.ExecuteScalar() == 1);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                return false;
            }
        }

        #endregion


        #region protected override void CreateTable

        /// <summary>
        /// Issues a CREATE TABLE whose only column is the key: an INTEGER primary key called ID for
        /// the ID table type, or a UNIQUEIDENTIFIER primary key called GUID for the GUID table
        /// type. For any other type the command text stays "".
        /// </summary>
        protected override void CreateTable(String aTableName, Type aAdoTblType)
        {
            String lCmdText = "";
            if (aAdoTblType.Equals(adoTblIDType))
            {
                lCmdText = String.Format("CREATE TABLE {0} ({1} INTEGER, CONSTRAINT PrimaryKey PRIMARY KEY ({1}))",
                    QuoteString(aTableName),
                    QuoteString("ID"));
            }
            if (aAdoTblType.Equals(adoTblGUIDType))
            {
                lCmdText = String.Format("CREATE TABLE {0} ({1} UNIQUEIDENTIFIER PRIMARY KEY UNIQUE NOT NULL)",
                    QuoteString(aTableName),
                    QuoteString("GUID"));
            }

            // Any failure of the statement, including the one for an empty command text, is passed
            // to UP.Dummy and not rethrown, so the caller gets no signal that the table was not
            // created.
            using (OleDbCommand lcmd = new OleDbCommand(lCmdText, Con))
            {
                try
                {
                    lcmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    UP.Dummy(ex);
                }
            }
        }

        #endregion

        #region protected override void DropTable(String aTableName)

        /// <summary>
        /// Unlike CreateTable, this has no catch, so a failing DROP TABLE throws straight to the
        /// caller.
        /// </summary>
        protected override void DropTable(String aTableName)
        {
            using (OleDbCommand lcmd = new OleDbCommand(
                String.Format("DROP TABLE {0}",
                 QuoteString(aTableName)),
                Con))
            {
                lcmd.ExecuteNonQuery();
            }
        }

        #endregion

        #region public event UpdatingChangedTableDataEventHandler UpdatingChangedTableData

        /// <summary>
        /// Adds and removes handlers with a compare-and-swap loop: it builds the combined delegate
        /// from the value it read and stores it only if the field still holds that value; otherwise
        /// it rereads and tries again. The two other events below use the same pattern.
        /// </summary>
        public event UpdatingChangedTableDataEventHandler UpdatingChangedTableData
        {
            add
            {
                UpdatingChangedTableDataEventHandler lCurrent = _eventHandlerUpdatingChangedTableData, lExpected;
                do
                {
                    lExpected = lCurrent;
                    UpdatingChangedTableDataEventHandler lNew = (UpdatingChangedTableDataEventHandler)System.Delegate.Combine(lExpected, value);
                    lCurrent = System.Threading.Interlocked.CompareExchange(ref _eventHandlerUpdatingChangedTableData, lNew, lExpected);

                } while ((Object)lCurrent != (Object)lExpected);
            }
            remove
            {
                UpdatingChangedTableDataEventHandler lCurrent = _eventHandlerUpdatingChangedTableData, lExpected;
                do
                {
                    lExpected = lCurrent;
                    UpdatingChangedTableDataEventHandler lNew = (UpdatingChangedTableDataEventHandler)System.Delegate.Remove(lExpected, value);
                    lCurrent = System.Threading.Interlocked.CompareExchange(ref _eventHandlerUpdatingChangedTableData, lNew, lExpected);

                } while ((Object)lCurrent != (Object)lExpected);
            }
        }
        #endregion
        #region public event UpdatingCanNotModifyEventHandler UpdatingCanNotModify

        public event UpdatingCanNotModifyEventHandler UpdatingCanNotModify
        {
            add
            {
                UpdatingCanNotModifyEventHandler lCurrent = _eventHandlerUpdatingCanNotModify, lExpected;
                do
                {
                    lExpected = lCurrent;
                    UpdatingCanNotModifyEventHandler lNew = (UpdatingCanNotModifyEventHandler)System.Delegate.Combine(lExpected, value);
                    lCurrent = System.Threading.Interlocked.CompareExchange(ref _eventHandlerUpdatingCanNotModify, lNew, lExpected);

                } while ((Object)lCurrent != (Object)lExpected);
            }
            remove
            {
                UpdatingCanNotModifyEventHandler lCurrent = _eventHandlerUpdatingCanNotModify, lExpected;
                do
                {
                    lExpected = lCurrent;
                    UpdatingCanNotModifyEventHandler lNew = (UpdatingCanNotModifyEventHandler)System.Delegate.Remove(lExpected, value);
                    lCurrent = System.Threading.Interlocked.CompareExchange(ref _eventHandlerUpdatingCanNotModify, lNew, lExpected);

                } while ((Object)lCurrent != (Object)lExpected);
            }
        }
        #endregion

        #region public event JetRowUpdatedEventHandler RowUpdated

        public event JetRowUpdatedEventHandler RowUpdated
        {
            add
            {
                JetRowUpdatedEventHandler lCurrent = _eventHandlerRowUpdated, lExpected;
                do
                {
                    lExpected = lCurrent;
                    JetRowUpdatedEventHandler lNew = (JetRowUpdatedEventHandler)System.Delegate.Combine(lExpected, value);
                    lCurrent = System.Threading.Interlocked.CompareExchange(ref _eventHandlerRowUpdated, lNew, lExpected);

                } while ((Object)lCurrent != (Object)lExpected);
            }
            remove
            {
                JetRowUpdatedEventHandler lCurrent = _eventHandlerRowUpdated, lExpected;
                do
                {
                    lExpected = lCurrent;
                    JetRowUpdatedEventHandler lNew = (JetRowUpdatedEventHandler)System.Delegate.Remove(lExpected, value);
                    lCurrent = System.Threading.Interlocked.CompareExchange(ref _eventHandlerRowUpdated, lNew, lExpected);

                } while ((Object)lCurrent != (Object)lExpected);
            }
        }
        #endregion
        #region protected static void OnRowUpdatingTest

        /// <summary>
        /// Attached around each adapter Update call in the multi-user loop; it reacts to rows that
        /// already have errors only by calling UP.Dummy and changes nothing.
        /// </summary>
        protected static void OnRowUpdatingTest(object sender, OleDbRowUpdatingEventArgs args)
        {
            if (args.Status == UpdateStatus.ErrorsOccurred)
            {
                UP.Dummy();
            }
        }
        #endregion
        #region protected static void OnRowUpdatedTest

        /// <summary>
        /// RowUpdated handler for the multi-user path. For a failed insert reported as an
        /// OleDbException, it stores the first provider error's NativeError as text in RowError and
        /// tells the adapter to skip the row. Update then reads that text back through
        /// lTable.GetErrors().
        /// </summary>
        protected static void OnRowUpdatedTest(object sender, OleDbRowUpdatedEventArgs args)
        {
            if (args.Status == UpdateStatus.ErrorsOccurred)
            {
                if (args.Errors != null)
                {
                    if (args.Errors is OleDbException)
                    {
                        OleDbException olx = (OleDbException)args.Errors;
                        if (olx.Errors.Count > 0)
                        {
                            OleDbError oler = olx.Errors[0];
                            // Only rows in the Added state are marked, so a failed update or
                            // delete keeps the adapter's own error text, which Update handles by
                            // row state.
                            if (args.Row.RowState == DataRowState.Added) // das gilt nur bei eindeutigem Schlüssel
                            {
                                args.Row.RowError = oler.NativeError.ToString();
                                args.Status = UpdateStatus.SkipCurrentRow; // nach dem Adden war der Effekt unverkennbar: ID fehlte...
                            }
                        }
                    }
                    // Concurrency failures are left to the adapter: no status or row error is
                    // changed here, and Update's later GetErrors pass handles these rows.
                    if (args.Errors is DBConcurrencyException)
                    {
                        DBConcurrencyException dbx = (DBConcurrencyException)args.Errors;
                        UP.Dummy();
                        if (args.Row.RowState == DataRowState.Deleted)
                        {
                            UP.Dummy(); // kann nicht gelöscht werden, weil parallele Löschung
                        }
                    }
                    UP.Dummy();
                }
            }
        }
        #endregion
        #region protected void OnRowUpdated

        /// <summary>
        /// RowUpdated handler for the single-user path; it forwards each adapter notification,
        /// unchanged, to subscribers of RowUpdated.
        /// </summary>
        protected void OnRowUpdated(object sender, OleDbRowUpdatedEventArgs args)
        {
            if (_eventHandlerRowUpdated != null)
            {
                _eventHandlerRowUpdated(this, args);
            }
        }

        #endregion

        #region private Boolean Update

        /// <summary>
        /// Writes the pending changes of aTbl through aAdapter, using a command builder that
        /// derives the insert, update and delete commands from the adapter's SELECT. Multi-user
        /// tables go through a repair-and-retry loop and return whether any row errors remain.
        /// Other tables get one plain update that returns true unless it throws.
        /// </summary>
        private Boolean Update(AdoTbl aTbl, OleDbDataAdapter aAdapter)
        {
            try
            {
                // The adapter Update calls must stay inside this using block, because the builder
                // supplies the generated commands only while it is attached to the adapter.
                using (OleDbCommandBuilder custCB = new OleDbCommandBuilder(aAdapter))
                {
                    custCB.QuotePrefix = "[";
                    custCB.QuoteSuffix = "]";
                    // The table's ConflictOption decides how the generated UPDATE and DELETE
                    // commands match the stored row, and so which edits count as concurrency
                    // failures.
                    custCB.ConflictOption = aTbl.ConflictOption;

                    if (aTbl.IsMultiUser)
                    {
                        // With ContinueUpdateOnError set, a failed row gets its error in RowError
                        // and the adapter goes on to the next row instead of throwing, which lets
                        // the loop below inspect every failure.
                        aAdapter.ContinueUpdateOnError = true;
                        DataTable lTable = aTbl._dataTable;
                        Boolean lChanged = false;
                        Boolean lLastLoopChanged = false;
                        Int32 lLoopCnt = 0;

                        aAdapter.RowUpdated += new OleDbRowUpdatedEventHandler(OnRowUpdatedTest);

                        do
                        {
                            lLastLoopChanged = false;
                            aAdapter.RowUpdating += new OleDbRowUpdatingEventHandler(OnRowUpdatingTest);
                            // Each pass writes all rows that are still pending in the table; rows
                            // written in an earlier pass are no longer pending.
                            int lRecordsAffected = aAdapter.Update(lTable);
                            aAdapter.RowUpdating -= new OleDbRowUpdatingEventHandler(OnRowUpdatingTest);

                            // lLoopCnt goes up only on passes that end with errors. The loop stops
                            // once no row was repaired in the last pass or once lLoopCnt passes
                            // 10, so there are at most 11 adapter Update calls.
                            if (lTable.HasErrors)
                            {
                                DataRow[] lErrors = lTable.GetErrors();
                                foreach (DataRow drError in lErrors)
                                {
                                    if (drError.RowState == DataRowState.Added)
                                    {
                                        if (aTbl is AdoTblID)
                                        {
                                            // Compares the native error code stored by
                                            // OnRowUpdatedTest with one fixed value. On a match,
                                            // _getNewID derives a new ID from the current one, and
                                            // the row is flagged for another pass.
                                            if (drError.RowError == (-105121349).ToString())
                                            {
                                                drError["ID"] = ((AdoTblID)aTbl)._getNewID((Int32)drError["ID"]);
                                                lLastLoopChanged = true;
                                                lChanged = true;
                                            }
                                        }

                                    }
                                    // A failed delete on a GUID table is accepted locally when the
                                    // record no longer exists in the database, which clears its
                                    // error. This does not set lLastLoopChanged, so it alone does
                                    // not cause a retry.
                                    if (drError.RowState == DataRowState.Deleted)
                                    {
                                        if (aTbl is AdoTblGuid)
                                        {
                                            if (!this.IsRecordInDB(aTbl._dataTable.TableName, (Guid)drError["GUID", DataRowVersion.Original])) // kann nicht gelöscht werden, falls der Datensatz in der Datenbank schon nicht mehr vorhanden ist
                                            {
                                                drError.AcceptChanges();
                                            }
                                        }
                                    }
                                    // A failed modify on a GUID table is reported instead of
                                    // retried, with one message when the record still exists and
                                    // another when it is gone. The row keeps its error, so the
                                    // method later returns false.
                                    if (drError.RowState == DataRowState.Modified)
                                    {
                                        if (aTbl is AdoTblGuid)
                                        {
                                            // The bool passed to UpdatingCanNotModify is false
                                            // when the record still exists and true when it has
                                            // been deleted. The handler may change the LogMode
                                            // through ref before the message is logged with it.
                                            if (this.IsRecordInDB(aTbl._dataTable.TableName, (Guid)drError["GUID"]))
                                            {
                                                if (_eventHandlerUpdatingCanNotModify != null)
                                                {
                                                    LogMode lLogMode = aTbl.UpdateLogMode;
                                                    _eventHandlerUpdatingCanNotModify(this, aTbl, drError, false, ref lLogMode);
                                                    LogError(lLogMode, aTbl, Res.Fehler_bei_Datenbank_Update_Der_zu_ändernde_Datensatz_wurde_bereits_von_einem_anderen_Benutzer_geändert_);
                                                }
                                                else
                                                {
                                                    LogError(aTbl.UpdateLogMode, aTbl, Res.Fehler_bei_Datenbank_Update_Der_zu_ändernde_Datensatz_wurde_bereits_von_einem_anderen_Benutzer_geändert_);
                                                }
                                            }
                                            else
                                            {
                                                if (_eventHandlerUpdatingCanNotModify != null)
                                                {
                                                    LogMode lLogMode = aTbl.UpdateLogMode;
                                                    _eventHandlerUpdatingCanNotModify(this, aTbl, drError, true, ref lLogMode);
                                                    LogError(lLogMode, aTbl, Res.Fehler_bei_Datenbank_Update_Der_zu_ändernde_Datensatz_wurde_von_einem_anderen_Benutzer_gelöscht_);
                                                }
                                                else
                                                {
                                                    LogError(aTbl.UpdateLogMode, aTbl, Res.Fehler_bei_Datenbank_Update_Der_zu_ändernde_Datensatz_wurde_von_einem_anderen_Benutzer_gelöscht_);
                                                }
                                            }

                                        }

                                        UP.Dummy();
                                    }

                                }
                                // Counted once per pass that ended with errors, not once per
                                // failing row.
                                lLoopCnt++;
                            }
                        } while ((lTable.HasErrors && lLastLoopChanged) && (!(lLoopCnt > 10))); // nochmaliger Versuch...

                        // Removes the handler added before the loop. Because a delegate of the
                        // same static method compares equal, the registration made above is the
                        // one taken off.
                        aAdapter.RowUpdated -= new OleDbRowUpdatedEventHandler(OnRowUpdatedTest);

                        // UpdatingChangedTableData fires once after the loop if any row got a new
                        // ID, whether or not errors remain.
                        if (lChanged && _eventHandlerUpdatingChangedTableData != null)
                        {
                            _eventHandlerUpdatingChangedTableData(this, aTbl);
                        }

                        return !lTable.HasErrors;
                    }
                    else
                    {
                        // Single-user path: the update is made against the shared DataSet by table
                        // name, and each row notification is forwarded to RowUpdated subscribers.
                        aAdapter.RowUpdated += new OleDbRowUpdatedEventHandler(OnRowUpdated);
                        // ContinueUpdateOnError is left unset here, so a concurrency failure
                        // throws DBConcurrencyException. That exception reaches ExceptionHandler
                        // instead of becoming a row error.
                        Int32 i = aAdapter.Update(dset, aTbl._dataTable.TableName);
                        aAdapter.RowUpdated -= new OleDbRowUpdatedEventHandler(OnRowUpdated);
                        return true;
                    }
                }
            }
            catch (DBConcurrencyException dbEx)
            {
                ExceptionHandler(dbEx);
                return false;
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                return false;
            }
        }

        #endregion

        #region public override Boolean _Update

        /// <summary>
        /// Builds a fresh adapter from GenerateSelectCommandTextFromTbl(aTbl) and writes the table
        /// through the private Update. The adapter is disposed when the call returns.
        /// </summary>
        public override Boolean _Update(AdoTbl aTbl)
        {
            try
            {
                using (OleDbDataAdapter lA = new OleDbDataAdapter(GenerateSelectCommandTextFromTbl(aTbl), Con))
                {
                    return Update(aTbl, lA);
                }
            }
            catch (Exception e)
            {
                ExceptionHandler(e);
                return false;
            }
        }
        #endregion
        #region protected override Boolean Update <2>

        /// <summary>
        /// Entry point from the base class with an untyped adapter, such as the one FillDataset
        /// returns. Anything other than an OleDbDataAdapter throws ProgrammersException instead of
        /// being treated as failure.
        /// </summary>
        protected override Boolean Update(AdoTbl aTbl, Object aAdapter)
        {
            if (aAdapter is OleDbDataAdapter)
            {
                return Update(aTbl, (OleDbDataAdapter)aAdapter);
            }
            else
            {
                throw new ProgrammersException("aAdapter ist nicht vom Typ OleDbDataAdapter.");
            }
        }
        #endregion
        #region public override Boolean _Update <2>

        /// <summary>
        /// Writes only one column. The SELECT names the key column (MDB_IdGuid) and aColumnName, so
        /// the command builder generates commands covering just those, and the key is what lets it
        /// build UPDATE and DELETE.
        /// </summary>
        public override Boolean _Update(AdoTbl aTbl, String aColumnName)
        {
            try
            {
                using (OleDbDataAdapter lA = new OleDbDataAdapter(
                String.Format(
                    "SELECT {0},{1} FROM {2}",
                    QuoteString(aTbl.MDB_IdGuid),
                    QuoteString(aColumnName),
                    QuoteString(aTbl._dataTable.TableName)),
                    Con)
                    )
                {
                    return Update(aTbl, lA);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                return false;
            }
        }
        #endregion

        #region public override Boolean _UpdateSchema

        /// <summary>
        /// Aligns the database table with the columns of aTbl. Columns missing in aTbl are dropped,
        /// columns missing in the database are added with the type from DataTypeToMdbTypeString,
        /// and matching string columns with a MaxLength from 1 to 254 are altered to TEXT(255).
        /// Names are matched exactly and case-sensitively.
        /// </summary>
        public override Boolean _UpdateSchema(DataTable aTbl)
        {
            Boolean CompactJustDone = false;
            DataTable lColumns;
            DataRow lColumnInDb;
            Boolean lFound;
            DataColumn lColumnInTbl;
            OleDbCommand cmd;
            String lType;

            try
            {
                // The schema rows are read before the retry loop, and again after a compaction,
                // because the failed pass may already have dropped or added columns.
                lColumns = Con.GetSchema("COLUMNS", new String[] { null, null, aTbl.TableName });

                // The loop repeats at most once: a second pass happens only after one compaction,
                // and any further OleDbException leaves through ExceptionHandler.
                while (true)
                {
                    try
                    {
                        // Drop phase: each column the database reports for this table that has no
                        // same-named column in aTbl is removed.
                        foreach (DataRow lColumn in lColumns.Rows)
                        {
                            lColumnInDb = lColumn;
                            lFound = false;
                            foreach (DataColumn lCol in aTbl.Columns)
                            {
                                lColumnInTbl = lCol;
                                if ((lColumnInDb["COLUMN_NAME"].ToString()) == (lColumnInTbl.ColumnName))
                                {
                                    lFound = true;
                                    break;
                                }
                            }

                            if (!lFound)
                            {
                                cmd = new OleDbCommand(
                                    String.Format("ALTER TABLE {0} DROP COLUMN {1}",
                                        QuoteString(aTbl.TableName),
                                        QuoteString(lColumnInDb["COLUMN_NAME"].ToString())),
                                    Con);
                                cmd.ExecuteNonQuery();
                            }
                        }


                        // Add and widen phase, run against the schema rows read before the drops;
                        // the dropped names are not in aTbl, so they never match here.
                        foreach (DataColumn lColInTbl in aTbl.Columns)
                        {
                            lColumnInTbl = lColInTbl;
                            lFound = false;
                            foreach (DataRow lColumn in lColumns.Rows)
                            {
                                lColumnInDb = lColumn;
                                if (lColumnInTbl.ColumnName == lColumnInDb["COLUMN_NAME"].ToString())
                                {
                                    if (lColumnInTbl.DataType == Type.GetType("System.String"))
                                    {
                                        // Example: a column "Name" with MaxLength 50 is added as
                                        // MEMO on the first run. On the next run it is found, and
                                        // this ALTER makes it TEXT(255). The ALTER is issued on
                                        // every later run as well. A MaxLength of -1 leaves the
                                        // column as it is.
                                        if (lColumnInTbl.MaxLength > 0 && lColumnInTbl.MaxLength < 255)
                                        {
                                            cmd = new OleDbCommand(
                                                String.Format("ALTER TABLE {0} ALTER COLUMN {1} TEXT(255)",
                                                    QuoteString(aTbl.TableName),
                                                    QuoteString(lColumnInTbl.ColumnName)),
                                                Con);
                                            using (cmd)
                                            {
                                                cmd.ExecuteNonQuery();
                                            }
                                        }
                                    }
                                    lFound = true;
                                    break;
                                }
                            }
                            if (!lFound)
                            {
                                // The type is chosen only from the column's DataType; MaxLength,
                                // nullability and defaults are not used when adding.
                                lType = DataTypeToMdbTypeString(lColumnInTbl.DataType);
                                cmd = new OleDbCommand(
                                    String.Format("ALTER TABLE {0} ADD COLUMN {1} {2}",
                                        QuoteString(aTbl.TableName),
                                        QuoteString(lColumnInTbl.ColumnName),
                                        lType),
                                    Con);
                                using (cmd)
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }

                        return true;
                    }
                    catch (OleDbException lE)
                    {
                        // One specific error code triggers a single forced compaction, after which
                        // the whole alignment runs again. A second failure with any code, or any
                        // other code at first, goes to ExceptionHandler.
                        if (lE.ErrorCode == unchecked((Int32)0x80004005) && (!CompactJustDone))
                        {
                            CompactJustDone = true;
                            UP.DbgView("Jet._OleDbUpdateSchema: {0}; -> CompactDatabase gestartet.", lE.Message);
                            CompactDatabase(true);
                            // Reloaded because the failed pass may already have dropped or added
                            // columns, and the retry must compare against the current schema.
                            lColumns = Con.GetSchema("COLUMNS", new String[] { null, null, aTbl.TableName });
                            continue;
                        }
                        else
                        {
                            ExceptionHandler(lE);
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                return false;
            }
        }
        #endregion

        #region protected override Object FillDataset

        /// <summary>
        /// Loads the whole table into the shared DataSet under aTableName. FillSchema runs first so
        /// that the DataTable gets key and column constraints before the rows arrive. The adapter
        /// is returned without being disposed, and the caller keeps ownership of it.
        /// </summary>
        protected override Object FillDataset(String aTableName)
        {
            OleDbDataAdapter lA = new OleDbDataAdapter(String.Format("SELECT * FROM {0}", QuoteString(aTableName)), Con);

            lA.FillSchema(dset, SchemaType.Mapped, aTableName);
            int lRecordsAffected = lA.Fill(dset, aTableName);

            return lA;
        }

        #endregion

        #region public override Boolean RenameColumn

        /// <summary>
        /// Renames a column through ADOX over a separate ADODB connection opened with the same
        /// connection string. The OLE DB connection is closed first so the two connections never
        /// hold the file at the same time, which an exclusive Mode would not allow.
        /// </summary>
        public override Boolean RenameColumn(String aTableName, String aOldColumnName, String aNewColumnName)
        {
            try
            {
                ADODB.Connection lConn = new ADODB.Connection();
                ADOX.Catalog lCat = new ADOX.Catalog();
                Boolean lOpened = false;

                // lOpened records whether the OLE DB connection was open, so the outer finally
                // reopens it only in that case.
                if (IsConnnectionOpen)
                {
                    Con.Close();
                    lOpened = true;
                }

                try
                {
                    // Uses the string last assigned to the OLE DB connection, which OpenDatabase
                    // sets, including its Mode part.
                    lConn.Open(con.ConnectionString);
                    try
                    {
                        lCat.ActiveConnection = lConn;
                        try
                        {
                            // Setting Name on the ADOX column performs the rename. A missing table
                            // or column throws, and the finally blocks still detach the catalog
                            // and close the ADODB connection.
                            ADOX.Table lT = lCat.Tables[aTableName];
                            lT.Columns[aOldColumnName].Name = aNewColumnName;
                            return true;
                        }
                        finally
                        {
                            lCat.ActiveConnection = null;
                            lCat = null;
                        }
                    }
                    finally
                    {
                        lConn.Close();
                        lConn = null;
                    }
                }
                finally
                {
                    // Runs after the ADODB connection is closed, whether the rename worked or
                    // threw, so the OLE DB connection is back in its earlier state before an
                    // exception reaches ExceptionHandler.
                    if (lOpened)
                    {
                        Con.Open();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler(ex);
                return false;
            }
        }

        #endregion

    }
    #endregion
}
