using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;

namespace Common
{
    #region class Sql
    /// <summary>
    /// Stellt die ADO-Verbindung zum SQL-Server her. Nicht mit einem ADO-Wrapper wie z.B. 
    /// SQL-Server-Management-Objects (SMO) verwechseln.
    /// Letztere sind genauso lästig und leiden, wie der so gut wie nicht vorhandene Hersteller-Support, unter der mangelhaften 
    /// Weise, wie die Hersteller von Datenbanksystemen Schnittstellen programmieren.
    /// </summary>
    public class Sql : Ado
    {
        #region MDB FileStream
        /// <summary>
        /// FileStream Tables
        /// </summary>
        public const string MDB_FileStream = "FILESTREAM";
        public const string MDB_FileStream_tmp = "FILESTREAM_tmp";

        public const string FS_Id = "Id";
        public const string FS_Name = "Name";
        public static int ConnectTimeoutDefaultSec = 15;
        public static int FS_TimeoutDefaultSec = 60;
        private const string FS_FileData = "FileData";
        public const string FS_FileLength = "FileLength";
        #endregion

        /// <summary>
        /// An empty or null instance filter returns every server found. Otherwise only the servers
        /// whose instance name matches exactly are returned. The server browser is queried over the
        /// network each time, so the result depends on what answers.
        /// </summary>
        public static List<string> GetSqlServerInstances(string aInstanceName)
        {
            List<string> lst = new List<string>();

            DataTable DataTbl = System.Data.Sql.SqlDataSourceEnumerator.Instance.GetDataSources();

            string ServerName, InstanceName;
            foreach (DataRow row in DataTbl.Rows)
            {
                ServerName = row["ServerName"].ToString();
                InstanceName = row["InstanceName"].ToString();
                if (!String.IsNullOrWhiteSpace(InstanceName))
                {
                    // Named instances are returned as "Server\Instance", the form a connection
                    // string expects. Default instances stay as the bare server name.
                    ServerName += @"\" + InstanceName;
                }

                if (string.IsNullOrEmpty(aInstanceName) || (InstanceName == aInstanceName))
                {
                    lst.Add(ServerName);
                }
            }
            return lst;
        }

        #region private data
        string server;
        string user;
        string password;
        int connectTimeoutSec;
        #endregion
        #region public properties
        /// <summary>
        /// Aktuelle Transaktion auf der Verbindung
        /// </summary>
        public SqlTransaction Transaction;

        /// <summary>
        /// Name des Servers
        /// </summary>
        public string ServerName
        {
            get
            {
                return server;
            }
        }

        /// <summary>
        /// Im Falle einer Anmeldung durch einen bestimmten Benutzer
        /// dessen Name
        /// </summary>
        public string UserName
        {
            get
            {
                return user;
            }
        }

        /// <summary>
        /// Im Falle einer Anmeldung durch einen bestimmten Benutzer
        /// dessen Password
        /// </summary>
        public string Password
        {
            get
            {
                return password;
            }
        }

