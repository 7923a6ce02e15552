/*
 * Prepares and upgrades the application's SQLite database file. CreateEmptyIfNotExist copies a
 * template database from the assembly's files folder when the target is missing, and runs the Init
 * script whenever the settings record cannot be read. CheckVersionAndUpdate then follows the chain
 * of embedded migration scripts from the stored version to the highest target version, all inside
 * one transaction. Migrations are found by scanning resource keys, and ShrinkDatabase compacts the
 * file with VACUUM outside any transaction.
 */
using RENBERA.PDFSignerPlus.Properties;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.SQLiteDatabase.Layer;
using RENBERA.SQLiteDatabase.Layer.BO;
using nsoftware.SecureBlackbox;
using SimpleInjector;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using Resource = RENBERA.SQLiteDatabase.Properties.Resource;

namespace RENBERA.PDFSignerPlus.Classes.Other {
    static class SQLiteDBManipulator {
        static readonly string _emptyDBFile = Shared.Helpers.FileHelper.Get_FilePath_AssemblyRoot(@"files\LTVCoreDB.db");

        public static void CreateEmptyIfNotExist(string fileName) {
            bool is_DB_Exist = File.Exists(fileName);
            // A missing file counts as empty, so a freshly copied template also gets the Init
            // script.
            bool is_DB_IsEmpty = is_DB_Exist ? IsDatabaseEmpty(fileName) : true;
            //Pokud neexistuje tak vytvoříme nov'o
            if(is_DB_Exist == false) {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                File.Copy(_emptyDBFile, fileName, true);
            }

            if(is_DB_IsEmpty) CreateInitTables(fileName);
        }

        public static void CheckVersionAndUpdate(string fileName) {
            MigrationSource[] migrace = Get_Migrations();
            //Pokud nejsou k dispozici migrace - tak nic.
            if(migrace.Length == 0)
                return;

            // ToDictionary throws ArgumentException if two migrations start from the same version,
            // so each version can have only one next step.
            Dictionary<int, MigrationSource> migrationFromMap = migrace.ToDictionary(x => x.VersionFrom, x => x);

            // Every step runs in one transaction that is committed only at the end, so a failing
            // script or a broken chain throws before Commit.
            using(DBContext db = SQLiteContextFactory.Create_ByFileDb_WithTransaction(fileName, 10, IsolationLevel.ReadCommitted, true)) {
                var databaseSetting = DatabaseSettingsBO.Get(db, db.Trans);
                    
                int currentVersion = databaseSetting.Version;
                // Example: with migrations 1→2 and 2→3 and a database at version 1, both scripts
                // run and the loop stops at 3. A database already at 3 skips the loop.
                while(migrationFromMap.ContainsKey(currentVersion)) {
                    MigrationSource migrace_Current = migrationFromMap[currentVersion];
                    try {
                        string sql = Resource.ResourceManager.GetString(migrace_Current.Key);
                        db.RunScript(sql, db.Trans);

                        // The version is updated in the same transaction right after each script,
                        // so it always matches the scripts that have been applied.
                        DatabaseSettingsBO.Set_Version(db, migrace_Current.VersionTo, db.Trans);
                        currentVersion = migrace_Current.VersionTo;
                    }
                    catch(Exception ex) {
                        throw new Exception("Apply migration \"" + migrace_Current.Key + "\" fail.", ex);
                    }
                }

                //Check chain
                int maxVersion = migrace.Max(x => x.VersionTo);
                // Example: with the highest target at 3 and the database stuck at 5 or at an
                // unlinked 2, the loop ends early and this check throws.
                if(currentVersion != maxVersion)
                    throw new Exception(string.Format("Migrations are broken. for \"{0}\" not exist next migration. Latest is \"{1}\"", currentVersion, maxVersion));

                db.Trans.Commit();
            }
        }

        public static void ShrinkDatabase(string fileName) {
            using(DBContext db = SQLiteContextFactory.Create_ByFileDb(fileName, 20, true)) {
                //V rámci sqlite nelze zavolat vacuum v transakci
                db.RunScript_NoTransaction("VACUUM");
            }
        }

        static void CreateInitTables(string fileName) {
            using(DBContext db = SQLiteContextFactory.Create_ByFileDb(fileName, 20, true)) {
                db.RunScript(RENBERA.SQLiteDatabase.Properties.Resource.Init);
            }
        }

        /// <summary>
        /// Any exception while opening the file or reading the settings is logged and counts as
        /// empty, which makes the caller run the Init script.
        /// </summary>
        static bool IsDatabaseEmpty(string fileName) {
            try {
                using(DBContext db = SQLiteContextFactory.Create_ByFileDb(fileName, 10, true)) {
                    DatabaseSettingsBO.Get(db, null);
                }
                return false;
            }
            catch(Exception ex) {
                LogGlobal.Get().LogError(ex.Message, ex);
                return true;
            }

        }

        /// <summary>
        /// One upgrade step: the resource key of its SQL script and the version it moves from and
        /// to.
        /// </summary>
        class MigrationSource {
            public string Key;
            public int VersionFrom;
            public int VersionTo;

            public MigrationSource(string key, int versionFrom, int versionTo) {
                Key = key;
                VersionFrom = versionFrom;
                VersionTo = versionTo;
            }
        }

        static MigrationSource[] Get_Migrations() {
            List<MigrationSource> list = new List<MigrationSource>();

            // Uses the invariant-culture resource set and creates or loads it if needed, falling
            // back to parent cultures.
            var resourceSet = RENBERA.SQLiteDatabase.Properties.Resource.ResourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, true);
            var enumerator = resourceSet.GetEnumerator();
            while(enumerator.MoveNext()) {
                object keyObj = enumerator.Key;
                string key = keyObj.ToString();
                // A key such as "Migrace_3_4" gives VersionFrom 3 and VersionTo 4. A key with
                // fewer than three parts or non-numeric parts makes this method throw.
                if(key.StartsWith("Migrace")) {
                    string[] keySplit = key.Split('_');
                    int versionFrom = int.Parse(keySplit[1]);
                    int versionTo = int.Parse(keySplit[2]);
                    list.Add(new MigrationSource(key, versionFrom, versionTo));
                }
            }

            return list.ToArray();
        }
    }

}
