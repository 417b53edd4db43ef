/*
 * Static readers that take a value from a DataRow by column name and fall back to a default
 * instead of throwing. GetObject catches any exception from the indexer, such as an unknown
 * column. The typed getters accept the value only if its boxed type matches exactly, so DBNull or
 * a differently typed column also gives the default.
 */
using System;
using System.Data;

namespace Common
{
    public static class DataRowHelper
    {
        public static object GetObject(DataRow aDataRow, string aColumnName, object aDefault = null)
        {
            try
            {
                return aDataRow[aColumnName];
            }
            catch
            {
                return aDefault;
            }
        }

        public static string GetString(DataRow aDataRow, string aColumnName, string aDefault = "")
        {
            var val = GetObject(aDataRow, aColumnName, aDefault);

            // DBNull and any non-string value give aDefault.
            return (val is string) ? (string)val : aDefault;
        }

        public static DateTime GetDateTime(DataRow aDataRow, string aColumnName, DateTime aDefault)
        {
            var val = GetObject(aDataRow, aColumnName, aDefault);
            return (val is DateTime) ? (DateTime)val : aDefault;
        }

        public static DateTime GetDateTime(DataRow aDataRow, string aColumnName)
        {
            return GetDateTime(aDataRow, aColumnName, DateTime.MinValue);
        }

        public static Guid GetGuid(DataRow aDataRow, string aColumnName, Guid aDefault)
        {
            var val = GetObject(aDataRow, aColumnName, aDefault);
            return (val is Guid) ? (Guid)val : aDefault;
        }

        public static Guid GetGuid(DataRow aDataRow, string aColumnName)
        {
            return GetGuid(aDataRow, aColumnName, Guid.Empty);
        }

        public static Guid GetGuid(DataRow aDataRow)
        {
            return GetGuid(aDataRow, AdoTblGuid.MDB_GUID, Guid.Empty);
        }

        public static int GetInt(DataRow aDataRow, string aColumnName, int aDefault = 0)
        {
            var val = GetObject(aDataRow, aColumnName, aDefault);
            // Exact type test: a value stored as Int64, e.g. 5L, is not int and yields aDefault.
            return (val is int) ? (int)val : aDefault;
        }

        public static int GetIntIdx(DataRow aDataRow, string aColumnName, int aIndex, int aDefault = 0)
        {
            // Indexed columns are looked up by a name like "X(3)" for column "X" and aIndex 3.
            var val = GetObject(aDataRow, aColumnName + "(" + aIndex + ")", aDefault);
            return (val is int) ? (int)val : aDefault;
        }
        
        public static float GetSingle(DataRow aDataRow, string aColumnName, float aDefault = 0f)
        {
            var val = GetObject(aDataRow, aColumnName, aDefault);
            return (val is float) ? (float)val : aDefault;
        }
    }
}
