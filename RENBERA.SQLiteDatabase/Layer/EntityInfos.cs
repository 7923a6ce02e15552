/*
 * Holds one EntityInfo per entity type. The static constructor builds all of them before any
 * property is first read, so code in this assembly reuses them instead of calling Create again.
 */
using RENBERA.SQLiteDatabase.Entity;
using RENBERA.SQLiteDatabase.Helpers.DapperHelpers;

namespace RENBERA.SQLiteDatabase.Layer
{
    static class EntityInfos
    {
        internal static EntityInfo<FileProcessingLogEntity> eiFileProcessingLog { get; private set; }

        internal static EntityInfo<FileProcessingEntity> eiFileProcessing { get; private set; }

        internal static EntityInfo<ArchivationTaskEntity> eiArchivationTask { get; private set; }

        static EntityInfos()
        {
            eiFileProcessingLog = EntityInfo<FileProcessingLogEntity>.Create();
            eiFileProcessing = EntityInfo<FileProcessingEntity>.Create();
            eiArchivationTask = EntityInfo<ArchivationTaskEntity>.Create();
        }
    }
}
