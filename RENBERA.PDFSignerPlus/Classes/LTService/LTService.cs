/*
 * Runs the long-term archivation pass and offers a few operations on its file records to other
 * callers. Run first purges old finished records. It then removes working-folder files that no
 * record still references, and processes each active task in turn through its own
 * ArchivationTaskService. CancelFile and DeleteOldDoneArchivation try the named mutex without
 * waiting; when it is held elsewhere they return false and do nothing. The working folder path and
 * the sequential clock set up in the static constructor are shared by every task and by
 * cancellation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RENBERA.Shared.Helpers;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.SQLiteDatabase.Layer;
using RENBERA.SQLiteDatabase.Layer.BO;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings;
using RENBERA.PDFSignerPlus.Classes.Other;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES;
using RENBERA.SQLiteDatabase.Layer.VO.ArchivationTasks;
using RENBERA.SQLiteDatabase.Layer.VO.FileProcessingVOs;
using RENBERA.SQLiteDatabase.Layer.VO.FileProcessingLogVOs;
using System.Windows;
using RENBERA.PDFSignerPlus.Classes.Tools;
using System.IO;
using RENBERA.Signing.Logs;

namespace RENBERA.PDFSignerPlus.Classes.LTService
{
    internal class LTService
    {
        /// <summary>
        /// Root folder for temporary copies of files in progress. It is passed to every task config
        /// and is used to resolve TemporalFilename values.
        /// </summary>
        private static string _workingFolder;

        public static string MutexName_LTService;
        static LTService()
        {
            MutexName_LTService = Utils.Other.CreateMutexName(applicationFolderDependency: true, guid: "aff55899-a326-4138-a35d-21bdb95f2cba", separateDBAndLang: true);

            _workingFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), CONST_PathName_WorkingFolder);
            // Creates the folder when it is missing and does nothing when it already exists, so
            // later enumeration of it and copies into it do not fail.
            Directory.CreateDirectory(_workingFolder);

            // One clock for the whole process, so log timestamps written by the tasks and by
            // cancellation all come from the same source.
            _currentDateSequential = new CurrentDateTimeSequential();

        }

        /// <summary>
        /// The compiler removes calls to this method unless DEBUG is defined. When it runs, it
        /// moves the working folder next to the assembly instead of under LocalApplicationData.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private static void Set_DefaultRootProfileFolder()
        {
            _workingFolder = Path.Combine(FileHelper.GetAssemblyPath(), CONST_PathName_WorkingFolder);
        }

        public const string CONST_PathName_WorkingFolder = "Renbera\\PDFSigner+\\LTWorkingFolder";

        public static string WorkingFolder { get => _workingFolder; }

        static CurrentDateTimeSequential _currentDateSequential;

        public LTService()
        {
        }

        public void Run()
        {
            LogServiceLT.Get().LogInfo("Service Long Term Archivation start");

            DeleteOldDone_Executor.Run(new TimeSpan(30, 0, 0, 0));//máximo cada 30 días

            // This runs after the purge above, so files referenced only by just-deleted records
            // are removed too. It runs before the tasks, so the files of records still in progress
            // are kept.
            ClearWorkingFolder_Executor.Run(_workingFolder);

            // An exception in one task is logged with its id and title, and the loop goes on to
            // the next task.
            foreach (var ataskVO in Get_AllActiveTasks())
            {
                try
                {
                    ProcessTask(ataskVO);
                }
                catch (Exception ex)
                {
                    LogServiceLT.Get().LogError($"Task \"{ataskVO.Id}\" \"{ataskVO.Title}\" exception ", ex);
                }
            }
        }

        private IEnumerable<ArchivationTaskVO> Get_AllActiveTasks()
        {
            using (var db = SQLiteContextFactory.CreateWithTransact())
            {
                return ArchivationTaskBO.GetAll(db, db.Trans).Where(x => x.IsActive == true);
            }
        }
        /// <summary>
        /// Builds a fresh service per task from the database row and points it at the shared
        /// working folder. Init must come before DetectNewFiles, which must come before
        /// RunArchivation.
        /// </summary>
        private void ProcessTask(ArchivationTaskVO ataskVO)
        {
            ArchivationTaskService ats = new ArchivationTaskService();

            Classes.LTService.VOs.ArchivationTaskConfigVO tmpATConfig = new VOs.ArchivationTaskConfigVO(ataskVO);

            tmpATConfig.WorkingFolder = _workingFolder;

            ats.Init(tmpATConfig, _currentDateSequential);

            ats.DetectNewFiles();

            ats.RunArchivation();
        }

        /// <summary>
        /// WaitOne with a zero timeout does not block: if anyone else holds the mutex, this returns
        /// false without cancelling. True means the cancel routine ran, even if the record was
        /// already final and nothing changed.
        /// </summary>
        public static bool CancelFile(long fileId)
        {
            using (var ml = new Mutex(false, MutexName_LTService))
            {
                if (!ml.WaitOne(0, false))
                {
                    return false;
                }

                try
                {
                    CancelFile_Executor.CancelFile(fileId);
                }
                finally
                {
                    // Released in finally, so an exception from the cancel routine does not leave
                    // the named mutex owned.
                    ml.ReleaseMutex();
                }
            }
            return true;
        }

        /// <summary>
        /// Uses the same non-blocking mutex pattern as CancelFile: false means nothing was deleted
        /// because the lock was busy.
        /// </summary>
        public static bool DeleteOldDoneArchivation(TimeSpan dateDiff)
        {
            using (var ml = new Mutex(false, MutexName_LTService))
            {
                if (!ml.WaitOne(0, false))
                {
                    return false;
                }

                try
                {
                    DeleteOldDone_Executor.Run(dateDiff);
                }
                finally
                {
                    ml.ReleaseMutex();
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes top-level working-folder files whose names match no TemporalFilename of any
        /// record, whatever that record's state. Subfolders are not touched.
        /// </summary>
        private static class ClearWorkingFolder_Executor
        {
            public static void Run(string workingFolderFullPath)
            {
                HashSet<string> fileNamesOnWorkingFolder = null;

                using (var db = SQLiteContextFactory.CreateWithTransact()) 
                {
                    // Records with a null or empty TemporalFilename are left out of the set, so
                    // they cannot protect any file.
                    fileNamesOnWorkingFolder = FileProcessingBO.GetAll(db, db.Trans)
                        .Where(x => !string.IsNullOrEmpty(x.TemporalFilename))
                        .Select(x => x.TemporalFilename)
                        .ToHashSet();
                }

                foreach (string currentFileFullName in Directory.EnumerateFiles(workingFolderFullPath, "*", SearchOption.TopDirectoryOnly))
                {
                    string fileName = Path.GetFileName(currentFileFullName);
                    if (!fileNamesOnWorkingFolder.Contains(fileName))
                    {
                        // A file that cannot be deleted, for example one that is open, is kept and
                        // is tried again on the next Run.
                        try
                        {
                            File.Delete(currentFileFullName);
                        }
                        catch
                        { 
                        }
                    }
                }
            }
        }
        private static class CancelFile_Executor
        {
            /// <summary>
            /// Cancels one record in a single transaction. Records already ArchivationDone,
            /// Canceled or Error are left as they are; the commit still runs but writes nothing.
            /// </summary>
            public static void CancelFile(long fileId)
            {
                using (var db = SQLiteContextFactory.CreateWithTransact())
                {
                    FileProcessingVO pfVO = FileProcessingBO.Get(db, fileId, db.Trans);
                    ArchivationTaskVO ataskVO = ArchivationTaskBO.Get(db, pfVO.ArchivationTaskId, db.Trans);

                    if (!(pfVO.State == eFileProcessingState.ArchivationDone
                       || pfVO.State == eFileProcessingState.Canceled
                       || pfVO.State == eFileProcessingState.Error))
                    {
                        CancelExecute(db, pfVO, ataskVO);
                    }

                    db.Trans.Commit();
                }
            }

            /// <summary>
            /// The order matters. The file is first copied to the error folder, then the record and
            /// a log row are written, and only then is the source deleted. A failure before the
            /// last step leaves the source in place.
            /// </summary>
            private static void CancelExecute(DBContext db, FileProcessingVO pfVO, ArchivationTaskVO atVO)
            {
                FileDeleter fileDeleter = new FileDeleter(1);

                string errorFilePath_fName = MoveFileToErrorFolder(pfVO, atVO, fileDeleter);

                FileProcessingVO newPfVO = new FileProcessingVO();

                newPfVO.Id = pfVO.Id;
                newPfVO.BackupFilename = pfVO.BackupFilename;
                // When no copy was made the path is null, GetFileName returns null, and
                // ErrorFilename is stored as null.
                newPfVO.ErrorFilename = Path.GetFileName(errorFilePath_fName);
                newPfVO.OriginalFilename = pfVO.OriginalFilename;
                newPfVO.OutputFilename = string.Empty;
                newPfVO.State = eFileProcessingState.Canceled;
                newPfVO.TemporalFilename = string.Empty;
                newPfVO.WasSuccessfull = pfVO.WasSuccessfull;


                FileProcessingBO.Update(db, newPfVO, db.Trans);

                FileProcessingLogVO pflogVO = new FileProcessingLogVO();
                pflogVO.CreateDateUtc = _currentDateSequential.GetCurrentUtc();
                pflogVO.FileProcessingId = pfVO.Id;
                // -1 marks an unknown size. It stays -1 when no copy was made, because FileInfo on
                // a null path throws and the exception is swallowed, or when the copy cannot be
                // read.
                pflogVO.FileSize = -1;
                try { pflogVO.FileSize = new FileInfo(errorFilePath_fName).Length; } catch { }

                pflogVO.DocumentValidToUTC = null;
                pflogVO.State = eFileProcessingLogState.Canceled;
                pflogVO.WasSuccessfull = true;

                FileProcessingLogBO.Insert(db, pflogVO, db.Trans);

                fileDeleter.DeleteAll();
            }
            /// <summary>
            /// Takes the temporal copy in the working folder when TemporalFilename is set,
            /// otherwise the original in the input folder. For "a.pdf" the target is
            /// ErrorFolder\a.pdf or the name FindNotExist_FileName returns. Returns null when the
            /// source or the error folder is missing.
            /// </summary>
            private static string? MoveFileToErrorFolder(FileProcessingVO pfVO, ArchivationTaskVO atVO, FileDeleter _fileDeleter)
            {
                string fullWorkingFName = Path.Combine(atVO.InputFolder, pfVO.OriginalFilename);
                if (!string.IsNullOrEmpty(pfVO.TemporalFilename))
                {
                    fullWorkingFName = Path.Combine(_workingFolder, pfVO.TemporalFilename);
                }

                string destFilePath_FName = FileHelper.FindNotExist_FileName(Path.Combine(atVO.ErrorFolder, pfVO.OriginalFilename));
                if (File.Exists(fullWorkingFName) && Directory.Exists(Path.GetDirectoryName(destFilePath_FName)))
                {
                    File.Copy(fullWorkingFName, destFilePath_FName);
                    // The source is only queued here; the caller deletes it after the database
                    // rows are written.
                    _fileDeleter.Add(fullWorkingFName);
                }
                else
                {
                    destFilePath_FName = null;
                }

                return destFilePath_FName;

            }
        }
        private static class DeleteOldDone_Executor
        {
            public static void Run(TimeSpan timeDiff)
            {
                using (var db = SQLiteContextFactory.CreateWithTransact())
                {
                    foreach (var pfVO in FileProcessingBO.GetAll_ForDelete(db, timeDiff, db.Trans))
                    {
                        // Log rows are removed before the processing row they belong to.
                        FileProcessingLogBO.DeleteBy_FileProcessingId(db, pfVO.Id, db.Trans);
                        FileProcessingBO.Delete(db, pfVO.Id, db.Trans);
                    }
                    db.Trans.Commit();
                }
                // Runs after the using block has committed and disposed the context.
                SQLiteDBManipulator.ShrinkDatabase(SQLiteContextFactory.DefaultDBFile);
            }
        }

        /// <summary>
        /// Returns a read stream over a temporary copy of the current working file together with
        /// its original name. It returns (null, empty) for records that are done, canceled, in
        /// error or canceling. The caller must dispose the stream.
        /// </summary>
        public static (System.IO.Stream, string) Get_CurrentCopyFile_Stream(long fileId)
        {
            using (var db = SQLiteContextFactory.CreateWithTransact())
            {
                FileProcessingVO pfVO = FileProcessingBO.Get(db, fileId, db.Trans);
                var atConfig = ArchivationTaskBO.Get(db, pfVO.ArchivationTaskId, db.Trans);

                eFileProcessingState state = pfVO.State;


                if (state == eFileProcessingState.ArchivationDone
                    || state == eFileProcessingState.Canceled
                    || state == eFileProcessingState.Error
                    || state == eFileProcessingState.Canceling)
                {
                    return (null, string.Empty);
                }

                string originalFileName = pfVO.OriginalFilename;

                string filePath = FileHelper.CreateCopyFileToSystemTemp(Path.Combine(WorkingFolder, pfVO.TemporalFilename));

                // DeleteOnClose removes the temporary copy when the stream closes.
                // FileShare.Delete lets other code delete the file while it is open.
                FileStream sr = new
                        FileStream(filePath,
                                   FileMode.Open,
                                   FileAccess.Read,
                                   FileShare.Delete,
                                   bufferSize: 4096,
                                   FileOptions.DeleteOnClose);


                return (sr, originalFileName);
            }
        }
    }

}
