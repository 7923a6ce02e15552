/*
 * Reads and writes archivation task rows in SQLite through Dapper, converting between the row
 * entity and the ArchivationTaskVO that callers use. A static EntityInfo supplies the table and
 * column names, so queries are built from CRUDHelper templates and not from literal names. Reads
 * map each dynamic Dapper row into a new entity and wrap it in a VO. Writes copy the VO into a new
 * entity before handing it to CRUDHelper. Each method takes an optional transaction so callers can
 * group several calls into one unit.
 */
using Dapper;
using RENBERA.Shared.Helpers;
using RENBERA.SQLiteDatabase.Entity;
using RENBERA.SQLiteDatabase.Helpers;
using RENBERA.SQLiteDatabase.Helpers.DapperHelpers;
using RENBERA.SQLiteDatabase.Layer.VO.ArchivationTasks;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RENBERA.SQLiteDatabase.Layer.BO
{
    public static class ArchivationTaskBO
    {
        /// <summary>
        /// Table and column metadata shared by every method. It is created once in the static
        /// constructor, which runs before any member is first used.
        /// </summary>
        private static EntityInfo<ArchivationTaskEntity> _eiArchivationTask;

        static ArchivationTaskBO()
        {
            _eiArchivationTask = EntityInfo<ArchivationTaskEntity>.Create();
        }

        public static ArchivationTaskVO[] GetAll(DBContext db, IDbTransaction trans = null)
        {
            var query = CRUDHelper.GetQuery_SelectAll(_eiArchivationTask.GetTableName());
            // With no WHERE clause every row comes back, giving one VO per row. An empty table
            // yields an empty array, not null.
            var objs = db.db.Query(query, transaction: trans);

            List<ArchivationTaskVO> vos = new List<ArchivationTaskVO>();
            foreach (var obj in objs)
            {
                var entity = _eiArchivationTask.FillFrom_DapperDynamic(new ArchivationTaskEntity(), obj);

                vos.Add(new ArchivationTaskVO(entity));
            }
            return vos.ToArray();
        }

        public static ArchivationTaskVO Get(DBContext db, long id, IDbTransaction trans = null)
        {
            var collumn = _eiArchivationTask.Get_CollumnName(x => x.Id);
            var parameters = new List<KeyValuePair<string, object>>();
            parameters.Add(new KeyValuePair<string, object>(collumn, id));

            // The column name is also used as the parameter name, so it matches the key added to
            // parameters above.
            var query = CRUDHelper.GetQuery_SelectAll_ByColumn(_eiArchivationTask.GetTableName(), collumn, collumn);
            var obj = db.db.QueryFirstOrDefault(query, parameters, trans);

            // QueryFirstOrDefault gives null when no row has this id, so a missing task returns
            // null instead of throwing.
            if (obj == null)
                return null;

            var entity = _eiArchivationTask.FillFrom_DapperDynamic(new ArchivationTaskEntity(), obj);
            return new ArchivationTaskVO(entity);
        }

        public static long Insert(DBContext db, ArchivationTaskVO data, IDbTransaction trans = null)
        {
            var entity = new ArchivationTaskEntity();
            data.FillTo(entity);

            // The VO date is stored as an ISO 8601 value from Convertors, replacing whatever
            // FillTo put in this property.
            entity.CreateDateUtc = Convertors.DateTimeISO8601(data.CreateDateUtc);

            CRUDHelper.Insert(db.db, _eiArchivationTask, entity, trans);
            // Id is read from the entity after CRUDHelper.Insert, so the returned key relies on
            // that helper writing the new id back into the entity.
            return entity.Id;
        }

        public static void Update(DBContext db, ArchivationTaskVO data, IDbTransaction trans = null)
        {
            var entity = new ArchivationTaskEntity();
            entity.Id = data.Id;
            data.FillTo(entity);

            // Only the columns listed here are written. CreateDateUtc is absent, so an update
            // leaves the stored creation date as it was. A new property must be added to this list
            // to be saved by Update.
            var collumns = new List<string>();
            collumns.Add(_eiArchivationTask.Get_CollumnName(x => x.Title));

            collumns.Add(_eiArchivationTask.Get_CollumnName(x => x.DocumentTimestamp_Enable));
            collumns.Add(_eiArchivationTask.Get_CollumnName(x => x.InputFolder));
            collumns.Add(_eiArchivationTask.Get_CollumnName(x => x.IsActive));
            collumns.Add(_eiArchivationTask.Get_CollumnName(x => x.OutputFolder));
            collumns.Add(_eiArchivationTask.Get_CollumnName(x => x.ErrorFolder));

            collumns.Add(_eiArchivationTask.Get_CollumnName(x => x.SignBeforeArchivation_CertPASS));
            collumns.Add(_eiArchivationTask.Get_CollumnName(x => x.SignBeforeArchivation_Store_CertFingerPrint_SHA256));
            collumns.Add(_eiArchivationTask.Get_CollumnName(x => x.SignBeforeArchivation_CertPath));
            collumns.Add(_eiArchivationTask.Get_CollumnName(x => x.SignBeforeArchivation_Enable));
            collumns.Add(_eiArchivationTask.Get_CollumnName(x => x.SignBeforeArchivation_ProfileId));
            collumns.Add(_eiArchivationTask.Get_CollumnName(x => x.SignBeforeArchivation_UseCertPath));
            collumns.Add(_eiArchivationTask.Get_CollumnName(x => x.SignBeforeArchivation_UseFromCertStore));

            collumns.Add(_eiArchivationTask.Get_CollumnName(x => x.TSPId));

            CRUDHelper.Update(db.db, _eiArchivationTask, entity, collumns, trans);
        }

        #region BY: Update(DBContext db, object data, IDbTransaction trans = null)
        /// <summary>
        /// OBSOLETE
        /// New object can be passed.
        /// This implementation is left for BACKWARD COMPATIBILITY - and should NOT be used.
        /// Use the: void Update(DBContext db, ArchivationTaskVO data, IDbTransaction trans = null)
        ///     FOR VO obejct passed entity (new) object.
        /// </summary>
        public static void Update(DBContext db, object data, IDbTransaction trans = null)
        {
            CRUDHelper.Update(db.db, _eiArchivationTask, data, null, trans);
        }
        #endregion


        public static void Delete(DBContext db, long id, IDbTransaction trans = null)
        {
            var entity = new ArchivationTaskEntity();
            entity.Id = id;
            // Projecting to just Id keys the delete on the id alone, whatever else the entity
            // holds.
            var data = entity.ToAnonymeObject(x => new { x.Id });

            CRUDHelper.Delete(db.db, _eiArchivationTask, data, trans);
        }

        public static void Set_Active(DBContext db, long id, bool active, IDbTransaction trans = null)
        {
            var c_Id = _eiArchivationTask.Get_CollumnName(x => x.Id);
            var c_IsActive = _eiArchivationTask.Get_CollumnName(x => x.IsActive);
            // The flag is bound as the number from BoolToNumber rather than as a bool.
            var db_active = Convertors.BoolToNumber(active);

            var parameters = new List<KeyValuePair<string, object>>();
            parameters.Add(new KeyValuePair<string, object>(c_Id, id));
            parameters.Add(new KeyValuePair<string, object>(c_IsActive, db_active));

            // Builds an UPDATE that sets IsActive on the row matching Id. Each parameter is named
            // after its column, matching the two keys added above.
            var query = CRUDHelper.GetQuery_UpdateColumn(_eiArchivationTask.GetTableName(), c_IsActive, c_IsActive, c_Id, c_Id);
            db.db.Execute(query, parameters, trans);
        }
    }
}