        /// <summary>
        /// SQL-Server-Pfad auf die sich die Datenbank bezieht, ohne Backslash am Ende
        /// </summary>
        public string DatabasePath
        {
            get
            {
                DataTable tbl = SqlStringToDataTable("EXEC sp_helpfile");
                string FilName, FileNameWithoutExtension, Extension;

                foreach (DataRow row in tbl.Rows)
                {
                    FilName = (string)row["filename"];
                    FileNameWithoutExtension = Path.GetFileNameWithoutExtension(FilName);
                    Extension = Path.GetExtension(FilName);
                    // Only an .mdf file named exactly like the database counts. Other layouts give
                    // an empty string, unlike MdfFileName, which falls back to any .mdf.
                    if ((FileNameWithoutExtension==DatabaseName) && (string.Equals(Extension, ".Mdf", StringComparison.InvariantCultureIgnoreCase)))
                    {
                        return UP.AddDirSep(System.IO.Path.GetDirectoryName(FilName));
                    }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// SQL-Server-Pfad auf den das Backup gemacht wird
        /// </summary>
        public string DefaultBackupDirectory
        {
            get
            {
                DataTable tbl = SqlStringToDataTable(@"EXEC master.dbo.xp_instance_regread N'HKEY_LOCAL_MACHINE', N'Software\Microsoft\MSSQLServer\MSSQLServer',N'BackupDirectory'");
                // Throws if the registry value is not set, because Rows[0] is read without a
                // check.
                return (string)tbl.Rows[0]["Data"];
            }
        }

        /// <summary>
        /// Vollständiger Name (Pfad, FileName, Extension) der .mdf-Datei
        /// </summary>
        public string MdfFileName
        {
            get
            {
                DataTable tbl = SqlStringToDataTable("EXEC sp_helpfile");
                DataRow row;
                string Name;
                string FilName;
                string Extension;

                // Zuerst nach der .Mdf-Datei schauen, deren Nam mit dem der Datenbank übereinstimmt

                foreach (object o in tbl.Rows)
                {
                    row = (DataRow)o;
                    Name = (string)row["name"];
                    if (Name == DatabaseName)
                    {
                        FilName = (string)row["filename"];
                        Extension = System.IO.Path.GetExtension(FilName);
                        if (string.Equals(Extension, ".Mdf", StringComparison.InvariantCultureIgnoreCase))
                        {
                            return FilName;
                        }
                    }
                }

                // falls nicht, egal wo die .Mdf-Datei liegt

                foreach (object o in tbl.Rows)
                {
                    row = (DataRow)o;
                    FilName = (string)row["filename"];
                    Extension = System.IO.Path.GetExtension(FilName);
                    if (string.Equals(Extension, ".Mdf", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return FilName;
                    }
                }

                return string.Empty;
            }
        }

        public long SpaceUsed
        {
            get
            {
                long InBytes=-1;

                // With updateusage the counts are refreshed before sizes are reported.
                // sp_spaceused returns several result sets, and only a one-row table with
                // database_size is read.
                DataSet ds = SqlStringToDataSet("EXEC sp_spaceused @updateusage = N'TRUE'");
                object os;
                string[] Args;
                double d;

                foreach (DataTable tbl in ds.Tables)
                {
                    if ((tbl.Rows.Count==1)&& (tbl.Columns.Contains("database_size")))
                    {
                        os = tbl.Rows[0]["database_size"];
                        if (os is string)
                        {
                            // database_size comes as text such as "12.50 MB". Example: 12.50 gives
                            // 12.5*1024*1024 = 13107200 bytes. Any other unit leaves the result at
                            // -1.
                            Args = ((string)os).Split(' ');
                            if ((Args.Length==2) && (Args[1].ToUpper()=="MB"))
                            {
                                if (double.TryParse(Args[0], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d))
                                {
                                    InBytes = Convert.ToInt64(d * 1024 * 1024);
                                }
                            }
                        }
                    }
                }

                if (CheckForTable(MDB_FileStream))
                {
                    os = SqlStringToScalar(string.Format(@"SELECT SUM([{0}])
FROM [{1}]", FS_FileLength, MDB_FileStream));

                    // SUM over a bigint column gives a long, and NULL for an empty table, which is
                    // then not added. When no size was parsed, this sum is added to the starting
                    // value of -1.
                    if (os is long)
                    {
                        InBytes+=(long)os;
                    }
                }

                return InBytes;
            }
        }

        public int ConnectTimeoutSec
        {
            get { return connectTimeoutSec; }
            set { connectTimeoutSec = value; }
        }

        #endregion

        #region private member functions

        /// <summary>
        /// Ruft man aus einem Konstruktor auf d.h. _Sql() muss zu Beginn aufgerufen werden
        /// </summary>
        private void _Sql(string aServerName, string aUserName, string aPassword)
        {
            server = aServerName;
            user = aUserName;
            password = aPassword;
            
            ConnectTimeoutSec = ConnectTimeoutDefaultSec;
        }

        /// <summary>
        /// Verdoppelt Hochkommas für die Verwendung in SQL-Zeichenkettenliteralen
        /// </summary>
        private static string EscapeQuotes(string aValue)
        {
            return aValue == null ? null : aValue.Replace("'", "''");
        }
        #endregion

        #region AutoClose

        /// <summary>
        /// Timer, nach dessen Ablauf die Verbindung geschlossen wird
        /// </summary>
        DispatcherTimer TimerCloseConnection = new DispatcherTimer();
        #endregion
        /// <summary>
        /// Stellt je nach Anmeldevorgang (mit oder ohne Benutzername/Password) eine Verbindung zur Datenbank her.
        /// </summary>
        /// <param name="aServerName">Name des SQL-Servers auf dem die Datenbank untergebracht ist</param>
        /// <param name="aDataBaseName">Name der Datenbank die benutzt werden soll</param>
        /// <param name="aUserName">für einen SQL-Benttzernamen (nur bei der nicht bevorzugten SQL-Anmeldung per Äusserem Benutzernamen und Password)</param>
        /// <param name="aPassword">Password des Benutzers</param>
        /// <param name="aCreateIfNotExists">wenn true, wird eine nicht vorhandene Datenbank neu angelegt</param>
        /// <param name="aCreateWithQuestion">Frage per MessageBox, ob die Datenbank tatsächlich neu angelegt werden soll</param>
        public Sql(string aServerName, string aDataBaseName, string aUserName, string aPassword, bool aCreateIfNotExists, bool aCreateWithQuestion, bool aOnErrorOpenRetry)
            : base(aDataBaseName, aCreateIfNotExists, aCreateWithQuestion, aOnErrorOpenRetry, new SqlConnection())
        {
            _Sql(aServerName, aUserName, aPassword);
        }

        /// <summary>
        /// Beim Beenden der Anwendung werden alle Verbindungen explizit beendet
        /// </summary>
        public void Dispose()
        {
            if (con != null)
            {
                if (IsConnnectionOpen)
                {
                    con.Close();
                }

                // Removes all connections in the connection pool associated with the specified connection.
                SqlConnection.ClearPool(con as SqlConnection);
            }

            base.Dispose(); 
        }

        protected override void ExceptionHandler(Exception aException)
        {
            UP.ExceptionHandler(1, aException, string.Format(Res.Server_x_Datenbank_x_, server, dataBase));
            // The exception is rethrown after reporting, so the "return false" lines after the
            // ExceptionHandler calls in this class are reached only if an override stops the
            // rethrow.
            throw aException;
        }

        /// <summary>
        /// Führt LogError der Baseklasse aus; nur Sql braucht Datenbank /Datei und Fehler nvarchar(255). Andere brauchen z.B. Datei/Datenbank und Fehler string
        /// </summary>
        protected void LogError(LogMode aLogMode, AdoTbl aTbl, string aErrorDescription)
        {
            UP.LogError(aLogMode, string.Format(Res.Datenbank_x_Tabelle_x_Fehler_x_, dataBase, aTbl._dataTable.TableName, aErrorDescription));
        }

        #region public member
        /// <summary>
        /// Ausführung eines SQL-Befehls auf der gegebenen Verbindung
        /// </summary>
        /// <param name="aSqlCommand">SQL-Befehl</param>
        public void ExecuteNonQuerySqlCommand (string aSqlCommand, SqlConnection aCon, int aCommandTimeout)
        {
            using (SqlCommand cmd = new SqlCommand(aSqlCommand, aCon))
            {
                cmd.CommandTimeout = aCommandTimeout;
                cmd.ExecuteNonQuery();
            }
        }

        public void ExecuteNonQuerySqlCommand(string aSqlCommand, SqlConnection aCon)
        {
            ExecuteNonQuerySqlCommand(aSqlCommand, aCon, 30);
        }

        public void ExecuteNonQuerySqlCommand(string aSqlCommand, int aCommandTimeout)
        {
            ExecuteNonQuerySqlCommand(aSqlCommand, Con, aCommandTimeout);
        }

        public void ExecuteNonQuerySqlCommand(string aSqlCommand)
        {
            ExecuteNonQuerySqlCommand(aSqlCommand, Con);
        }

        /// <summary>
        /// Liefert das oberste Element des durch SQL-Befehl in der Datenbank gebildeten Ergebnisses
        /// </summary>
        /// <param name="aSqlString">SQL-Befehl</param>
        public object SqlStringToScalar(string aSqlString, SqlConnection aCon)
        {
            using (SqlCommand cmd = new SqlCommand(aSqlString, aCon))
            {
                // If ExecuteScalar fails, the error is shown to the user and null is returned. A
                // connection that was open before but got closed by the failure is reopened, so
                // later commands on it still work.
                bool WasOpen = aCon.State == ConnectionState.Open;

                try
                {
                    return cmd.ExecuteScalar();
                }
                catch(Exception Exc)
                {
                    UP.BenutzerHinweis(Exc.Message);
                    if ((aCon.State != ConnectionState.Open) && WasOpen)
                    {
                        aCon.Open();
                    }
                    return null;
                }
            }
        }

        /// <summary>
        /// Liefert das oberste Element des durch SQL-Befehl in der Datenbank gebildeten Ergebnisses
        /// </summary>
        /// <param name="aSqlString">SQL-Befehl</param>
        public object SqlStringToScalar(string aSqlString)
        {
            return SqlStringToScalar(aSqlString, Con);
        }

        /// <summary>
        /// Erzeugt für einen beliebigen SQL-String ein DataTable
        /// </summary>
        public System.Data.DataTable SqlStringToDataTable(string aSqlString, SqlConnection aCon, int aTimeOutSec = 30)
        {
            using (SqlCommand cmd = new SqlCommand(aSqlString, aCon))
            {
                cmd.CommandTimeout = aTimeOutSec;
                using (SqlDataAdapter da = new SqlDataAdapter())
                {
                    da.SelectCommand = cmd;
                    DataTable tbl = new DataTable();
                    tbl.Locale = CultureInfo.InvariantCulture;
                    da.Fill(tbl);
                    return tbl;
                }
            }
        }

        public DataSet SqlStringToDataSet(string aSqlString, SqlConnection aCon, int aTimeOutSec = 30)
        {
            using (SqlCommand cmd = new SqlCommand(aSqlString, aCon))
            {
                cmd.CommandTimeout = aTimeOutSec;
                using (SqlDataAdapter da = new SqlDataAdapter())
                {
                    da.SelectCommand = cmd;
                    DataSet Set = new DataSet();
                    Set.Locale = CultureInfo.InvariantCulture;
                    da.Fill(Set);
                    return Set;
                }
            }
        }

        /// <summary>
        /// Erzeugt für einen beliebigen SQL-String ein DataTable
        /// </summary>
        public System.Data.DataTable SqlStringToDataTable(string aSqlString, int aTimeOutSec = 30)
        {
            return SqlStringToDataTable(aSqlString, Con, aTimeOutSec);
        }

        public DataSet SqlStringToDataSet(string aSqlString, int aTimeOutSec = 30)
        {
            return SqlStringToDataSet(aSqlString, Con, aTimeOutSec);
        }

        /// <summary>
        /// Liefert Division und Belegung der Datenbank; Berechtigung dazu muss vorhanden sein, in Express Edition hat nicht jeder Benutzer eine solche mehr
        /// </summary>
        public bool OS_Volume_State(out string aVolume, out Int64 aOutTotalBytes, out Int64 aOutAvailableBytes)
        {
            aVolume = String.Empty;
            aOutTotalBytes = aOutAvailableBytes = 0;
            
            try
            {
                // Only the first row, for the first database file, is reported. Without permission
                // on the DMV the query throws, and the method returns false.
                using (SqlCommand cmd = new SqlCommand("SELECT database_id, f.file_id, volume_mount_point, total_bytes, available_bytes FROM sys.database_files AS f CROSS APPLY sys.dm_os_volume_stats(DB_ID(f.name), f.file_id)", Con))
                using (SqlDataReader rdr = cmd.ExecuteReader())
                {
                    if (rdr.Read())
                    {
                        aVolume = (String)rdr[2];
                        aOutTotalBytes = (Int64)rdr[3];
                        aOutAvailableBytes = (Int64)rdr[4];
                        return true;
                    }
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Calls "EXEC sp_pkeys N'{0}'
        /// Empty if the table has no primarykeys
        /// </summary>
        public System.Data.DataTable SP_PKeys(string aTableName)
        {
            return SqlStringToDataTable(String.Format("EXEC sp_pkeys N'{0}'", EscapeQuotes(aTableName)));
        }

        /// <summary>
        /// Erfordert xp_cmdshell
        /// </summary>
        public bool SP_FileExist(string aFileName)
        {
            DataTable tbl = SqlStringToDataTable(string.Format("EXEC master.dbo.xp_fileExist N'{0}'", EscapeQuotes(aFileName)));
            // xp_fileExist returns one row: column 0 is "file exists" and column 1 is "is
            // directory", both as tinyint flags.
            return (byte)tbl.Rows[0][0] == 1;
        }

        /// <summary>
        /// Erfordert xp_cmdshell
        /// </summary>
        public bool SP_DirExist(string aDirectoryName)
        {
            DataTable tbl = SqlStringToDataTable(string.Format("EXEC master.dbo.xp_fileExist N'{0}'", EscapeQuotes(aDirectoryName)));
            return (byte)tbl.Rows[0][1] == 1;
        }

        /// <summary>
        /// Erfordert xp_cmdshell
        /// 
        /// Sinnvoll z.B. für .bak, aber vorsicht damit, da offenbar für .mdf/.ldf <= Leerstring die xp_cmdshell geöffnet werden kann
        /// :(
        /// </summary>
        public void SP_DeleteBackupFiles(string aDirectory, string aExtension, DateTime aOlder)
        {
            //@File_Type 
            //Windows file type to delete. Known allowed values are 0 to delete only file types XLOGS, TBAK, and TRN(Log and backup files), or 1 to include .bak files.

            //@Folder 
            //Directory from which to delete files. To delete only certain types of database backups and transaction log backups, type the path and include zz_MSSQL_XLOG_zz.

            //@Extension
            //File extension of files to delete. If this parameter is a zero-length string ("") or NULL, all extensions will be deleted.

            //@File_Date 
            //Date by which to identify files. Files created on or before this date will be deleted. If NULL, this parameter will default to zero hours of the previous day.
            using (SqlCommand cmd = new SqlCommand(string.Format("EXEC master.dbo.xp_delete_file 0, N'{0}', N'{1}', @DeleteDate, 0", EscapeQuotes(UP.AddDirSep(aDirectory)), EscapeQuotes(aExtension)), Con))
            {
                // The date is passed as a parameter, so the DateTime is not formatted into the
                // text.
                cmd.Parameters.AddWithValue("@DeleteDate", new System.Data.SqlTypes.SqlDateTime(aOlder));
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch(Exception aExc)
                {
                    UP.Dummy(aExc);
                }
            }
        }

        /// <summary>
        /// Erweckt den Eindruck, als wenn es funktioniert, aber der tatsächliche Effekt scheint zu sein, dass 
        /// zunächst einmal xp_cmdshell wieder geschlossen wird und der Start des Dateinamens, soweit es geht mit "*" ersetzt wird
        /// </summary>
        public void SP_DeleteFiles(string aFileNameWithPattern)
        {
            // Double quotes are removed so the path stays inside the single quoted del argument.
            ExecuteNonQuerySqlCommand(string.Format("EXEC xp_cmdshell N'del \"{0}\"'", EscapeQuotes(aFileNameWithPattern == null ? null : aFileNameWithPattern.Replace("\"", string.Empty))));
        }

        /// <summary>
        /// Zeigt wohl nicht alle für die Datenbank geltenden Optionen, z.B. auch nicht filestream_access_level sondern nur die grundlegänden, 
        /// z.B. 'show advanced options' oder 'xp_cmdshell'
        /// </summary>
        public System.Data.DataTable SP_Configure(string aOption)
        {
            if(string.IsNullOrWhiteSpace(aOption))
            {
                return SqlStringToDataTable("EXEC sp_configure");
            }
            else
            {          
                return SqlStringToDataTable(string.Format("EXEC sp_configure N'{0}'", EscapeQuotes(aOption)));
            }
        }

        /// <summary>
        /// Prüft das Vorhandensein eines SQL-Servers
        /// </summary>
        /// <param name="aServerName">Servername</param>
        /// <param name="aUserName">der Benutzer beim SQL-Server</param>
        /// <param name="aPassword">Password des Benutzers</param>
        /// <param name="aWithDatabases">gibt die Liste der auf dem Server verfügbaren Datenbanken zurück</param>
        /// <param name="aDatabases">Liste der Datenbanken, wenn auf dem Server vorhanden</param>
        /// <param name="aErrorDescription">Fehlerbeschreibung</param>
        public static bool _ServerExists(string aServerName, string aUserName, string aPassword, bool aWithDatabases, out List<string> aDatabases, out string aErrorDescription)
        {
            aDatabases = null;
            aErrorDescription = string.Empty;

            SqlConnection sqlCon = null;
            // SQL login is used only when both the name and the password are given. Otherwise
            // Windows authentication is used.
            if (!string.IsNullOrEmpty(aUserName) && !string.IsNullOrEmpty(aPassword))
            {
                // Server name, Trusted connection(yes)/Benutzerkonto des SQL-Server (no), Benutzername, Passwort
                sqlCon = new SqlConnection(string.Format("Server={0};Trusted_Connection=no;User ID={1};Password={2};Connect Timeout={3}", aServerName, aUserName, aPassword, ConnectTimeoutDefaultSec));
            }
            else
            {
                sqlCon = new SqlConnection(string.Format("Server={0};Trusted_Connection=yes;Connect Timeout={1}", aServerName, ConnectTimeoutDefaultSec));
            }

            try
            {
                sqlCon.Open();
                try
                {
                    if (aWithDatabases)
                    {
                        DataTable dt = sqlCon.GetSchema("Databases");
                        aDatabases = new List<string>();
                        foreach (DataRow dr in dt.Rows)
                        {
                            aDatabases.Add(dr["database_name"].ToString());
                        }
                    }
                }
                finally
                {
                    // The probe connection is closed even if listing the databases fails. That
                    // error is then reported through aErrorDescription, and the method returns
                    // false.
                    sqlCon.Close();
                }

                 aErrorDescription = string.Empty;

                return true;
            }
            catch (Exception exc)
            {
                aErrorDescription = exc.Message.ToString();
                return false;
            }
        }
        
        public static bool ServerExists(string aServerName, out List<string> aDatabases, out string aErrorDescription)
        {
            return _ServerExists(aServerName, null, null, true, out aDatabases, out aErrorDescription);
        }

        public static bool ServerExists(string aServerName, out List<string> aDatabases)
        {
            string ErrorDescription;

            return _ServerExists(aServerName, null, null, true, out aDatabases, out ErrorDescription);
        }

        public static bool ServerExists(string aServerName, out string aErrorDescription)
        {
            List<string> Databases;

            return _ServerExists(aServerName, null, null, false, out Databases, out aErrorDescription);
        }

        public static bool ServerExists(string aServerName)
        {
            string ErrorDescription;
            List<string> Databases;

            return _ServerExists(aServerName, null, null, false, out Databases, out ErrorDescription);
        }

        public static bool ServerExists(string aServerName, string aUserName, string aPassword, out List<string> aDatabases, out string aErrorDescription)
        {
            string UserName = aUserName;
            string Password = aPassword;

            if (string.IsNullOrEmpty(UserName))
            {
                // A blank name or password becomes a single space, so that _ServerExists uses SQL
                // authentication with those credentials instead of falling back to Windows login.
                UserName=" ";
            }

            if (string.IsNullOrEmpty(Password))
            {
                Password=" ";
            }

            return _ServerExists(aServerName, UserName, Password, true, out aDatabases, out aErrorDescription);
        }

        public static bool ServerExists(string aServerName, string aUserName, string aPassword, out List<string> aDatabases)
        {
            string ErrorDescription;

            return _ServerExists(aServerName, aUserName, aPassword, true, out aDatabases, out ErrorDescription);
        }

        public static bool ServerExists(string aServerName, string aUserName, string aPassword, out string aErrorDescription)
        {
            List<string> Databases;

            return _ServerExists(aServerName, aUserName, aPassword, false, out Databases, out aErrorDescription);
        }

        public static bool ServerExists(string aServerName, string aUserName, string aPassword)
        {
            string ErrorDescription;
            List<string> Databases;

            return _ServerExists(aServerName, aUserName, aPassword, false, out Databases, out ErrorDescription);
        }

        /// <summary>
        /// Öffnet die Datenbank
        /// </summary>
        /// <returns>true wenn erfolgreich</returns>
        public override bool OpenDatabase()
        {
            // A pending auto-close is cancelled, otherwise the timer could close the connection
            // that is being opened here.
            if (TimerCloseConnection.IsEnabled) TimerCloseConnection.Stop();
            
            bool DoCreate = false;
            try
            {
                // Connection herstellen zum SQL-Server serverseitig ohne spezielle Datenbank
                if (Con.State == ConnectionState.Closed)
                {
                    // The existence check and CREATE DATABASE run on a connection without an
                    // Initial Catalog. A connection string that names a missing database would
                    // fail when it opens.
                    SqlConnection TmpCon = new SqlConnection(ConnectionString(false));
                    TmpCon.Open();
                    try
                    {
                        // Check, ob die ausgewählte Datenbank existiert
                        if (TmpCon.GetSchema("Databases", new string[] { DatabaseName }).Rows.Count == 0)
                        {
                            if (createIfNotExists)
                            {
                                if (createWithQuestion)
                                {
                                    DoCreate = (UP.MsgBox(string.Format(Res.Die_Datenbank_x_ist_nicht_vorhanden_Soll_sie_neu_angelegt_werden_, DatabaseName), null, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes);
                                }
                                else
                                {
                                    DoCreate = true;
                                }

                                if (DoCreate)
                                {
                                    ExecuteNonQuerySqlCommand(string.Format("CREATE DATABASE [{0}]", DatabaseName), TmpCon);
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
                    }
                    finally
                    {
                        TmpCon.Close();
                    }

                    // The main connection is switched to a string that includes the database only
                    // after the database is known to exist or was just created.
                    Con.ConnectionString = ConnectionString(true);
                    Con.Open();

                    return true;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler(exc);
                return false;
            }
        }

        /// <summary>
        /// Löschen einer Datenbank ohne vorher einen Sql-Objekt dafür erzeugen zu müssen, 
        /// insbes. würde ein Dispose im Konstruktor der DB wieder einen Fehler verursachen,
        /// wenn die DB nicht vorhanden ist
        /// </summary>
        public override bool DeleteDatabase(int aTimeout)
        {
            try
            {
                // The connection to the database being dropped is closed and its pool cleared
                // first. DROP DATABASE fails while any session, pooled ones included, still uses
                // the database.
                Dispose();
                SqlConnection TmpCon = new SqlConnection(ConnectionString(false));
                TmpCon.Open();
                try
                {
                    // The database is dropped only if it exists, so deleting a missing database
                    // still returns true.
                    if (TmpCon.GetSchema("Databases", new string[] { DatabaseName }).Rows.Count == 1)
                    {
                        ExecuteNonQuerySqlCommand(string.Format("DROP DATABASE [{0}]", DatabaseName), TmpCon, aTimeout);
                    }
                }
                finally
                {
                    TmpCon.Close();
                }

                return true;
            }
            catch (Exception exc)
            {
                ExceptionHandler(exc);
                return false;
            }
        }

        static public bool DeleteDatabase(string aServerName, string aUserName, string aPassword, string aDatabaseName, int aTimeout)
        {
            try
            {
                using (Sql TmpSql = new Sql(aServerName, aDatabaseName, aUserName, aPassword, false, false, false))
                {
                    return TmpSql.DeleteDatabase(aTimeout);
                }
            }
            catch (Exception Exc)
            {
                UP.ExceptionHandler(Exc);
                return false;
            }
        }

        /// <summary>
        /// Erzeugt einen Datenbank-Backup-File.
        /// 
        /// Zum Wiedereinlesen dieser BAK-Datei müsste die SQL-Datenbank angewiesen werden, die Datenbank unter einem anderen Namen anzulegen.
        /// Wenn die Datenbank bereits existiert, würde eine SQl-Fehlermeldung ausgegeben.
        /// </summary>
        public bool xxBackupDatabase(string aBackupFileName, int aCommandTimeout)
        {
            try
            {
                SqlConnection TmpCon = new SqlConnection(ConnectionString(false));
                TmpCon.Open();
                try
                {
                    ExecuteNonQuerySqlCommand(string.Format(@"BACKUP DATABASE [{0}] TO DISK = '{1}'
WITH COPY_ONLY, INIT, SKIP", DatabaseName, EscapeQuotes(aBackupFileName)), TmpCon, aCommandTimeout);
                    return true;
                }
                finally
                {
                    TmpCon.Close();
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler(exc);
                return false;
            }
        }

        public bool CopyDatabase(string aCopyName, int aCommandTimeout)
        {
            try
            {
                // The backup file name has no directory, so the server writes it to its own
                // default backup folder. The name holds the computer and user names so that two
                // workstations don't overwrite each other's temporary backup.
                string TempBackupName = EscapeQuotes(String.Format("tmp_{0}_{1}", UP.SystemInformationComputerName, UP.SystemInformationUserName));

                SqlConnection TmpCon = new SqlConnection(ConnectionString(false));
                TmpCon.Open();
                try
                {
                    ExecuteNonQuerySqlCommand(string.Format(@"BACKUP DATABASE [{0}] TO DISK = '{1}'
WITH COPY_ONLY, INIT, SKIP", DatabaseName, TempBackupName), TmpCon, aCommandTimeout);

                    // Name der Quell-Log-Datei holen
                    DataTable tbl = SqlStringToDataTable(string.Format(@"RESTORE FILELISTONLY
FROM DISK = '{0}'", TempBackupName), TmpCon);

                    string TmpWith = string.Empty;
                    bool First = true;
                    string LogicalName;
                    string OldPhysicalName;
                    string NewPhysicalName;

                    foreach (DataRow row in tbl.Rows)
                    {
                        // This builds the single "WITH MOVE a TO b, MOVE c TO d" clause. If the
                        // backup lists no files, the clause stays empty.
                        if (First) TmpWith = @"
WITH"; else TmpWith += ",";

                        LogicalName = (string)row["LogicalName"];
                        OldPhysicalName = (string)row["PhysicalName"];
                        // Each physical file gets a new name by swapping "\<DatabaseName>" for
                        // "\<CopyName>" in the path. Example: D:\Data\Shop.mdf becomes
                        // D:\Data\ShopCopy.mdf. Files whose names don't contain the database name
                        // keep their path, and the restore would then clash with the source
                        // database.
                        NewPhysicalName = OldPhysicalName.Replace(@"\" + DatabaseName, @"\" + aCopyName);

                        TmpWith += string.Format(@"
	MOVE '{0}' TO '{1}'", EscapeQuotes(LogicalName), EscapeQuotes(NewPhysicalName));

                        First = false;
                    }

                    ExecuteNonQuerySqlCommand(string.Format(@"RESTORE DATABASE [{0}]
FROM DISK = '{1}'{2}", aCopyName, TempBackupName, TmpWith), TmpCon, aCommandTimeout);


                    // Model-Datenbank backupen um sie wiederherzustellen, sonst ist sie korrupt
                    ExecuteNonQuerySqlCommand(string.Format(@"BACKUP DATABASE [model] TO DISK = '{0}'
WITH COPY_ONLY, INIT, SKIP", TempBackupName), TmpCon);
                    return true;
                }
                finally
                {
                    TmpCon.Close();
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler(exc);
                return false;
            }
        }
        #endregion


        #region Auto-Close
        private void TimerCloseConnection_Tick(object sender, EventArgs e)
        {
            CloseDatabase();
            (sender as DispatcherTimer).Stop();
        }
        #endregion

        #region private/public properties

        public SqlConnection Con
        {
            get 
            { 
                return (SqlConnection)con;
            }
            protected set 
            { 
                con = value;
            }
        }
        #endregion

        #region private member fields

        /// <summary>
        /// Erstellt aus dem Servernamen und den anderen Voraussetzungen die Verbindungszeichenfolge
        /// </summary>
        /// <param name="aWithDataBase"> gibt an, ob die Datenbank im Verbindungsstring angegeben wird,
        /// in einigen Fällen muss man die Datenbank weglassen, nämlich wenn man WindowsNT-Benutzernamen und Password verwendet
        /// </param> 
	    protected string ConnectionString(bool aWithDataBase)
        {
            // wenn Benutzername/Password angegeben wurde müssen diese im Connections-String angegeben und Trusted_Connection auf no gesetzt werden 

            string TmpConnStr = string.Format("Server={0};Connect Timeout={1}", server, ConnectTimeoutSec);

            // Trusted login depends only on the user name. A name with an empty password still
            // gives SQL authentication.
            if (string.IsNullOrEmpty(user))
            {
                TmpConnStr += ";Trusted_Connection=yes";
            }
            else
            {
                TmpConnStr += string.Format(";Trusted_Connection=no;User ID={0};Password={1}", user, password);
            }

            // Leaving out the database lets the connection open even when the database doesn't
            // exist yet. OpenDatabase and DeleteDatabase depend on that.
            if (aWithDataBase && !string.IsNullOrEmpty(dataBase))
            {
                TmpConnStr += string.Format(";Database={0}", dataBase);
            }
            return TmpConnStr;
        }
        #endregion

        #region Get/SetExtendedProperty

        /// <summary>
        /// Holt eine erweiterte Eigenschaft der Datenbank
        /// </summary>
        public object GetExtendedProperty(string aPropertyName)
        {
            using (SqlCommand cmd = new SqlCommand("SELECT ISNULL(value,'') FROM fn_listextendedproperty(@name, default, default, default, default, default, default)", Con))
            {
                cmd.Parameters.AddWithValue("@name", aPropertyName);
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Holt eine erweiterte Eigenschaft der Datenbank
        /// </summary>
        public T GetExtendedProperty<T>(string aPropertyName, T aDefault)
        {
            object o = GetExtendedProperty(aPropertyName);
            
            // A property that doesn't exist gives null, and the default is returned. Stored
            // strings are parsed for bool, int and DateTime; any other requested type stored as a
            // string throws.
            if (o != null)
            {
                if (o is T)
                {
                    return (T)o;
                }

                if (o is string)
                {
                    if (typeof(T) == typeof(bool))
                    {
                        bool b;
                        if (bool.TryParse((string)o, out b))
                        {
                            return (T)(object) b;
                        }
                        else
                        {
                            return aDefault;
                        }
                    }

                    if (typeof(T) == typeof(int))
                    {
                        int i;
                        if (int.TryParse((string)o, out i))
                        {
                            return (T)(object)i;
                        }
                        else
                        {
                            return aDefault;
                        }
                    }

                    if (typeof(T) == typeof(DateTime))
                    {
                        DateTime dat;
                        if (DateTime.TryParse((string)o, out dat))
                        {
                            return (T)(object)dat;
                        }
                        else
                        {
                            return aDefault;
                        }
                    }
                    throw new ProgrammersException("SQL.GetExtendedProperty: Der Typ \"{0}\" wird noch nicht behandelt", typeof(T));
                }
            }
            return aDefault;
        }

        /// <summary>
        /// Setzt aus der Datenbankm eine erweiterte Eigenschaft
        /// Wenn die Eigenschaft nicht existiert so wird sie eingefügt, sonst ersetzt
        /// </summary>
        public void SetExtendedProperty(string aPropertyName, object aPropertyValue)
        {
            string StoredProcedure;

            // The add or update procedure is chosen by whether the property exists now. Two
            // callers setting a new property at the same time could both choose add.
            if (GetExtendedProperty(aPropertyName) == null)
            {
                StoredProcedure = "sp_addextendedproperty";
            }
            else
            {
                StoredProcedure = "sp_updateextendedproperty";
            }

            using (SqlCommand cmd = new SqlCommand(StoredProcedure, Con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@name", aPropertyName);
                cmd.Parameters.AddWithValue("@value", aPropertyValue);
                cmd.ExecuteNonQuery();
            }
        }
        #endregion


        #region FILESTREAM
        /// <summary>
        /// Access level specified.
        /// -1 - Client access explicitly disabled via API
        /// 0 - Disabled (default)
        /// 1 - T-SQL access enabled
        /// 2 - Full access enabled
        /// </summary>
        public void FS_SetAccessLevel (int aLevel)
        {
            // sp_configure and RECONFIGURE are sent in one batch. The level is written into the
            // text as an int, so no quoting is needed.
            ExecuteNonQuerySqlCommand("EXEC sp_configure filestream_access_level, " + aLevel.ToString() + " RECONFIGURE");
        }

        public void SP_Configure_xp_cmdshell(bool aEnable_xp_cmdshell)
        {
            // xp_cmdshell is an advanced option, so "show advanced options" has to be switched on
            // and applied first, or the second sp_configure fails.
            ExecuteNonQuerySqlCommand("EXEC sp_configure 'show advanced options', 1");
            ExecuteNonQuerySqlCommand("RECONFIGURE");
            ExecuteNonQuerySqlCommand(string.Format("EXEC sp_configure 'xp_cmdshell', {0}", aEnable_xp_cmdshell ? "1" : "0"));
            ExecuteNonQuerySqlCommand("RECONFIGURE");
        }

        /// <summary>
        /// Setzt die Access-Level für eine temporäre (vorher kopierte) Datenbank 
        /// </summary>
        public void FS_SetAccessLevel(int aLevel, SqlConnection aCon)
        {
            ExecuteNonQuerySqlCommand("EXEC sp_configure filestream_access_level, " + aLevel.ToString() + " RECONFIGURE", aCon);
        }

        /// <summary>
        /// Erstellt eine FilestreamGroup für diese Datenbank wenn sie nicht existiert
        /// </summary>
        public void FS_CreateGroupIfNotExists(string aFileStreamGroupName)
        {
                // Die MdfFileName-Funktion holt die .Mdf-Datei direkt von der Datenbank ab, nicht von DatabaseName

                String Path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(MdfFileName), DatabaseName);
                // The FILESTREAM container path is the .mdf folder plus the database name as a
                // subfolder. The logical file name is the group name followed by "0".
                ExecuteNonQuerySqlCommand(string.Format(@"IF NOT EXISTS (SELECT * FROM sys.filegroups WHERE name='{0}')
BEGIN
	ALTER DATABASE [{1}] ADD FILEGROUP [{0}] CONTAINS FILESTREAM
	ALTER DATABASE [{1}] ADD FILE
	(
		NAME='{3}',
		FILENAME='{2}'
	)
	TO FILEGROUP [{0}]
END", aFileStreamGroupName, DatabaseName, Path, aFileStreamGroupName+"0"));
        }

        /// <summary>
        /// Erstellt die Filestream-Tabelle für diese DB wenn sie nicht existiert
        /// </summary>
        public void FS_CreateTableIfNotExists()
        {
                // Filestream-Tabelle anlegen, falls noch nicht existiert
                if (!CheckForTable(MDB_FileStream))
                {
                    // GUID is the key used by every FS_ method. Id is a separate ROWGUIDCOL, which
                    // FILESTREAM requires, and the methods fill it with a fresh GUID.
                    ExecuteNonQuerySqlCommand(string.Format(@"CREATE TABLE [{0}]
(
	[{1}] UNIQUEIDENTIFIER PRIMARY KEY NOT NULL,
	[{2}] [uniqueidentifier] ROWGUIDCOL NOT NULL UNIQUE,
	[{3}] NVARCHAR(MAX) NOT NULL,
	[{4}] VARBINARY(MAX) FILESTREAM NOT NULL,
	[{5}] BIGINT
)", MDB_FileStream, "GUID", FS_Id, FS_Name, FS_FileData, FS_FileLength));
                }
                else
                {
                    if (!CheckForColumn(MDB_FileStream, FS_FileLength))
                    {
                        ExecuteNonQuerySqlCommand(string.Format(@"ALTER TABLE [{0}] ADD [{1}] BIGINT", MDB_FileStream, FS_FileLength));
                        // Right after the column is added all lengths are NULL. This call fills
                        // them in; the returned table is not used.
                        FS_GetTableWithoutFileData(null);
                    }
                }
        }

        /// <summary>
        /// GUID zugeteilt?
        /// </summary>
        public bool FS_FileExists(Guid aGuid)
        {
            // Callers rely on exactly one row per GUID. A missing row gives false, and a null
            // result from a failed query makes the int cast throw.
            object o = SqlStringToScalar(string.Format(@"SELECT COUNT(*)
FROM [{1}]
WHERE [{0}] = '{{{2}}}'", "GUID", MDB_FileStream, aGuid));

            // COUNT(*) comes back as int, so the unboxing cast matches.
            return ((int)o) == 1;
        }

        /// <summary>
        /// liefert die Anzahl der Files im FILESTREAM container
        /// </summary>
        public int FS_FileCount
        {
            get
            {
                // The "GUID" argument isn't used by this format string. Only {1}, the table name,
                // is filled in.
                object o = SqlStringToScalar(string.Format(@"SELECT COUNT(*)
FROM [{1}]", "GUID", MDB_FileStream));

                return (int)o;
            }
        }

        /// <summary>
        /// Fügt File an Database an. Wirft OutOfMemoryException
        /// </summary>
        public void FS_AddFile(byte[] aByteArray, Guid aGuid, string aInternalFileName)
        {
            Guid RowGuid = Guid.NewGuid();

            // GUID and ROWGUIDCOL values are written into the text as {guid} literals. The name
            // and data go in as parameters, and the length comes from the array, so FileLength is
            // always set for new rows.
            SqlCommand cmd = new SqlCommand(string.Format(@"INSERT INTO [{0}] ([{1}], [{2}], [{3}], [{4}], [{5}])
VALUES ('{{{6}}}', '{{{7}}}', {8}, {9}, {10} )", 
                MDB_FileStream, "GUID", FS_Id, FS_Name, FS_FileData, FS_FileLength, aGuid, RowGuid, "@Name", "@Data", aByteArray.Length), Con);

            try
            {
                // A null name becomes an empty string, because the Name column is NOT NULL.
                cmd.Parameters.AddWithValue("@Name", aInternalFileName ?? string.Empty);
                cmd.Parameters.Add(new SqlParameter("@Data", aByteArray));
                cmd.CommandTimeout = FS_TimeoutDefaultSec;
                cmd.ExecuteNonQuery();
            }
            finally
            {
                cmd.Dispose();
            }
        }

        public Guid FS_AddFile(byte[] aByteArray, string aFileName)
        {
            System.Guid ThisGuid = System.Guid.NewGuid();

            // Every "*" in the name is replaced with the new GUID. Example: "scan*.pdf" becomes
            // "scan<guid>.pdf", which keeps names unique.
            string NewFileName = aFileName.Replace("*", ThisGuid.ToString());
            

            FS_AddFile(aByteArray, ThisGuid, NewFileName);
            return ThisGuid;
        }

        public Guid FS_AddFile(byte[] aByteArray)
        {
            System.Guid ThisGuid = System.Guid.NewGuid();

            FS_AddFile(aByteArray, ThisGuid, ThisGuid.ToString());
            return ThisGuid;
        }

        public Guid FS_AddFile(string aPath)
        {
            return FS_AddFile(File.ReadAllBytes(aPath));
        }

        public void FS_AddFile(string aPath, Guid aGuid, string aInternFileName)
        {
            FS_AddFile(File.ReadAllBytes(aPath), aGuid, aInternFileName);
        }

        public Guid FS_AddFile(string aPath, string aNewFileName)
        {
             return FS_AddFile(File.ReadAllBytes(aPath), aNewFileName);
        }

        /// <summary>
        /// Kopiert FILESTREAM-File von einer anderen Datenbank in die Datenbank; File muss in der Quelldatenbank existieren.
        /// Wenn das Zielfile nicht vorhanden ist wird es bei der Quelle abgeholt und hier eingetragen. Ein vorhandes Zielfile wird nicht überschrieben.
        /// </summary>
        /// <returns>true wenn Zielfile erfolgreich angelegt wird (falls nicht vorhanden) oder in Quelldatenbank vorhanden ist, false wenn in Quelldatenbank nicht gefunden</returns>
        public bool FS_AddFile(Sql aSrcSql, Guid aGuid)
        {
            DataTable Src;

            aSrcSql.FS_GetFile(aGuid, out Src);

            // If the source has no row for the GUID, nothing is written and false is returned. An
            // existing target row with the same GUID makes the insert fail on the primary key.
            if (Src.Rows.Count != 0)
            {
                FS_AddFile((byte[])Src.Rows[0][FS_FileData], aGuid, (string)Src.Rows[0][FS_Name]);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Wenn das FILESTREAM-File nicht vorhanden ist wird es vom Server kopiert
        /// </summary>
        /// <returns>true wenn vom Server kopiert</returns>
        public bool FS_AddFileIfNotExists(Sql aSrcSql, Guid aGuid)
        {
            if(!FS_FileExists(aGuid))
            {
                return FS_AddFile(aSrcSql, aGuid);
            }

            return false;
        }

        /// <summary>
        /// Wenn das FILESTREAM-File nicht vorhanden ist wird es vom Server kopiert, wenn vorhanden wird es überschrieben
        /// </summary>
        /// <returns>true wenn vom Server kopiert</returns>
        public bool FS_AddFileOrOverwrite(Sql aSrcSql, Guid aGuid)
        {
            if (FS_FileExists(aGuid))
            {
                FS_UpdateFile(aSrcSql, aGuid);
                // false here means "not newly added", even when the content was overwritten.
                return false;
            }
            else
            {
                return FS_AddFile(aSrcSql, aGuid);
            }
        }

        private void FS_GetFile(Guid aGuid, out DataTable aOutTable)
        {
            aOutTable = SqlStringToDataTable(String.Format(@"SELECT *
FROM [{0}]
WHERE [{1}] = '{{{2}}}'", MDB_FileStream, "GUID", aGuid), FS_TimeoutDefaultSec);
        }

        public void FS_GetFile(System.Guid aGuid, out byte[] aOutByteArray)
        {
            DataTable Tmp;
            FS_GetFile(aGuid, out Tmp);
            // This throws IndexOutOfRange if the GUID does not exist, because Rows[0] is read
            // without a check.
            aOutByteArray = (byte[])Tmp.Rows[0][FS_FileData];
        }

        public void FS_GetFile(System.Guid aGuid, out byte[] aOutByteArray, out string aOutFileName)
        {
            DataTable Tmp;
            FS_GetFile(aGuid, out Tmp);
            aOutByteArray = (byte[])Tmp.Rows[0][FS_FileData];
            aOutFileName = (string)Tmp.Rows[0][FS_Name];
        }

        public string FS_GetFile(System.Guid aGuid, string aDir)
        {
            DataTable Tmp;
            FS_GetFile(aGuid, out Tmp);

            string FullName = System.IO.Path.Combine(aDir, (string)Tmp.Rows[0][FS_Name]);

            try
            {
                File.WriteAllBytes(FullName, (byte[])Tmp.Rows[0][FS_FileData]);
            }
            catch (System.IO.IOException Exc)
            {
                int res = Marshal.GetHRForException(Exc);
                // This HRESULT is treated as "file in use by another process". The write is
                // skipped and the path is still returned, so the caller may get an older copy that
                // is already on disk.
                if (res == -2147024864)
                {
                    // Wenn die Datei von einem anderen Prozess verwendet wird
                }
                else throw;
            }
            return FullName;
        }

        public long FS_GetRealFileLengthAndWriteFileLength(Guid aGuid)
        {
            object InBytes = SqlStringToScalar(string.Format(@"SELECT DATALENGTH({0})
FROM [{1}]
WHERE [GUID] = '{{{2}}}'", FS_FileData, MDB_FileStream, aGuid));

            // DATALENGTH returns bigint for varbinary(max). A missing row or a NULL value is not a
            // long, so the method returns -1 without writing anything.
            if(InBytes is long)
            {
                if (wndSplash.IsStdWndSplash)
                {
                    wndSplash.StdWndSplashAnimateNotUntil(200);
                }

                SqlCommand cmd = new SqlCommand(string.Format(@"UPDATE [{0}]
SET [{1}] = {2}
WHERE [{3}] = '{{{4}}}'", MDB_FileStream, FS_FileLength, (long)InBytes, "GUID", aGuid), Con);
                
                try
                {
                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    cmd.Dispose();
                }

                return (long)InBytes;
            }

            return -1;
        }

        public void FS_UpdateFileName(Guid aGuid, string aFileName)
        {
            SqlCommand cmd = new SqlCommand(string.Format(@"UPDATE [{0}]
SET [{1}] = {2}
WHERE [{3}] = '{{{4}}}'", MDB_FileStream, FS_Name, "@Name", "GUID", aGuid), Con);

            try
            {
                cmd.Parameters.AddWithValue("@Name", aFileName ?? string.Empty);
                cmd.ExecuteNonQuery();
            }
            finally
            {
                cmd.Dispose();
            }
        }

        public void FS_UpdateFile(Guid aGuid, byte[] aByteArray, string aFileName)
        {
			SqlCommand cmd = null;
			if (string.IsNullOrWhiteSpace(aFileName))
			{
				// With no file name given, only the data and its length are replaced and the
				// stored name is kept.
				cmd = new SqlCommand(string.Format(@"UPDATE [{0}]
SET [{1}] = {2}, [{3}] = {4}
WHERE [{5}] = '{{{6}}}'", MDB_FileStream, FS_FileData, "@Data", FS_FileLength, aByteArray.Length, "GUID", aGuid), Con);
			}
			else
			{
				cmd = new SqlCommand(string.Format(@"UPDATE [{0}]
SET [{1}] = {2}, [{3}] = {4}, [{5}] = '{6}'
WHERE [{7}] = '{{{8}}}'", MDB_FileStream, FS_FileData, "@Data", FS_Name, "@Name", FS_FileLength, aByteArray.Length, "GUID", aGuid), Con);
				cmd.Parameters.AddWithValue("@Name", aFileName);
			}

			try
			{
				cmd.Parameters.Add(new SqlParameter("@Data", aByteArray));

				cmd.CommandTimeout = FS_TimeoutDefaultSec;
				cmd.ExecuteNonQuery();
			}
			finally
			{
				cmd.Dispose();
			}
        }

        public void FS_UpdateFile(Guid aGuid, string aPath)
        {
            FS_UpdateFile(aGuid, File.ReadAllBytes(aPath), Path.GetFileName(aPath));
        }

        /// <summary>
        /// Ändert ein FILESTREAM in der Datenbank gegen ein FILESTREAM einer anderen Datenbank falls es sich unterscheidet
        /// </summary>
        public void FS_UpdateFile(Sql aSrcSql, Guid aGuid)
        {
            DataTable Src;
            aSrcSql.FS_GetFile(aGuid, out Src);

            DataTable Dst;
            FS_GetFile(aGuid, out Dst);

            if (((string)Src.Rows[0][FS_Name] != (string)Dst.Rows[0][FS_Name])
             || !UP.CompareArray((byte[])Src.Rows[0][FS_FileData],(byte[])Dst.Rows[0][FS_FileData]))
            {
                FS_UpdateFile(aGuid, (byte[])Src.Rows[0][FS_FileData], (string)Src.Rows[0][FS_Name]);
            }

        }

        /// <summary>
        /// Löscht FILESTREAM-File, funktioniert auch wenn nicht vorhanden
        /// </summary>
        public void FS_DeleteFile(Guid aGuid)
        {
            ExecuteNonQuerySqlCommand(string.Format(@"DELETE FROM [{0}]
WHERE [{1}] = '{{{2}}}'", MDB_FileStream, "GUID", aGuid));
        }

        public void FS_DeleteAllFiles()
        {
            for (int i = FS_FileCount; i > 0; i--)
            {
                // Rows are deleted one at a time rather than in one DELETE. FS_FileCount is read
                // once, so rows added meanwhile stay.
                ExecuteNonQuerySqlCommand(string.Format(@"DELETE TOP (1) FROM [{0}]", MDB_FileStream, "GUID"));
            }
        }

        /// <summary>
        /// Synchronisiert FILESTREAM der Zieldatenbank auf die der Quelldatenbank
        /// </summary>
        /// <param name="aDstGuids">Mit Leerzeichen getrennte Guids des Files welches angelegt, geändert oder gelöscht wird werden</param>
        /// <param name="aSrcSql">SQL-Objekt mit der gleichen DB wie der Quell-DB, aber mit SchemaFILESTREAM</param>
        /// <param name="aSrcGuids">Mit Leerzeichen getrennte Guids des Files welches angelegt, geändert oder gelöscht wird werden</param>
        /// <param name="aAddedFiles">Liste der angelegten Dateien, falls nicht null übergeben wird</param>
        /// <param name="aOutOfMemoryExceptionHinweis">OutOfMemoryException-Hinweis (übersetzter)</param>
        /// <returns>true, wenn die Operation erfolgreich war, false, wenn ein Fehler aufgetreten ist oder wenn die Übergabe leer ist</returns>
        public bool FS_SynchronizeFiles(string aDstGuids, Sql aSrcSql, string aSrcGuids, List<string> aAddedFiles, string aOutOfMemoryExceptionHinweis)
        {
            if (!string.IsNullOrEmpty(aSrcGuids) || !string.IsNullOrEmpty(aDstGuids))
            {
                // Die Rückgabe wird auf false gesetzt sobald ein Fehler aufgetreten war

                bool RetVal = true;

                // Both lists are split on spaces; a null list counts as empty when the other list
                // passed the check above.
                string[] FilestreamObjectGuidsSrc = (aSrcGuids ?? string.Empty).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                string[] FilestreamObjectGuidsDst = (aDstGuids ?? string.Empty).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                // Alle Guids des Source durchgehen; die in beiden vorhandenen werden aktualisiert und danach aus den Listen entfernt
                for (int i = 0; i < FilestreamObjectGuidsSrc.Length; i++)
                {
                    for (int j = 0; j < FilestreamObjectGuidsDst.Length; j++)
                    {
                        if (!string.IsNullOrWhiteSpace(FilestreamObjectGuidsDst[j]) && FilestreamObjectGuidsSrc[i] == FilestreamObjectGuidsDst[j])
                        {
                            try
                            {
                                FS_AddFileOrOverwrite(aSrcSql, Guid.Parse(FilestreamObjectGuidsSrc[i]));
                            }
                            catch (OutOfMemoryException)
                            {
                                UP.BenutzerHinweis(aOutOfMemoryExceptionHinweis);
                                RetVal = false;
                            }
                            // Matched entries are blanked instead of removed, so the later passes
                            // skip them with IsNullOrWhiteSpace. What remains are source-only
                            // GUIDs, which get added, and target-only GUIDs, which get deleted.
                            FilestreamObjectGuidsSrc[i] = "";
                            FilestreamObjectGuidsDst[j] = "";
                        }
                    }
                }

                // Neue Files hinzufügen
                for (int i = 0; i < FilestreamObjectGuidsSrc.Length; i++)
                {
                    if (!string.IsNullOrWhiteSpace(FilestreamObjectGuidsSrc[i]))
                    {
                        try
                        {
                            if (FS_AddFile(aSrcSql, Guid.Parse(FilestreamObjectGuidsSrc[i])))
                            {
                                if (aAddedFiles != null)
                                {
                                    DataTable Tbl;
                                    FS_GetFile(Guid.Parse(FilestreamObjectGuidsSrc[i]), out Tbl);
                                    aAddedFiles.Add((string)Tbl.Rows[0][FS_Name]);
                                }
                            }
                            else
                            {
                                UP.BenutzerHinweis(Res.Nicht_in_FILESTREAM_gefunden_x_, Guid.Parse(FilestreamObjectGuidsSrc[i]));
                                RetVal = false;
                            }
                        }
                        catch (OutOfMemoryException)
                        {
                            UP.BenutzerHinweis(aOutOfMemoryExceptionHinweis);
                            RetVal = false;
                        }
                    }
                }

                // Files löschen die im Ziel vorhanden aber im Source nicht vorhanden sind
                for (int i = 0; i < FilestreamObjectGuidsDst.Length; i++)
                {
                    if (!string.IsNullOrWhiteSpace(FilestreamObjectGuidsDst[i]))
                    {
                        // Target-only files are deleted even if adding a file failed before.
                        // Deletion is not tied to RetVal.
                        FS_DeleteFile(Guid.Parse(FilestreamObjectGuidsDst[i]));
                    }
                }
                return RetVal;
            }
            else return false;
        }

        /// <summary>
        /// Liefert die FileStream-Tabelle ohne die Dateidaten. Fehlende Dateilängen werden ermittelt und eingetragen.
        /// </summary>
        /// <param name="aErrCount">Anzahl der Dateien, deren Länge nicht ermittelt werden konnte</param>
        public DataTable FS_GetTableWithoutFileData(System.Windows.Controls.Label aAnimate, ref int aErrCount)
        {
            DataTable tbl = SqlStringToDataTable(string.Format(@"SELECT [{0}], [{1}], [{2}], [{3}]
FROM [{4}]", "GUID", FS_Id, FS_Name, FS_FileLength, MDB_FileStream));
            // The renamed table and the GUID primary key make rows findable by GUID without
            // clashing with a DataSet table named FILESTREAM.
            tbl.TableName = MDB_FileStream_tmp;

            tbl.PrimaryKey = new DataColumn[] { tbl.Columns["GUID"] };

            // Rows without a stored length get it measured and written back once, so later calls
            // read the stored value. A length that can't be read is counted in aErrCount and shown
            // as 0.
            using(RotateLabel Animate = new RotateLabel(aAnimate))
            {
                Int64 InBytes;
                foreach (DataRow row in tbl.Rows)
                {
                    if (row.RowState != DataRowState.Deleted)
                    {
                        if (row[FS_FileLength] is System.DBNull)
                        {
                            InBytes = FS_GetRealFileLengthAndWriteFileLength((System.Guid)row["GUID"]);
                            if (InBytes == -1)
                            {
                                aErrCount++;
                                row[FS_FileLength] = 0;
                            }
                            else
                            {
                                row[FS_FileLength] = InBytes;
                            }
                            Animate.Animate(50);
                        }
                    }
                }
            }
            return tbl;
        }

        public DataTable FS_GetTableWithoutFileData(System.Windows.Controls.Label aAnimate)
        {
            int ErrCount = 0;
            return FS_GetTableWithoutFileData(aAnimate, ref ErrCount);
        }

        #endregion


        protected override DataTable GetSchemaTables()
        {
            using (new SqlOpenDatabaseAgain(this))
            {
                return Con.GetSchema("Tables");
            }
        }

        public string GetColumnTypeString(string aTableName, string aColumnName)
        {
            DataTable tbl = GetColumns(aTableName);
            if (tbl != null)
            {
                foreach (DataRow row in tbl.Rows)
                {
                    if (row["COLUMN_NAME"].ToString() == aColumnName)
                    {
                        object maxLength = row["CHARACTER_MAXIMUM_LENGTH"];
                        object dataType = row["DATA_TYPE"];
                        if (Convert.IsDBNull(maxLength))
                        {
                            return dataType.ToString();
                        }
                        else
                        {
                            return dataType.ToString() + "(" + maxLength.ToString() + ")";
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Liefert die Datentype des SQL-Feldes in DataType
        /// </summary>
        public Type GetColumnType(string aTableName, string aColumnName)
        {
            DataTable tbl = GetColumns(aTableName);
            if (tbl != null)
            {
                foreach (DataRow row in tbl.Rows)
                {
                    if (row["COLUMN_NAME"].ToString() == aColumnName)
                    {
                        return SqlTypeStringToDataType(row["DATA_TYPE"].ToString());
                    }
                }
            }
            return null;
        }

        private bool IsRecordInDB(string aTableName, Guid aGUID)
        {
            try
            {
                // The GUID is written into the text in braces. SQL Server reads '{...}' as a
                // uniqueidentifier literal.
                using (SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM [" + aTableName + "] WHERE [" + "GUID" + "]=" + "'{" + aGUID.ToString() + "}'", Con))
                {
                    return (int)cmd.ExecuteScalar() == 1;
                }
            }
            catch (Exception Exc)
            {
                ExceptionHandler(Exc);
                return false;
            }
        }

        private string DataTypeToSqlTypeString(Type aType)
        {
            // Any type not listed becomes varbinary(MAX). string maps to nvarchar(MAX), which
            // GetColumnType reports as nvarchar, and SqlTypeStringToDataType maps that back to
            // string.
            if (aType == typeof(string)) return "nvarchar(MAX)";
            else if (aType == typeof(byte)) return "tinyint";
            else if (aType == typeof(Int16)) return "smallint";
            else if (aType == typeof(Int32)) return "int";
            else if (aType == typeof(Int64)) return "bigint";
            else if (aType == typeof(float)) return "real";
            else if (aType == typeof(double)) return "float";
            else if (aType == typeof(bool)) return "bit";
            else if (aType == typeof(DateTime)) return "datetime2(7)";
            else if (aType == typeof(Guid)) return "uniqueidentifier";
            else return "varbinary(MAX)";
        }

        private Type SqlTypeStringToDataType(string aSqlTypeString)
        {
            // INFORMATION_SCHEMA DATA_TYPE carries no length or precision, so the entries with
            // "(max)" or "(7)" only match strings built elsewhere, and the bare names match the
            // schema.
            switch (aSqlTypeString.ToLower())
            {
                case "nvarchar(max)": return typeof(string);
                case "nvarchar": return typeof(string);
                case "tinyint": return typeof(byte);
                case "smallint": return typeof(Int16);
                case "int": return typeof(Int32);
                case "bigint": return typeof(Int64);
                case "real": return typeof(float);
                case "float": return typeof(double);
                case "bit": return typeof(bool);
                case "datetime2(7)": return typeof(DateTime);
                case "datetime2": return typeof(DateTime);
                case "uniqueidentifier": return typeof(Guid);
                case "varbinary(max)": return typeof(byte[]);
                case "varbinary": return typeof(byte[]);
                default: return null;
            }
        }

        /// <summary>
        /// Prüft, ob eine bestimmte gespeicherte Prozedur bereits vorhanden ist
        /// </summary>
        private bool ExistsStoredProcedure(string aStoredProcedureName)
        {
            // Column 5 of the Procedures collection holds the routine name; the match is exact and
            // case-sensitive on the .NET side.
            DataTable tbl = con.GetSchema(SqlClientMetaDataCollectionNames.Procedures, new string[] { null, null, null, "PROCEDURE" });

            foreach (DataRow row in tbl.Rows)
            {
                if ((string)row[5] == aStoredProcedureName)
                {
                    return true;
                }
            }
            return false;
        }

        private string GetConstraintName(string aTableName, string aColumnName)
        {
            // The helper procedure is created on first use in each database. The lookup matches
            // table and column names both bare and wrapped in brackets, because QuoteString may
            // pass either form.
            if (!ExistsStoredProcedure("GetConstraintName"))
            {
                string StoredProcedure = @"CREATE PROCEDURE [DBO].[GetConstraintName] (
  @tablename sysname,
  @columnName sysname,
  @constraintName sysname OUTPUT
) AS
SELECT @constraintName = o1.name
FROM sysobjects o1
INNER JOIN syscolumns c ON o1.id = c.cdefault
INNER JOIN sysobjects o2 ON o1.parent_obj = o2.id
WHERE ((o2.name = @tablename) OR ('{0}' + o2.name + '{1}' = @tablename)) AND ((c.name = @columnName) OR ('{0}' + c.name + '{1}' = @columnName));";

                using (SqlCommand sqlComm = new SqlCommand(string.Format(StoredProcedure, "[", "]"), Con))
                {
                    sqlComm.ExecuteNonQuery();
                }
            }

            using (SqlCommand sqlComm = new SqlCommand("GetConstraintName", Con))
            {
                //Specify that you are executing a STORED PROCEDURE
                sqlComm.CommandType = CommandType.StoredProcedure;

                //Specify parameters to send
                //For an input parameter, no need to specify the size
                sqlComm.Parameters.AddWithValue("@tablename", QuoteString(aTableName));
                sqlComm.Parameters.AddWithValue("@columnName", QuoteString(aColumnName));
                //For an output parameter, we need to specify the size of the buffer
                //that will receive the value
                SqlParameter ConstraintName = sqlComm.Parameters.AddWithValue("@constraintName", string.Empty);
                ConstraintName.SqlDbType = SqlDbType.NVarChar;
                // The output parameter needs an explicit size. 128 is the sysname length, so any
                // constraint name fits.
                ConstraintName.Size = 128;
                ConstraintName.Direction = ParameterDirection.InputOutput;

                //Execute the command
                sqlComm.ExecuteNonQuery();

                // The output value is passed back to the parameter after the command
                // has been executed
                return (string)sqlComm.Parameters["@constraintName"].Value;
            }
        }
        #region virtuelle Member

        protected override void CreateTable(string aTableName, Type aAdoTblType)
        {
            string SqlString = "";

            if (aAdoTblType.Equals(adoTblIDType))
            {
                // Only ID and GUID table types produce a statement. Any other type leaves
                // SqlString empty and sends an empty command.
                SqlString = string.Format("CREATE TABLE [{0}] ([{1}] INTEGER PRIMARY KEY NOT NULL)", aTableName, "ID");
            }

            if (aAdoTblType.Equals(adoTblGUIDType))
            {
                SqlString = "CREATE TABLE [" + aTableName + "] ([" + "GUID" + "] UNIQUEIDENTIFIER PRIMARY KEY NOT NULL)";
            }

            ExecuteNonQuerySqlCommand(SqlString);
        }

        protected override void DropTable(string aTableName)
        {
            ExecuteNonQuerySqlCommand(String.Format("DROP TABLE [{0}]", aTableName));
        }

        #endregion

        #region Update
        public event UpdatingChangedTableDataEventHandler UpdatingChangedTableData;

        public event UpdatingCanNotModifyEventHandler UpdatingCanNotModify;

        /// <summary>
        /// Dieses Ereignis findet jedesmal nach einem erfolgreichen Write
        /// statt (Die Methode DataAdapter.Update hat RowUpdate verfasst), hier wird auf einen eventuell vorhandenen ProgressBar Animiert
        /// </summary>
        public event SqlRowUpdatedEventHandler RowUpdated;
        /// <summary>
        /// Dieses OnRowUpdated wird dann ausgeführt wenn DataAdapter.Update ausführt wird, wie in (public class Sql : Ado, darunter bei public event SqlRowUpdated
        /// erarbeitet
        /// </summary>
        protected void OnRowUpdated(object sender, SqlRowUpdatedEventArgs args)
         {
            if (RowUpdated != null) RowUpdated(this, args);

            if (wndSplash.IsStdWndSplash)
            {
                wndSplash.StdWndSplashAnimateNotUntil(200);
            }
        }
        /// <summary>
        /// Um aus einer Schemaclass zur Instance zur DataAdapter Connection zu gelangen
        /// muss hier über (Reflection) die SchemaClass passendegemacht werden, dazu bedarf es
        /// bei compilierung "Ausgeblendete interne Typen und Member anzeigen
        /// </summary>
        private void SetConnection(object tableAdapter, SqlConnection connection)
        {
            Type tableAdapterClass = tableAdapter.GetType();
            PropertyInfo connectionProperty = tableAdapterClass.GetProperty
            (
             "Connection",
             BindingFlags.NonPublic | BindingFlags.Instance
            );
            // This throws a NullReferenceException if the adapter has no non-public Connection
            // property.
            connectionProperty.SetValue(tableAdapter, connection, null);
        }

        private bool Update(AdoTbl aTbl, SqlDataAdapter aAdapter)
        {
   

            try
            {
                // Brackets let the generated commands handle table and column names with spaces or
                // reserved words. The ConflictOption decides which columns go into the WHERE
                // clause, and so what counts as a conflict.
                using (SqlCommandBuilder cmd = new SqlCommandBuilder(aAdapter))
                {
                    cmd.QuotePrefix = "[";
                    cmd.QuoteSuffix = "]";
                    cmd.ConflictOption = aTbl.ConflictOption;

                    int rowsAffected;

                    if (aTbl.IsMultiUser)
                    {

                      
                        // Erlaubt die Ausführung eines Batches (s. unten)
                        aAdapter.ContinueUpdateOnError = true;

                        DataTable dTbl = aTbl._dataTable;
                        bool DatenbankInhalteGeändert = false;
                        bool BatchAusfuehren;

                        int BatchCounter = 0; // MaximalAnzahl für Wiederholung, sonst Endlosschleife

                        aAdapter.RowUpdated += new SqlRowUpdatedEventHandler(OnRowUpdated);
                        do
                        {
                            BatchAusfuehren = false; // Wenn Ausführung eines Batches notwendig wird hier BatchAusfuehren = True

                            rowsAffected = aAdapter.Update(dTbl); // Updated Row in DB

                            if (dTbl.HasErrors)
                            {
                                DataRow[] RowError = dTbl.GetErrors();

                                LogMode UpdateLogMode;
                                foreach (DataRow xRow in RowError)
                                {
                                    if (xRow.RowState == DataRowState.Added)
                                    {
                                        if (aTbl is AdoTblID) // für AdoTblID
                                        {                       
                                            // This RowError text is the only case treated as an ID
                                            // collision; the row gets a new ID from _getNewID and
                                            // the batch runs again. Any other error on an added
                                            // row is just logged.
                                            if (xRow.RowError == (-105121349).ToString())
                                            {

                                                xRow["ID"] = ((AdoTblID)aTbl)._getNewID((int)xRow["ID"]);
                                                BatchAusfuehren = true;
                                                DatenbankInhalteGeändert = true;
                                            }
                                            else
                                            {
                                                LogError(aTbl.UpdateLogMode, aTbl, "DataRowState.Added: " + xRow.RowError);
                                            }
                                        }
                                        else // für AdoTblGuid, evtl. noch für demnächst zu erstellende Tabellen
                                        {
                                            LogError(aTbl.UpdateLogMode, aTbl, "DataRowState.Added: " + xRow.RowError);
                                        }
                                    }
                                    
                                    
                                    // Ein zu löschender Datensatz, der in der Datenbank bereits nicht mehr vorhanden ist, wird als gelöscht akzeptiert
                                    if (xRow.RowState == DataRowState.Deleted)
                                    {
                                        if (aTbl is AdoTblGuid) // für AdoTblGuid
                                        {
                                            // A deleted row's current values can't be read, so the
                                            // GUID has to come from the Original version. If the
                                            // row is already gone from the database, the delete is
                                            // taken as done and the row is accepted.
                                            if (IsRecordInDB(aTbl._dataTable.TableName, (Guid)xRow["GUID", DataRowVersion.Original]) == false)
                                            {
                                                xRow.AcceptChanges();
                                            }
                                        }
                                    }


                                    // Fehler tritt auf falls was geändert worden ist, was jedoch von jemanden anderen bereits geändert wurde
                                    if (xRow.RowState == DataRowState.Modified)
                                    {
                                        if (aTbl is AdoTblGuid) // für AdoTblGuid
                                        {
                                            // Prüfe ob Datensatz vorhanden. Wenn ja, dann von einem anderen Benutzer geändert, falls nein dann von einem anderen Benutzer gelöscht
                                            if (IsRecordInDB(aTbl._dataTable.TableName, (System.Guid)xRow["GUID"]))
                                            {
                                                if (UpdatingCanNotModify != null) 
                                                {
                                                    UpdateLogMode=aTbl.UpdateLogMode;
                                                    UpdatingCanNotModify(this, aTbl, xRow, false, ref UpdateLogMode);
                                                    LogError(UpdateLogMode, aTbl, Res.Fehler_bei_Datenbank_Update_Der_zu_ändernde_Datensatz_wurde_bereits_von_einem_anderen_Benutzer_geändert_);
                                                }
                                                else
                                                {
                                                    LogError(aTbl.UpdateLogMode, aTbl, Res.Fehler_bei_Datenbank_Update_Der_zu_ändernde_Datensatz_wurde_bereits_von_einem_anderen_Benutzer_geändert_);
                                                }
                                            }
                                            else
                                            {
                                                // von einem anderen Benutzer bereits gelöscht
                                                if (UpdatingCanNotModify != null)
                                                {
                                                    UpdateLogMode = aTbl.UpdateLogMode;
                                                    UpdatingCanNotModify(this, aTbl, xRow, true, ref UpdateLogMode);
                                                    LogError(UpdateLogMode, aTbl, Res.Fehler_bei_Datenbank_Update_Der_zu_ändernde_Datensatz_wurde_von_einem_anderen_Benutzer_gelöscht_);
                                                }
                                                else
                                                {
                                                    LogError(aTbl.UpdateLogMode, aTbl, Res.Fehler_bei_Datenbank_Update_Der_zu_ändernde_Datensatz_wurde_von_einem_anderen_Benutzer_gelöscht_);
                                                }
                                            }

                                        }


                                    }


                                    


                                }
                                BatchCounter++;
                            }

                        } while (dTbl.HasErrors && BatchAusfuehren == true && BatchCounter <= 10 );


                        // This unhooks the handler added above. If Update throws, the catch blocks
                        // skip this line and the handler stays on the adapter, but the adapter is
                        // disposed by the callers right after.
                        aAdapter.RowUpdated -= new SqlRowUpdatedEventHandler(OnRowUpdated);
 
                        if (DatenbankInhalteGeändert == true)
                        {
                            if (UpdatingChangedTableData != null)
                            {
                                UpdatingChangedTableData(this, aTbl);
                            }
                        }

                        // The result is true only if every row error was cleared, either by a
                        // retry or by accepting a delete that was already done.
                        return (!dTbl.HasErrors);
                    }
                    else
                    {
                        aAdapter.RowUpdated += new SqlRowUpdatedEventHandler(OnRowUpdated);
                        // In single-user mode the whole DataSet table is written at once. Any
                        // conflict throws and ends up in the catch blocks, which return false.
                        rowsAffected = aAdapter.Update(dset, aTbl._dataTable.TableName);
                        aAdapter.RowUpdated -= new SqlRowUpdatedEventHandler(OnRowUpdated);
                    }
                    return true;
                }
            }
            catch (DBConcurrencyException exc)
            {
                ExceptionHandler(exc);
                return false;
            }
            catch (Exception exc)
            {
                ExceptionHandler(exc);
                return false;
            }
        }

        protected override bool Update(AdoTbl aTbl, object aAdapter)
        {
            if (aAdapter is SqlDataAdapter)
            {
                return Update(aTbl, (SqlDataAdapter)aAdapter);
            }
            else
            {
                throw new ProgrammersException("aAdapter ist nicht vom Typ SqlDataAdapter.");
            }
        }
        public override bool _Update(AdoTbl aTbl)
        {
            try
            {
                using (SqlDataAdapter adapter = new SqlDataAdapter(GenerateSelectCommandTextFromTbl(aTbl), Con))
                {
                    return Update(aTbl, adapter);
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler(exc);
                return false;
            }
        }

        public override bool _Update(AdoTbl aTbl, string aColumnName)
        {
            try
            {
                SqlDataAdapter adapter;
                // When only the key column is requested, the select leaves out a second column.
                if (aColumnName == aTbl.MDB_IdGuid)
                {
                    adapter = new SqlDataAdapter(string.Format("SELECT [{0}] FROM [{1}]", aTbl.MDB_IdGuid, aTbl._dataTable.TableName), Con);
                    try
                    {
                        return Update(aTbl, adapter);
                    }
                    finally
                    {
                        adapter.Dispose();
                    }
                }
                adapter = new SqlDataAdapter(string.Format("SELECT [{0}],[{1}] FROM [{2}]", aTbl.MDB_IdGuid, aColumnName, aTbl._dataTable.TableName), Con);
                try
                {
                    return Update(aTbl, adapter);
                }
                finally
                {
                    adapter.Dispose();
                }
                
            }
            catch (Exception exc)
            {
                ExceptionHandler(exc);
                return false;
            }
        }

        #endregion

        #region UpdateSchema mit Updatemöglichkeiten für die Tabelleninhalte

        public override bool _UpdateSchema(DataTable aTbl)
        {
            bool Compacted = false;
            DataTable schemaTbl;
            
            try
            {
                using (new SqlOpenDatabaseAgain(this))
                {
                    // The schema rows are read once before the loop. A retry after a failure
                    // compares against this old snapshot, not against the columns just dropped or
                    // added.
                    schemaTbl = con.GetSchema("COLUMNS", new string[] { null, null, aTbl.TableName });

                    while (true)
                    {
                        try
                        {
                            foreach (DataRow schemaRow in schemaTbl.Rows)
                            {
                                // Löschen von Columns, die die Tabelle im echten Schema der Datenbank nicht hat
                                bool ColumnFounded = false;
                                foreach (DataColumn col in aTbl.Columns)
                                {
                                    if (schemaRow["COLUMN_NAME"].ToString() == col.ColumnName)
                                    {
                                        ColumnFounded = true;
                                        break;
                                    }
                                }

                                if (!ColumnFounded)
                                {
                                    // Default-Constraint löschen
                                    if (!Convert.IsDBNull(schemaRow[5]))
                                    {
                                        string constraintName = this.GetConstraintName(aTbl.TableName, schemaRow["COLUMN_NAME"].ToString());
                                        ExecuteNonQuerySqlCommand(String.Format(@"ALTER TABLE [{0}] DROP CONSTRAINT [{1}]"
                                            , aTbl.TableName
                                            , constraintName));
                                    }
                                    ExecuteNonQuerySqlCommand(String.Format(@"ALTER TABLE [{0}] DROP COLUMN [{1}]"
                                        , aTbl.TableName
                                        , schemaRow["COLUMN_NAME"].ToString()));
                                }
                            }

                            // Hinzufügen von Columns, die die Tabelle im echten Schema nicht hat
                            foreach (DataColumn col in aTbl.Columns)
                            {
                                bool ColumnFounded = false;
                                foreach (DataRow schemaRow in schemaTbl.Rows)
                                {
                                    if (col.ColumnName == schemaRow["COLUMN_NAME"].ToString())
                                    {
                                        ColumnFounded = true;
                                        break;
                                    }
                                }
                        
                                if (!ColumnFounded)
                                {
                                    string sqlType = DataTypeToSqlTypeString(col.DataType);
                                    ExecuteNonQuerySqlCommand(string.Format(@"ALTER TABLE [{0}] ADD [{1}] {2}", aTbl.TableName, col.ColumnName, sqlType));
                                }
                            }
                            return true;
                        }
                        catch (SqlException catchException)
                        {
                            // Only the first SqlException with this error code leads to one more
                            // pass through the loop; Compacted stops a second retry. A second such
                            // error, or any other one, goes to ExceptionHandler.
                            if ((catchException.ErrorCode == -2147467259) && (Compacted == false))
                            {
                                Compacted = true;
                                UP.DbgView("Ado._OleDbUpdateSchema: {0}; -> CompactDatabase gestartet.", catchException.Message);
                                continue;
                            }

                            ExceptionHandler(catchException);
                            return false;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler(exc);
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Diese Methode muss für jede Database angepast werden, da die entsprechenden Ado.Net-Klassen voneinander unabhänig sind.
        /// </summary>
        protected override object FillDataset(string aTableName)
        {
            // The adapter is returned to the caller for later updates and so is not disposed here.
            SqlDataAdapter Adapter = new SqlDataAdapter(string.Format("SELECT * FROM [{0}]", aTableName), Con);
            
            // zuerst das DataSet bereinigen
            if (dset.Tables[aTableName] != null)
            {
                dset.Tables.Remove(dset.Tables[aTableName]);
            }

            // Primary Key und andere Constraints werden hinzugefügt
            DataTable[] NotUsed = Adapter.FillSchema(dset, SchemaType.Mapped, aTableName);

            // Daten werden eingefügt
            int Ret = Adapter.Fill(dset, aTableName);
            return Adapter;
        }

        /// <summary>
        /// Ersetzt den Inhalt der gesamten Tabelle
        /// unter der Annahme, dass die Tabelle bzw. die Anzahl der zu ersetzenden Einträge nicht allzu groß ist
        /// Funktioniert nur für Tabellen mit GUID-Nummer
        /// </summary>
        /// <param name="aTableName">Tabellenname</param>
        /// <param name="aSrc">Datenbankquelle</param>
        public bool AppendAndReplace(string aTableName, Sql aSrc)
        {
            if (aSrc.CheckForTable(aTableName))
            {
                AdoTblGuid SrcTbl = null;
                AdoTblGuid DstTbl = null;
                bool SrcWasOpen = false;
                bool DstWasOpen = false;

                try
                {
                    SrcTbl = aSrc.GetOrOpenTableGuid(aTableName, out SrcWasOpen);
                    DstTbl = this.GetOrOpenTableGuid(aTableName, out DstWasOpen);

                    DstTbl.AppendAndReplace(SrcTbl);
                    return true;
                }
                finally
                {
                    // Only tables opened by this call are closed. Tables the caller already had
                    // open stay open.
                    if (SrcWasOpen) aSrc.CloseTable(ref SrcTbl);
                    if (DstWasOpen) CloseTable(ref DstTbl);
                }
            }
            else return false;
        }

        /// <summary>
        /// Fügt einer GUID-Tabelle die Inhalte hinzu, erfordert, dass bisher in dieser Tabelle alle Column-Strings leer sind
        /// </summary>
        /// <param name="aSrc">Datenbankquelle</param>
        public bool Append(string aTableName, string aColumnNameWithStrings, Sql aSrc)
        {
            if (aSrc.CheckForTable(aTableName))
            {
                AdoTblGuid SrcTbl = null;
                AdoTblGuid DstTbl = null;
                bool SrcWasOpen = false;
                bool DstWasOpen = false;

                try
                {
                    SrcTbl = aSrc.GetOrOpenTableGuid(aTableName, out SrcWasOpen);
                    DstTbl = this.GetOrOpenTableGuid(aTableName, out DstWasOpen);

                    DstTbl.Append(SrcTbl, aColumnNameWithStrings);
                    return true;
                }
                finally
                {
                    if (SrcWasOpen) aSrc.CloseTable(ref SrcTbl);
                    if (DstWasOpen) CloseTable(ref DstTbl);
                }
            }
            else return false;
        }

        /// <summary>
        /// Fügt einer GUID-Tabelle Inhalte von einer ID-Tabelle hinzu; erfordert, dass bisher in dieser Tabelle alle Column-Strings leer sind
        /// </summary>
        /// <param name="aSrc">Datenbankquelle</param>
        public bool Append(string aTableName, string aColumnNameWithStrings, Jet aSrc)
        {
            if (aSrc.CheckForTable(aTableName))
            {
                AdoTblID SrcTbl = null;
                AdoTblGuid DstTbl = null;
                bool SrcWasOpen = false;
                bool DstWasOpen = false;

                try
                {
                    SrcTbl = aSrc.GetOrOpenTableID(aTableName, out SrcWasOpen);
                    DstTbl = this.GetOrOpenTableGuid(aTableName, out DstWasOpen);

                    DstTbl.Append(SrcTbl, aColumnNameWithStrings);
                    return true;
                }
                finally
                {
                    if (SrcWasOpen) aSrc.CloseTable(ref SrcTbl);
                    if (DstWasOpen) CloseTable(ref DstTbl);
                }
            }
            else return false;
        }

        /// <summary>
        /// Primary Key auf Column GUID wird gesetzt wenn nicht vorhanden
        /// </summary>
        /// <param name="aTableName">Tabellenname</param>
        public bool SetGuidPrimaryKey(string aTableName)
        {
            DataTable Tmp = SP_PKeys(aTableName);
            if (Tmp == null || Tmp.Rows.Count==0)
            {
                try
                {
                    // The constraint name follows the pattern PK_<table>_GUID, so the same table
                    // always gets the same constraint name.
                    ExecuteNonQuerySqlCommand(string.Format("ALTER TABLE [{0}] ADD CONSTRAINT [PK_{0}_GUID] PRIMARY KEY CLUSTERED (GUID)", aTableName));
                    return true;
                }
                catch(Exception Exc)
                {
                    ExceptionHandler(Exc);
                    return false;
                }
            }
            else return true;
        }

        /// <summary>
        /// Primary Key auf Column ID wird gesetzt wenn nicht vorhanden
        /// </summary>
        /// <param name="aTableName">Tabellenname</param>
        public bool SetIdPrimaryKey(string aTableName)
        {
            DataTable Tmp = SP_PKeys(aTableName);
            if (Tmp == null || Tmp.Rows.Count == 0)
            {
                try
                {
                    ExecuteNonQuerySqlCommand(string.Format("ALTER TABLE [{0}] ADD CONSTRAINT [PK_{0}_ID] PRIMARY KEY CLUSTERED (ID)", aTableName));
                    return true;
                }
                catch (Exception Exc)
                {
                    ExceptionHandler(Exc);
                    return false;
                }
            }
            else return true;
        }


        /// <summary>
        /// Ändert den Type der Column
        /// NewDataType
        /// </summary>
        /// <param name="aTableName">Tabellenname</param>
        /// <param name="aColumnName">columnname</param>
        /// <param name="aNewDataTyp">Datentyp</param>
        public bool ChangeColumnDataType(string aTableName, string aColumnName, Type aNewDataTyp)
        {
            try
            {
                Type OldDataType = GetColumnType(aTableName, aColumnName);

                if ((OldDataType != null) && (OldDataType != aNewDataTyp))
                {
                    // Going from string to bit passes through int first. The SQL Server conversion
                    // from int to bit then maps nonzero values to 1.
                    if ((OldDataType == typeof(string)) && (aNewDataTyp == typeof(bool)))
                    {
                        // Convert Column to INT, to convert strings to empty strings
                        ExecuteNonQuerySqlCommand(string.Format(@"ALTER TABLE [{0}] ALTER COLUMN [{1}] {2}", aTableName, aColumnName, DataTypeToSqlTypeString(typeof(Int32))));
                    }

                    try
                    {
                        CLogFile.StdLogFile("ChangeColumnDataType: Table={0}, Column={1}, OldType={2}, NewType={3}", aTableName, aColumnName, OldDataType.ToString(), aNewDataTyp.ToString());
                    }
                    catch { }

                    ExecuteNonQuerySqlCommand(string.Format(@"ALTER TABLE [{0}] ALTER COLUMN [{1}] {2}", aTableName, aColumnName, DataTypeToSqlTypeString(aNewDataTyp)));
                }

                return true;
            }
            catch(Exception Exc)
            {
                ExceptionHandler(Exc);
                return false;
            }
        }


        /// <summary>
        /// Ändert den Columnnamen in einer Tabelle
        /// </summary>
        public override bool RenameColumn(string aTableName, string aOldColumnName, string aNewColumnName)
        {
            try
            {
                if (aOldColumnName != aNewColumnName)
                {
                    if (CheckForColumn(aTableName, aOldColumnName))
                    {
                        // sp_rename takes 'table.column' as one string. Each part is escaped
                        // separately.
                        ExecuteNonQuerySqlCommand(String.Format(@"EXEC sp_rename '{0}.{1}', '{2}', 'COLUMN'"
                            , EscapeQuotes(aTableName)
                            , EscapeQuotes(aOldColumnName)
                            , EscapeQuotes(aNewColumnName)));
                    }
                }
                return true;
            }
            catch (Exception exc)
            {
                ExceptionHandler(exc);
                return false;
            }
        }
    }
    #endregion
}
