/*
 * Keeps a SqlConnection open across a scope and enlists typed table adapters in a shared
 * SqlTransaction through reflection. SqlOpenDatabaseAgain opens the connection of an Sql object
 * only if it was closed, and on Dispose closes it only in that case, so nested scopes leave an
 * already open connection alone. TableAdapterHelper reads and writes the adapters' non-public
 * Connection, CommandCollection and Adapter properties. BeginTransaction opens the adapter's
 * connection, starts a transaction on it and hands it to SetTransaction, which puts it on the
 * commands.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data;
using System.Data.Odbc;
using System.Windows.Controls.Primitives;



namespace Common
{
    /// <summary>
    /// Nur solange diese Klasse im Lebenszyklus ist, wird vermieden, dass die
    ///  Datenbank geöffnet und geschlossen wird
    /// </summary>
    public class SqlOpenDatabaseAgain : IDisposable
    {
        private SqlConnection Con;
        /// <summary>
        /// True when the connection was already open at construction; Dispose then leaves it open
        /// for whoever opened it.
        /// </summary>
        private bool WasOpen;

        public SqlOpenDatabaseAgain(Sql aSql)
        {
            Con = aSql.Con;
            if (Con.State == ConnectionState.Closed)
            {
                Con.Open();
                WasOpen = false;
            }
            else
                WasOpen = true;
        }
        /// <summary>
        /// Closes only a connection this instance opened itself, so a using block restores the
        /// state the connection had before.
        /// </summary>
        public void Dispose()
        {
            if (!WasOpen)
                Con.Close();
        }
    }
    public class TableAdapterHelper
    {
        /// <summary>
        /// Defaults to ReadUncommitted, so reads inside the transaction can see uncommitted changes
        /// of other transactions.
        /// </summary>
        public static SqlTransaction BeginTransaction(object tableAdapter)
        {
            return BeginTransaction(tableAdapter, IsolationLevel.ReadUncommitted);
        }

        public static SqlTransaction BeginTransaction(object tableAdapter, IsolationLevel isolationLevel)
        {
            SqlConnection connection = GetConnection(tableAdapter);
            // A closed connection is opened because SqlConnection.BeginTransaction needs an open
            // one; this helper does not close it again, so the caller ends the transaction and
            // closes the connection.
            if (connection.State == ConnectionState.Closed) connection.Open();
            SqlTransaction transaction = connection.BeginTransaction(isolationLevel);
            // The adapter's commands must carry the transaction, since SqlClient rejects a command
            // on a connection with a pending local transaction when the command's Transaction is
            // not set.
            SetTransaction(tableAdapter, transaction);
            return transaction;
        }

        /// <summary>
        /// The adapter type must declare a non-public instance property named Connection that holds
        /// a SqlConnection; otherwise the lookup or the cast fails.
        /// </summary>
        private static SqlConnection GetConnection(object tableAdapter)
        {
            Type tableAdapterType = tableAdapter.GetType();
            System.Reflection.PropertyInfo connectionProperty = tableAdapterType.GetProperty(
                "Connection",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            return (SqlConnection)connectionProperty.GetValue(
                tableAdapter, null);
        }

        /// <summary>
        /// Write side of GetConnection, using the same non-public Connection property.
        /// </summary>
        private static void SetConnection(object tableAdapter, SqlConnection connection)
        {
            Type tableAdapterType = tableAdapter.GetType();
            System.Reflection.PropertyInfo connectionProperty = tableAdapterType.GetProperty(
                "Connection",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            connectionProperty.SetValue(tableAdapter, connection, null);
        }

        /// <summary>
        /// Sets the transaction on every command in the non-public "CommandCollection" and on the
        /// insert, update and delete commands of the non-public "Adapter", then points the adapter
        /// at the transaction's connection, so commands and connection always match.
        /// </summary>
        public static void SetTransaction(object tableAdapter, SqlTransaction transaction)
        {
            Type tableAdapterType = tableAdapter.GetType();
            System.Reflection.PropertyInfo commandCollectionPropery = tableAdapterType.GetProperty(
                "CommandCollection",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            SqlCommand[] commandCollection = (SqlCommand[])commandCollectionPropery.GetValue(
                tableAdapter, null);
            foreach (SqlCommand command in commandCollection)
            {
                command.Transaction = transaction;
            }
            SqlDataAdapter adapter = (SqlDataAdapter)tableAdapterType.GetProperty(
                "Adapter",
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(
                tableAdapter, null);
            // Any of these three commands may be null and is then skipped.
            foreach (SqlCommand command in new[] { adapter.InsertCommand, adapter.UpdateCommand, adapter.DeleteCommand })
            {
                if (command != null) command.Transaction = transaction;
            }
            // A transaction begun on another adapter's connection can be passed here, letting
            // several adapters work inside one transaction.
            SetConnection(tableAdapter, transaction.Connection);
        }
    }
}
