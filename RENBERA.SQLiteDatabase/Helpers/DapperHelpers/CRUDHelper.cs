using Dapper;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RENBERA.SQLiteDatabase.Helpers.DapperHelpers
{
    /// <summary>
    /// Skladani SQL pro jednoduche CRUD operace nad entitou; parametry se jmenuji jako sloupce.
    /// </summary>
    public static class CRUDHelper
    {
        /// <summary>
        /// Names are pasted into the SQL text inside brackets; only values travel as parameters.
        /// </summary>
        public static string GetQuery_SelectAll(string table)
        {
            return $"SELECT * FROM [{table}]";
        }

        /// <summary>
        /// paramName must match a key of the parameter object; the callers here pass the column
        /// name for both.
        /// </summary>
        public static string GetQuery_SelectAll_ByColumn(string table, string column, string paramName)
        {
            return $"SELECT * FROM [{table}] WHERE [{column}]=@{paramName}";
        }

        public static string GetQuery_UpdateColumn(string table, string setColumn, string setParamName, string whereColumn, string whereParamName)
        {
            return $"UPDATE [{table}] SET [{setColumn}]=@{setParamName} WHERE [{whereColumn}]=@{whereParamName}";
        }

        /// <summary>
        /// Vlozi vsechny sloupce krome klice a nastavi entite nove Id.
        /// </summary>
        public static void Insert<T>(IDbConnection db, EntityInfo<T> ei, T entity, IDbTransaction trans = null) where T : class
        {
            var values = ei.Get_CollumnValues(entity);
            values.Remove(ei.Get_KeyCollumnName());

            // For columns A and B this gives INSERT INTO [T] ([A],[B]) VALUES (@A,@B); SELECT
            // last_insert_rowid(); and the scalar read back is the rowid that insert just created.
            string query = $"INSERT INTO [{ei.GetTableName()}] ({string.Join(",", values.Keys.Select(x => $"[{x}]"))}) VALUES ({string.Join(",", values.Keys.Select(x => "@" + x))}); SELECT last_insert_rowid();";
            ei.Set_Key(entity, db.ExecuteScalar<long>(query, values, trans));
        }

        /// <summary>
        /// UPDATE podle Id: zadane sloupce, nebo (columns == null) vsechny vlastnosti data krome klice.
        /// </summary>
        public static void Update<T>(IDbConnection db, EntityInfo<T> ei, object data, IEnumerable<string> columns = null, IDbTransaction trans = null) where T : class
        {
            var values = ei.Get_CollumnValues(data);
            string key = ei.Get_KeyCollumnName();
            // The key is never SET; it only picks the row through WHERE, so data must carry a
            // property for it.
            var setColumns = (columns ?? values.Keys).Where(x => x != key);

            string query = $"UPDATE [{ei.GetTableName()}] SET {string.Join(",", setColumns.Select(x => $"[{x}]=@{x}"))} WHERE [{key}]=@{key}";
            db.Execute(query, values, trans);
        }

        public static void Delete<T>(IDbConnection db, EntityInfo<T> ei, object data, IDbTransaction trans = null) where T : class
        {
            // Every property of data goes along as a parameter, but only the key one is used.
            string key = ei.Get_KeyCollumnName();
            db.Execute($"DELETE FROM [{ei.GetTableName()}] WHERE [{key}]=@{key}", ei.Get_CollumnValues(data), trans);
        }
    }
}
