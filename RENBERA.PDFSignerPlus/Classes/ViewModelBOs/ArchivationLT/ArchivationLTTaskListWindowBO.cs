/*
 * Database operations behind the archivation task list window: listing tasks, switching their
 * active flag, creating and deleting them, and checking for unfinished file processing. Every call
 * opens its own context and read-committed transaction, and all of them except
 * AreAnyFilesProcessingNotDone commit it.
 */
using RENBERA.PDFSignerPlus.Classes.Other;
using RENBERA.PDFSignerPlus.ViewModel.Windows.ArchivationLT;
using RENBERA.SQLiteDatabase;
using RENBERA.SQLiteDatabase.Layer;
using RENBERA.SQLiteDatabase.Layer.BO;
using RENBERA.SQLiteDatabase.Layer.VO.ArchivationTasks;
using System;
using System.Collections.Generic;
using System.Data;

namespace RENBERA.PDFSignerPlus.Classes.ViewModelBOs.ArchivationLT
{
    static class ArchivationLTTaskListWindowBO
    {
        public static List<ArchivationLTTaskListWindow_ViewModel.ALTTaskListItem> LoadTasks()
        {
            List<ArchivationLTTaskListWindow_ViewModel.ALTTaskListItem> ret = new List<ArchivationLTTaskListWindow_ViewModel.ALTTaskListItem>();

            using (DBContext dbContext = SQLiteContextFactory.Create(true))
            using (IDbTransaction tran = dbContext.db.BeginTransaction(IsolationLevel.ReadCommitted))
            {
                foreach (ArchivationTaskVO taskDb in ArchivationTaskBO.GetAll(dbContext, tran))
                {
                    ArchivationLTTaskListWindow_ViewModel.ALTTaskListItem item = new ArchivationLTTaskListWindow_ViewModel.ALTTaskListItem();
                    item.ALTTaskId = taskDb.Id;
                    item.Name = taskDb.Title;
                    item.IsActiveALTTask.Value = taskDb.IsActive;
                    // Every listed task may be deleted and switched on or off.
                    item.AllowDelete = true;
                    item.AllowActiveChange = true;
                    ret.Add(item);
                }

                tran.Commit();
            }

            return ret;
        }

        public static void ATask_SetActive(long id, bool active)
        {
            using (DBContext dbContext = SQLiteContextFactory.Create(true))
            using (IDbTransaction tran = dbContext.db.BeginTransaction(IsolationLevel.ReadCommitted))
            {
                ArchivationTaskBO.Set_Active(dbContext, id, active, tran);
                tran.Commit();
            }
        }

        public static Int64 CreateNewATask()
        {
            using (DBContext dbContext = SQLiteContextFactory.Create(true))
            using (IDbTransaction tran = dbContext.db.BeginTransaction(IsolationLevel.ReadCommitted))
            {
                ArchivationTaskVO task = new ArchivationTaskVO();
                task.CreateDateUtc = DateTime.UtcNow;
                // A new task gets only a UTC creation time and this default title. The caller
                // receives the id returned by Insert.
                task.Title = "Nová archivační úloha";
                Int64 ret = ArchivationTaskBO.Insert(dbContext, task, tran);
                tran.Commit();
                return ret;
            }
        }

        public static bool AreAnyFilesProcessingNotDone(long aTaskId)
        {
            using (DBContext dbContext = SQLiteContextFactory.CreateWithTransact(IsolationLevel.ReadCommitted))
            {
                // Negates the BO result, so true means the BO does not report all of the task's
                // processing files as done.
                return !FileProcessingBO.AreAllProcessingFilesDone(dbContext, aTaskId, dbContext.Trans);
            }
        }

        public static void DeleteATask(long id)
        {
            using (DBContext dbContext = SQLiteContextFactory.CreateWithTransact(IsolationLevel.ReadCommitted))
            {
                // Children are removed before their parents: each processing's log rows, then the
                // processing row, then the task itself. All of this happens in one transaction
                // that is committed once, so nothing is committed if any delete throws.
                foreach (var item in FileProcessingBO.GetAll(dbContext, id, dbContext.Trans))  //each all processings
                {
                    FileProcessingLogBO.DeleteBy_FileProcessingId(dbContext, item.Id, dbContext.Trans); //delete all logs
                    FileProcessingBO.Delete(dbContext, item.Id, dbContext.Trans); //delete proccessing
                }
                ArchivationTaskBO.Delete(dbContext, id, dbContext.Trans); //delete aTask
                dbContext.Trans.Commit();
            }
        }
    }
}
