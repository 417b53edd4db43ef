/*
 * Abstract base for database access over a DbConnection that keeps one shared DataSet and a list
 * of the AdoTbl wrappers currently open. Derived classes supply the provider-specific parts:
 * schema listing, filling, creating and dropping tables, updates and error handling. A table
 * opened through _OpenTable is checked against the live schema, created if absent, filled into the
 * shared DataSet and registered in tbls. CloseTable must later remove it from both, because
 * Dispose reports any table still registered. Most public methods pass errors to ExceptionHandler
 * instead of throwing, so callers see a default result such as null, false or an empty list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Data;
using System.Data.Common;
using System.Windows.Controls;
using System.Windows.Input;

namespace Common {
    public abstract class Ado : IDisposable {
        /// <summary>
        /// Type handles for common column types, resolved by name once when the class is first
        /// used.
        /// </summary>
        public static Type typeString = Type.GetType("System.String");
        public static Type typeBool = Type.GetType("System.Boolean");
        public static Type typeGuid = Type.GetType("System.Guid");
        public static Type typeInt32 = Type.GetType("System.Int32");
        public static Type typeDateTime = Type.GetType("System.DateTime");
        public const string MDB_NULL = "MDB_NULL";

        /// <summary>
        /// QuoteString wraps identifiers in these brackets so that names with spaces or reserved
        /// words still work in generated SQL.
        /// </summary>
        protected const string s_QuotePrefix = "[";
        protected const string s_QuoteSuffix = "]";

        /// <summary>
        /// None of the methods in this class reads these flags; they are stored for derived
        /// classes.
        /// </summary>
        protected bool createIfNotExists;
        protected bool createWithQuestion;
        protected bool onErrorOpenRetry;

        protected string dataBase = null;
        protected bool created = false;
        protected DbConnection con = null;
        protected DataSet dset = new DataSet();
        protected List<AdoTbl> tbls = new List<AdoTbl>();
        /// <summary>
        /// CloseDatabase resets this counter and the stack below together; nothing else in this
        /// class changes them.
        /// </summary>
        protected int openAgainCount = 0;
        /// <summary>
        /// _OpenTable compares aAdoTblType against these handles to decide which wrapper to build
        /// and which key column, ID or GUID, to require.
        /// </summary>
        protected Type adoTblIDType = typeof(AdoTblID);
        protected Type adoTblGUIDType = typeof(AdoTblGuid);
        protected Stack<bool> openAgainCountWasOpen = new Stack<bool>();
        public string DatabaseName {
            get { return dataBase; }
        }
        public bool WasDatabaseCreated {
            get { return created; }
        }

        /// <summary>
        /// Only stores the connection without opening it; IsConnnectionOpen also copes with a null
        /// connection.
        /// </summary>
        public Ado(string aDataBase, bool aCreateIfNotExists, bool aCreateWithQuestion, bool aOnErrorOpenRetry, DbConnection aConnection) {
            dataBase = aDataBase;
            createIfNotExists = aCreateIfNotExists;
            createWithQuestion = aCreateWithQuestion;
            onErrorOpenRetry = aOnErrorOpenRetry;
            con = aConnection;
        }
        ~Ado() {
        }
        /// <summary>
        /// Closes and disposes the connection before checking for open tables, so the connection is
        /// released even when tables are still registered. Leftover tables produce a
        /// ProgrammersException naming them with spaces, e.g. "Kunden Artikel ". That exception is
        /// caught and handed to ExceptionHandler, and tbls is not cleared.
        /// </summary>
        public void Dispose() {
            try {
                if (IsConnnectionOpen) {
                    con.Close();
                }
                if (con != null) {
                    con.Dispose();
                    con = null;
                }
                if (tbls.Count > 0) {
                    String lTableNames = String.Empty;
                    foreach (AdoTbl lTbl in tbls) {
                        lTableNames += lTbl._dataTable.TableName + " ";
                    }
                    throw new ProgrammersException("Folgende Tabellen wurden nicht geschlossen: {0}", lTableNames);
                }
            }
            catch (Exception exc) {
                ExceptionHandler(exc);
            }
        }

        /// <summary>
        /// Example: "Order Items" becomes "[Order Items]".
        /// </summary>
        static public string QuoteString(string aString) {
            return s_QuotePrefix + aString + s_QuoteSuffix;
        }

        protected abstract void ExceptionHandler(Exception aException);
        public abstract bool OpenDatabase();
        /// <summary>
        /// Closes the connection only if it is open and keeps the object, so OpenDatabase can
        /// reopen it. The counter and stack are reset so the next open starts from zero.
        /// </summary>
        public void CloseDatabase() {
            try {
                if (IsConnnectionOpen) {
                    con.Close();
                }
                openAgainCount = 0;
                openAgainCountWasOpen.Clear();
            }
            catch (Exception exc) {
                ExceptionHandler(exc);
            }
        }
        public abstract bool DeleteDatabase(Int32 aTimeout);
        public bool IsConnnectionOpen {
            get {
                if (con == null) return false;
                // ConnectionState is a flags enum, so this tests the Open bit rather than
                // comparing for equality.
                return ((con.State & ConnectionState.Open) != 0);
            }
        }

        /// <summary>
        /// Collects the TABLE_NAME value of each schema row. If an error occurs part way, it
        /// returns the names gathered so far.
        /// </summary>
        public List<string> GetAllTables() {
            List<string> lResult = new List<string>();
            try {
                DataTable lTbl = this.GetSchemaTables();
                Int32 lNr = 0;
                while (lNr < lTbl.Rows.Count) {
                    lResult.Add(lTbl.Rows[lNr]["TABLE_NAME"].ToString());
                    lNr++;
                }
            }
            catch (Exception exc) {
                this.ExceptionHandler(exc);
            }
            return lResult;
        }
        /// <summary>
        /// Joins the names with ";" and no trailing separator, e.g. "A;B"; returns an empty string
        /// when there are no tables.
        /// </summary>
        public string GetTablesAsString() {
            string lResult = string.Empty;
            try {
                DataTable lTbl = GetSchemaTables();
                Int32 lNr = 0;
                while (lNr < lTbl.Rows.Count) {
                    if (lResult.Length != 0) { lResult += ";"; }
                    lResult += lTbl.Rows[lNr]["TABLE_NAME"].ToString();
                    lNr++;
                }
            }
            catch (Exception exc) {
                this.ExceptionHandler(exc);
            }
            return lResult;
        }
        protected abstract DataTable GetSchemaTables();
        /// <summary>
        /// The comparison is exact and case-sensitive, so "orders" does not match "Orders". Because
        /// GetAllTables swallows errors, a failed schema query also yields false.
        /// </summary>
        public bool CheckForTable(string aTableName) {
            try {
                List<string> lTables = this.GetAllTables();
                foreach (string lTableName in lTables) {
                    if (lTableName == aTableName) {
                        return true;
                    }
                }
                return false;
            }
            catch ( Exception exc ) {
                this.ExceptionHandler(exc);
                return false; }
        }
        public DataTable GetColumns(string aTableName) {
            try {
                // The table name goes in the third restriction slot and the first two are left
                // unrestricted.
                return this.con.GetSchema("COLUMNS", new string[] { null, null, aTableName });
            }
            catch (Exception exc) {
                this.ExceptionHandler(exc);
                return null;
            }
        }
        public List<string> GetAllColumns(string aTableName) {
            List<string> lResult = new List<string>();
            try {
                DataTable lTbl = this.con.GetSchema("COLUMNS", new string[] {null, null, aTableName });
                foreach (DataRow lRow in lTbl.Rows) {
                    lResult.Add(lRow["COLUMN_NAME"].ToString());
                }
            }
            catch (Exception exc) {
                this.ExceptionHandler(exc);
            }
            return lResult;
        }
        /// <summary>
        /// Runs a fresh schema query on each call; the overload below checks an already fetched
        /// list to avoid repeated queries.
        /// </summary>
        public bool CheckForColumn(string aTableName, string aColumnName) {
            List<string> lColumns = this.GetAllColumns(aTableName);
            foreach (string lColumnName in lColumns) {
                if (lColumnName == aColumnName) {
                    return true;
                }
            }
            return false;
        }
        public bool CheckForColumn(List<string> aColumnList, string aColumnName) {
            foreach (string lColumnName in aColumnList) {
                if (lColumnName == aColumnName) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Example: a table T with columns ID and Name yields "SELECT [ID],[Name] FROM [T]".
        /// </summary>
        protected string GenerateSelectCommandTextFromTbl(AdoTbl aTbl) {
            string lColumnNames = "";
            foreach (DataColumn lColumn in aTbl._dataTable.Columns) {
                if (lColumnNames != "") {
                    lColumnNames += ",";
                }
                lColumnNames += QuoteString(lColumn.ColumnName);
            }
            return string.Format("SELECT {0} FROM {1}",
                lColumnNames,
                QuoteString(aTbl._dataTable.TableName));
        }
        protected AdoTbl _OpenTable(string aTableName, bool aMustHaveARecord, bool aAutoUpdate, Type aAdoTblType, AdoTblID.AddRecordNewID aAddRecordNewID, LogMode aUpdateLogMode, bool aIsMultiUser) {
            try {
                // Only one wrapper per table name may exist, because the wrappers share the
                // DataSet table of that name.
                foreach (AdoTbl lTbl in tbls) {
                    if (lTbl._dataTable.TableName == aTableName) {
                        throw new ProgrammersException("Es existiert schon ein AdoTbl-Objekt mit dem Tabellennamen \"{0}\"", aTableName);
                    }
                }
                // A missing table is created; an existing one must already have the key column
                // that the requested wrapper type relies on.
                if (!this.CheckForTable(aTableName)) {
                    this.CreateTable(aTableName, aAdoTblType);
                }
                else {
                    if (aAdoTblType.Equals(adoTblIDType) && !this.CheckForColumn(aTableName, "ID")) {
                        throw new InconsistenceException("Die Tabelle \"{0}\" hat keine Spalte \"{1}\"", aTableName, "ID"); }
                    if (aAdoTblType.Equals(adoTblGUIDType) && !this.CheckForColumn(aTableName, "GUID")) {
                        throw new InconsistenceException("Die Tabelle \"{0}\" hat keine Spalte \"{1}\"", aTableName, "GUID");
                    }
                }
                // The adapter returned here is kept so that a seed record can be written back
                // through it below.
                object lAdapter = this.FillDataset(aTableName);
                AdoTbl lResult = null;
                // The ID wrapper receives aAddRecordNewID; the Guid wrapper does not use it and
                // gets a fixed false as its last argument.
                if (aAdoTblType.Equals(adoTblIDType)) {
                    lResult = new AdoTblID(this, this.dset.Tables[aTableName], aIsMultiUser, aAutoUpdate, aMustHaveARecord, aAddRecordNewID, aUpdateLogMode);
                }
                if (aAdoTblType.Equals(adoTblGUIDType)) {
                    lResult = new AdoTblGuid(this, this.dset.Tables[aTableName], aIsMultiUser, aAutoUpdate, aMustHaveARecord, aUpdateLogMode, false);
                }

                this.tbls.Add(lResult);
                // With aMustHaveARecord set and no rows loaded, one row is added with only its
                // first column set: 1 for ID tables, a new Guid for Guid tables. The row is saved
                // through the fill adapter and the cursor is moved onto it.
                if (aMustHaveARecord && lResult._dataTable.Rows.Count == 0) {
                    if (aAdoTblType.Equals(adoTblIDType)) { lResult._dataTable.Rows.Add(new object[] { 1 }); }
                    if (aAdoTblType.Equals(adoTblGUIDType)) { lResult._dataTable.Rows.Add(new object[] { Guid.NewGuid() }); }
                    this.Update(lResult, lAdapter);
                    lResult.MoveFirst();
                }
                return lResult;
            }
            catch (Exception exc) {
                // Failures of the guards above also end here, so callers receive null instead of
                // an exception.
                this.ExceptionHandler(exc);
                return null;
            }
        }
        public AdoTblID OpenTableID(string aTableName, bool aMustHaveARecord, bool aAutoUpdate, AdoTblID.AddRecordNewID aAddRecordNewID, LogMode aUpdateLogMode, bool aIsMultiUser) {
            return (AdoTblID)this._OpenTable(aTableName, aMustHaveARecord, aAutoUpdate, typeof(AdoTblID), aAddRecordNewID, aUpdateLogMode, aIsMultiUser);
        }
        public AdoTblGuid OpenTableGuid(string aTableName, bool aMustHaveARecord, bool aAutoUpdate, LogMode aUpdateLogMode, bool aIsMultiUser) {
            // Highest only fills the parameter; _OpenTable does not pass it on to Guid tables.
            return (AdoTblGuid)this._OpenTable(aTableName, aMustHaveARecord, aAutoUpdate, typeof(AdoTblGuid), AdoTblID.AddRecordNewID.Highest, aUpdateLogMode, aIsMultiUser);
        }
        /// <summary>
        /// Returns the registered wrapper with exactly this name, or null when it is not open.
        /// </summary>
        public AdoTbl GetTable(string aTableName) {
            try {
                foreach (AdoTbl lTbl in tbls) {
                    if (lTbl._dataTable.TableName == aTableName) {
                        return lTbl; }
                }
            }
            catch (Exception exc) {
                this.ExceptionHandler(exc);
            }
            return null;
        }
        /// <summary>
        /// aOpenTable is true only when this call opened the table, telling the caller whether to
        /// close it afterwards. It is also true when the open was attempted and returned null.
        /// </summary>
        private AdoTbl _GetOrOpenTable(string aTableName, bool aMustHaveARecord, bool aAutoUpdate, Type aAdoTblType, AdoTblID.AddRecordNewID aAddRecordNewID, LogMode aUpdateLogMode, bool aIsMultiUser, out bool aOpenTable) {
            aOpenTable = false;
            try {
                AdoTbl lTbl = this.GetTable(aTableName);
                if (lTbl == null) {
                    lTbl = this._OpenTable(aTableName, aMustHaveARecord, aAutoUpdate, aAdoTblType, aAddRecordNewID, aUpdateLogMode, aIsMultiUser);
                    aOpenTable = true;
                    return lTbl;
                }
                else {
                    return lTbl;
                }
            }
            catch (Exception exc) {
                this.ExceptionHandler(exc);
            }
            return null;
        }
        public AdoTblID GetOrOpenTableID(string aTableName, bool aMustHaveARecord, bool aAutoUpdate, AdoTblID.AddRecordNewID aAddRecordNewID, LogMode aUpdateLogMode, bool aIsMultiUser, out bool aOpenTable) {
            return (AdoTblID)this._GetOrOpenTable(aTableName, aMustHaveARecord, aAutoUpdate, typeof(AdoTblID), aAddRecordNewID, aUpdateLogMode, aIsMultiUser, out aOpenTable);
        }
        public AdoTblID GetOrOpenTableID(string aTableName, out bool aOpenTable) {
            // Defaults: no seed record, no auto update, FirstFree key allocation,
            // LogMode.AllWithoutException and single-user.
            return this.GetOrOpenTableID(aTableName, false, false, AdoTblID.AddRecordNewID.FirstFree, LogMode.AllWithoutException, false, out aOpenTable);
        }
        public AdoTblGuid GetOrOpenTableGuid(string aTableName, bool aMustHaveARecord, bool aAutoUpdate, LogMode aUpdateLogMode, bool aIsMultiUser, out bool aOpenTable) {
            return (AdoTblGuid)this._GetOrOpenTable(aTableName, aMustHaveARecord, aAutoUpdate, typeof(AdoTblGuid), AdoTblID.AddRecordNewID.Highest, aUpdateLogMode, aIsMultiUser, out aOpenTable);
        }
        public AdoTblGuid GetOrOpenTableGuid(string aTableName, bool aIsMultiUser, out bool aOpenTable) {
            return this.GetOrOpenTableGuid(aTableName, false, false, LogMode.AllWithoutException, aIsMultiUser, out aOpenTable);
        }
        public AdoTblGuid GetOrOpenTableGuid(string aTableName, out bool aOpenTable) {
            return this.GetOrOpenTableGuid(aTableName, false, false, LogMode.AllWithoutException, false, out aOpenTable);
        }
        /// <summary>
        /// A null table is ignored; an unregistered one raises ProgrammersException. Its DataTable
        /// is removed from the DataSet so that a later open fills the table fresh.
        /// </summary>
        private void _CloseTable(AdoTbl aTable) {
            if (aTable == null) return;
            try {
                if (!this.tbls.Remove(aTable)) {
                    throw new ProgrammersException("Tabelle \"{0}\" nicht Tabellenauflistung des Ado-Objektes.", aTable._dataTable.TableName);
                }
                if (this.dset.Tables[aTable.Name] != null) {
                    this.dset.Tables.Remove(this.dset.Tables[aTable.Name]); }
                aTable.Dispose();
            }
            catch (Exception exc) {
                this.ExceptionHandler(exc);
            }
        }
        /// <summary>
        /// Passed by ref so that the caller's variable is set to null after closing.
        /// </summary>
        public void CloseTable(ref AdoTblID aTable) {
            this._CloseTable(aTable);
            aTable = null;
        }
        public void CloseTable(ref AdoTblGuid aTable) {
            this._CloseTable(aTable);
            aTable = null;
        }
        protected abstract bool Update(AdoTbl aTbl, object aAdapter);
        public abstract bool _Update(AdoTbl aTbl);
        public abstract bool _Update(AdoTbl aTbl, string aColumnName);
        public bool _UpdateSchema(string aTableName) {
            try {
                // The DataSet indexer gives null for an unknown name, and that null is passed on
                // to the abstract overload.
                DataTable lTbl = this.dset.Tables[aTableName];
                return this._UpdateSchema(lTbl);
            }
            catch (Exception exc) {
                this.ExceptionHandler(exc);
                return false;
            }
        }
        /// <summary>
        /// Stops at the first table that fails, leaving later tables in the DataSet without a
        /// schema update.
        /// </summary>
        public bool _UpdateSchema() {
            try {
                foreach (DataTable lTbl in this.dset.Tables) {
                    if (!this._UpdateSchema(lTbl)) return false;
                }
                return true;
            }
            catch (Exception exc) {
                this.ExceptionHandler(exc);
                return false;
            }
        }
        public abstract bool _UpdateSchema(DataTable aTbl);

        public bool _RefillDataset(AdoTbl aTbl) {
            try {
                this.FillDataset(aTbl.Name);
                // Rebinds the wrapper to whatever DataTable the DataSet now holds under that name,
                // so it follows the refilled data.
                aTbl._dataTable = this.dset.Tables[aTbl.Name];
                return true;
            }
            catch (Exception exc) {
                this.ExceptionHandler(exc);
                return false;
            }
        }
        public bool RefillAllTables() {
            // Shows the wait cursor until the using block ends. It stops at the first table whose
            // Refill fails and does not catch exceptions itself.
            using (new ApplicationCursor(Cursors.Wait)) {
                foreach (AdoTbl lTbl in tbls) {
                    if (!lTbl.Refill()) return false;
                }
                return true;
            }
        }
        protected abstract object FillDataset(string aTableName);

        protected abstract void CreateTable(string aTableName, Type aAdoTblType);

        public bool DeleteTable(string aTableName) {
            try {
                // Refuses to drop a table that is still open as an AdoTbl; the name check is exact
                // and case-sensitive.
                foreach (AdoTbl lTbl in tbls) {
                    if (lTbl._dataTable.TableName == aTableName) {
                        throw new ProgrammersException("Tabelle \"{0}\" wird momentan als AdoTbl-Objekt verwendet", aTableName);
                    }
                }
                this.DropTable(aTableName);
                return true;
            }
            catch (Exception exc) {
                this.ExceptionHandler(exc);
                return false;
            }
        }
        protected abstract void DropTable(string aTableName);
        public abstract bool RenameColumn(string aTableName, string aOldColumnName, string aNewColumnName);
    }
}
