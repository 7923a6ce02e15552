/*
 * Static helpers that run the data layer against the local SQLite file named by CONST_FileDb.
 * Insert stores a new task entity. It then builds a second entity with that entity's Id and passes
 * an anonymous projection of it to CRUDHelper.Update. Select reads the OutputFolder column through
 * a DBContext and fills entities with FillFrom_DapperDynamic.
 */
using Dapper;
using RENBERA.Shared.Helpers;
using RENBERA.SQLiteDatabase.Entity;
using RENBERA.SQLiteDatabase.Helpers;
using RENBERA.SQLiteDatabase.Layer;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace RENBERA.SQLiteDatabase
{
    public static class TestInternal
    {
        public const string CONST_FileDb = "LVTCoreDB.db";

        public static void Insert()
        {
            System.Data.SQLite.SQLiteConnection db = new System.Data.SQLite.SQLiteConnection("Data Source=" + CONST_FileDb + ";Version=3;");

            // Subscribes to the static Changed event, so events from every SQLiteConnection in the
            // process are traced. Each call to Insert adds one more subscription.
            System.Data.SQLite.SQLiteConnection.Changed += SQLiteConnection_Changed;

            using (var cn = db)
            {
                var row = cn.Query($"SELECT * FROM [{ArchivationTaskEntity.CONST_TableName}];");

                var at = new ArchivationTaskEntity();
                at.Title = "Ahoj";
                at.SignBeforeArchivation_ProfileId = "";

                var eiArchivationTask = Helpers.DapperHelpers.EntityInfo<ArchivationTaskEntity>.Create();

                Helpers.DapperHelpers.CRUDHelper.Insert(cn, eiArchivationTask, at);

                // The second entity takes at.Id as it stands after the Insert call, so the update
                // targets that Id.
                var at2 = new ArchivationTaskEntity
                {
                    Title = "Neco jineho",
                    IsActive = 1,
                    OutputFolder = "output",
                    InputFolder = "input",
                    Id = at.Id
                };

                // Only these five members go into the anonymous object that Update receives.
                var at2o = at2.ToAnonymeObject(x => new
                {
                    x.Id,
                    x.Title,
                    x.OutputFolder,
                    x.IsActive,
                    x.InputFolder,
                });

                Helpers.DapperHelpers.CRUDHelper.Update(cn, eiArchivationTask, at2o);
            }
        }

        public static void Select(DBContext db)
        {
            var eiArchivationTask = Helpers.DapperHelpers.EntityInfo<ArchivationTaskEntity>.Create();
            // The column name comes from the property expression, so the SELECT follows the
            // property's name.
            var propertyInfo = ReflexionHelper.GetPropertyInfo<ArchivationTaskEntity, string>(x => x.OutputFolder);

            // Only that one column is selected, so the database supplies no other value to the
            // filled entities.
            var row = db.db.Query($"SELECT {propertyInfo.Name} FROM [{ArchivationTaskEntity.CONST_TableName}];");

            List<ArchivationTaskEntity> list = new List<ArchivationTaskEntity>();

            foreach (var item in row)
            {
                list.Add(eiArchivationTask.FillFrom_DapperDynamic(new ArchivationTaskEntity(), item));
            }
        }

        /// <summary>
        /// Writes the text of each connection event to Trace.
        /// </summary>
        private static void SQLiteConnection_Changed(object sender, System.Data.SQLite.ConnectionEventArgs e)
        {
            Trace.WriteLine(e.Text);
        }
    }
}
