/*
 * Reads and updates the database settings record, including its Version value. An EntityInfo is
 * built once to supply the table and column names. Get maps the first row into a
 * DatabaseSettingsVO, and Set_Version writes a new version number.
 */
using Dapper;
using RENBERA.SQLiteDatabase.Entity;
using RENBERA.SQLiteDatabase.Helpers;
using RENBERA.SQLiteDatabase.Helpers.DapperHelpers;
using RENBERA.SQLiteDatabase.Layer.VO.DatabaseSettingsVOs;
using System.Collections.Generic;
using System.Data;

namespace RENBERA.SQLiteDatabase.Layer.BO
{
    public static class DatabaseSettingsBO
    {
        private static EntityInfo<DatabaseSettingsEntity> _eiDatabaseSettings;

        static DatabaseSettingsBO()
        {
            _eiDatabaseSettings = EntityInfo<DatabaseSettingsEntity>.Create();
        }

        #region SELECT
        /// <summary>
        /// There should be ONLY one - DatabaseSettings record in the database
        /// </summary>
        public static DatabaseSettingsVO Get(DBContext db, IDbTransaction trans = null)
        {
            var query = CRUDHelper.GetQuery_SelectAll(_eiDatabaseSettings.GetTableName());
            // Takes the first row of an unfiltered select, which matches the single-record rule
            // stated above. An empty table returns null.
            var obj = db.db.QueryFirstOrDefault(query, transaction: trans);

            if (obj == null)
                return null;

            var entity = _eiDatabaseSettings.FillFrom_DapperDynamic(new DatabaseSettingsEntity(), obj);
            return new DatabaseSettingsVO(entity);
        }
        #endregion

        public static void Set_Version(DBContext db, int version, IDbTransaction trans = null)
        {
            var c_Version = _eiDatabaseSettings.Get_CollumnName(x => x.Version);
            // There is no WHERE clause, so every row in the table gets the new version. With the
            // single settings record, that means only that one row changes.
            var queryUpdateVersion = $"UPDATE [{_eiDatabaseSettings.GetTableName()}] SET [{c_Version}] = @{c_Version}";

            var parameters = new List<KeyValuePair<string, object>>();
            parameters.Add(new KeyValuePair<string, object>(c_Version, version));

            db.db.Query(queryUpdateVersion, parameters, trans);
        }
    }
}
