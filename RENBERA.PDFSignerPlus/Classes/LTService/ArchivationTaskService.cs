/*
 * Moves each file found in a task's input folder through a fixed chain of processing steps and
 * keeps its progress in a SQLite database. Init must run first: it checks the folders, creates the
 * backup and working folders, and builds the state chain and step executor table. DetectNewFiles
 * registers input files that have no not-done record yet. RunArchivation then advances each
 * not-done record one step at a time, re-reading it before every step so the stored LastDoneState
 * decides which executor runs next. The nested UpdateResultState writes each step's outcome and a
 * log row in one transaction, and deletes moved source files only after the commit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using RENBERA.PDFSignerPlus.Classes.LTService.StepExecutors;
using RENBERA.PDFSignerPlus.Classes.LTService.VOs;
using RENBERA.PDFSignerPlus.Classes.Other;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings;
using RENBERA.PDFSignerPlus.Classes.Tools;
using RENBERA.PDFSignerPlus.Classes.Tools.AppLogProxies;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.Shared.Helpers;
using RENBERA.SQLiteDatabase.Layer;
using RENBERA.SQLiteDatabase.Layer.BO;
using RENBERA.SQLiteDatabase.Layer.VO.FileProcessingLogVOs;
using RENBERA.SQLiteDatabase.Layer.VO.FileProcessingVOs;

namespace RENBERA.PDFSignerPlus.Classes.LTService
{
    class ArchivationTaskService
    {
        ArchivationTaskConfigVO _aTask;
        string _backupFolder = null;
        /// <summary>
        /// Created in Init, so Init must run before RunArchivation or ProcessOneFile will
        /// dereference null.
        /// </summary>
        UpdateResultState _udateResultState = null;
        /// <summary>
        /// Maps the last completed state to the state the next step will produce; Done and Error
        /// have no entry, so GetNextState throws for them.
        /// </summary>
        Dictionary<eFileProcessingState, eFileProcessingState> _statesNextLookup = new Dictionary<eFileProcessingState, eFileProcessingState>();
        /// <summary>
        /// Keyed by the state an executor produces, not the state it starts from, so lookups use
        /// the result of GetNextState.
        /// </summary>
        Dictionary<eFileProcessingState, IStepExecutor> _stepExecutors = new Dictionary<eFileProcessingState, IStepExecutor>();
        /// <summary>
        /// The same proxy instance is handed to the OCSP/CRL executor, so its entries share the
        /// "ArchivationTask" label.
        /// </summary>
        ServiceLT _serviceLTLogProxy = new ServiceLT("ArchivationTask");
        CurrentDateTimeSequential _currentDateSequential;

        /// <summary>
        /// Only eight states are mapped; every newState that reaches a log row comes from the
        /// next-state chain, which never yields New, so New needs no log state.
        /// </summary>
        static TypeMapperOneWay<eFileProcessingState, eFileProcessingLogState> _stateTypeMapper = new TypeMapperOneWay<eFileProcessingState, eFileProcessingLogState>();

        static ArchivationTaskService()
        {
            _stateTypeMapper.Add(eFileProcessingState.ConvertedToPdf, eFileProcessingLogState.ConvertedToPdf);
            _stateTypeMapper.Add(eFileProcessingState.TimestampDone, eFileProcessingLogState.TimestampDone);
            _stateTypeMapper.Add(eFileProcessingState.Done, eFileProcessingLogState.Done);
            _stateTypeMapper.Add(eFileProcessingState.OcspCrlDone, eFileProcessingLogState.OcspCrlDone);
            _stateTypeMapper.Add(eFileProcessingState.TSPDone, eFileProcessingLogState.TSPDone);
            _stateTypeMapper.Add(eFileProcessingState.SigningDone, eFileProcessingLogState.SigningDone);
            _stateTypeMapper.Add(eFileProcessingState.Started, eFileProcessingLogState.Started);
            _stateTypeMapper.Add(eFileProcessingState.Validation, eFileProcessingLogState.Validation);
        }

        public ArchivationTaskService()
        {

        }

        /// <summary>
        /// Checks all three folders before storing aTask, so a missing folder throws
        /// ArchivationTaskException and leaves the service unconfigured. InitStates and
        /// InitStepExecutors use Dictionary.Add, so a second Init on the same instance throws on
        /// the duplicate keys.
        /// </summary>
        public void Init(ArchivationTaskConfigVO aTask, CurrentDateTimeSequential currentDateSequential)
        {
            _currentDateSequential = currentDateSequential;

            CheckFolderExist(aTask.ErrorFolder);
            CheckFolderExist(aTask.InputFolder);
            CheckFolderExist(aTask.OutputFolder);

            // Must be assigned before CreateBackupFolder, which reads _aTask.InputFolder.
            _aTask = aTask;
            _backupFolder = CreateBackupFolder();
            _aTask.BackupFolder = _backupFolder;
            // The working folder is created on demand rather than checked, unlike the three
            // folders above.
            Directory.CreateDirectory(aTask.WorkingFolder);

            InitStates();
            InitStepExecutors();

            _udateResultState = new UpdateResultState(aTask, _currentDateSequential);
        }

        /// <summary>
        /// The chain runs New, Started, ConvertedToPdf, SigningDone, Validation, TSPDone,
        /// OcspCrlDone, TimestampDone, Done. For example, a record whose LastDoneState is
        /// SigningDone next runs the Validation step.
        /// </summary>
        private void InitStates()
        {
            _statesNextLookup.Add(eFileProcessingState.New, eFileProcessingState.Started);
            _statesNextLookup.Add(eFileProcessingState.Started, eFileProcessingState.ConvertedToPdf);
            _statesNextLookup.Add(eFileProcessingState.ConvertedToPdf, eFileProcessingState.SigningDone);
            _statesNextLookup.Add(eFileProcessingState.SigningDone, eFileProcessingState.Validation);
            _statesNextLookup.Add(eFileProcessingState.Validation, eFileProcessingState.TSPDone);
            _statesNextLookup.Add(eFileProcessingState.TSPDone, eFileProcessingState.OcspCrlDone);
            _statesNextLookup.Add(eFileProcessingState.OcspCrlDone, eFileProcessingState.TimestampDone);
            _statesNextLookup.Add(eFileProcessingState.TimestampDone, eFileProcessingState.Done);
        }

        private void InitStepExecutors()
        {
            // The same flag goes to every executor, so all steps run in the same mode.
            bool isFakeMode = false;

            _stepExecutors.Add(eFileProcessingState.Started, new StepExecutor_Start(isFakeMode));
            _stepExecutors.Add(eFileProcessingState.ConvertedToPdf, new StepExecutor_ConversionToPdf(isFakeMode, ProfileSettings.Current));
            _stepExecutors.Add(eFileProcessingState.TimestampDone, new StepExecutor_DocumentTimestamp(isFakeMode));
            _stepExecutors.Add(eFileProcessingState.OcspCrlDone, new StepExecutor_FillOcspCrl(isFakeMode,  _serviceLTLogProxy));
            _stepExecutors.Add(eFileProcessingState.TSPDone, new StepExecutor_FillTSP(isFakeMode));
            _stepExecutors.Add(eFileProcessingState.SigningDone, new StepExecutor_SignFile(isFakeMode, ProfileSettings.Current));
            _stepExecutors.Add(eFileProcessingState.Done, new StepExecutor_Done(isFakeMode));
            _stepExecutors.Add(eFileProcessingState.Validation, new StepExecutor_Validation(isFakeMode));
        }

        /// <summary>
        /// Matching is by bare file name against not-done records only. If the input holds a.pdf
        /// and b.pdf and only a.pdf has a not-done record, just b.pdf is inserted. A name whose
        /// records are all left out by GetAll_NotDone is registered again as a new record.
        /// </summary>
        public void DetectNewFiles()
        {
            string[] internalFile =  GetNewFiles();
            var activeFiles = Get_ATaskActiveFiles(_aTask.Id).ToArray();
            HashSet<string> activeFilesLookup = new HashSet<string>(activeFiles.Select(x => x.OriginalFilename));

            // Evaluated lazily inside AddInitialFiles, after the lookup set is complete.
            var newFiles = internalFile.Where(x => !activeFilesLookup.Contains(x));

            AddInitialFiles(newFiles);
        }

        /// <summary>
        /// The list of active files is read once; records added during the run wait for the next
        /// call. An exception on one file is logged and the loop moves on to the next file.
        /// </summary>
        public void RunArchivation()
        {
            var activeFiles = Get_ATaskActiveFiles(_aTask.Id).ToArray();

            foreach (var file in activeFiles)
            {
                try
                {
                    ProcessOneFile(file);
                }
                catch (Exception ex)
                {
                    LogServiceLT.Get().LogError($"Task \"{_aTask.Id}\" \"{_aTask.Title}\" TaskFile \"{file.Id}\" \"{file.OriginalFilename}\"  State \"{file.State}\" exception ", ex);
                }
            }
        }

        /// <summary>
        /// Each pass re-reads the record, runs the executor for the next state and stores the
        /// outcome. The loop stops on Wait, on an error or after the Done step. For example, after
        /// a successful Validation step, Update stores LastDoneState Validation, so the next pass
        /// runs the TSPDone executor. A skipped step only advances LastDoneState, so the loop
        /// continues.
        /// </summary>
        private void ProcessOneFile(FileProcessingVO file)
        {
            eFileProcessingState nextState;

            do
            {
                // The row must be re-read each pass because Update changed it; the file argument
                // still holds the state from before the run.
                var internalFIle = Get_ATaskFile(file.Id);
                nextState = GetNextState(internalFIle.LastDoneState);
                var stepExecutor = _stepExecutors[nextState];
                ProcessedFileVO execFileVO = new ProcessedFileVO(internalFIle);

                var result = stepExecutor.Run(execFileVO, _aTask);

                // Returns before Update, so nothing is stored and the same step runs again on the
                // next RunArchivation.
                if (result.Wait)
                    break;

                // The result is committed before AfterSuccessfullRun, so the executor's
                // post-success work only happens once the new state is stored.
                _udateResultState.Update(result, file.Id, nextState, execFileVO);
                Trace_StateProcessingInfo(nextState, execFileVO, result);

                // An error ends this file's run. A soft error does not pass newState to the file
                // record, only to the log row. A hard error sets the record to Error.
                if (result.IsError)
                {
                    LogServiceLT.Get().LogError($"Task \"{_aTask.Id}\" \"{_aTask.Title}\" TaskFile \"{file.Id}\" \"{internalFIle.OriginalFilename}\"  State \"{internalFIle.State}\" exception ", result.Exception);
                    break;
                }else
                    stepExecutor.AfterSuccessfullRun();
            }
            while (nextState != eFileProcessingState.Done);
        }


        /// <summary>
        /// On a non-skipped success it traces the executor's resulting file state; on a skip or an
        /// error it traces the input state instead.
        /// </summary>
        private void Trace_StateProcessingInfo(eFileProcessingState nextState, ProcessedFileVO execFileVO, ExecutorResult er)
        {
            var pfVO = execFileVO;
            if (!er.IsError && !er.Skip)
                pfVO = er.ResultState;

            System.Diagnostics.Trace.WriteLine($"s: {nextState.ToString()} ");
            System.Diagnostics.Trace.WriteLine(pfVO.ToString());
            System.Diagnostics.Trace.WriteLine(er.ToString());
        }

        /// <summary>
        /// All inserts share one transaction, so a failing insert skips the commit and none of the
        /// names are recorded. CreateDateUtc comes from DateTime.UtcNow, not the sequential clock
        /// used for log rows.
        /// </summary>
        private void AddInitialFiles(IEnumerable<string> fileNames)
        {
            using (DBContext db = SQLiteContextFactory.CreateWithTransact(IsolationLevel.ReadCommitted))
            {
                foreach (var fileName in fileNames)
                {
                    FileProcessingVO pfVO = new FileProcessingVO();
                    pfVO.ArchivationTaskId = _aTask.Id;
                    pfVO.CreateDateUtc = DateTime.UtcNow;
                    pfVO.OriginalFilename = fileName;
                    pfVO.State = eFileProcessingState.New;
                    pfVO.LastDoneState = eFileProcessingState.New;
                    pfVO.WasSuccessfull = true;

                    FileProcessingBO.Insert(db, pfVO, trans: db.Trans);
                }

                db.Trans.Commit();
            }
        }

        /// <summary>
        /// Only top-level files are listed and only their names are kept, so the Backup subfolder
        /// inside the input folder is never scanned.
        /// </summary>
        private string[] GetNewFiles()
        {
            var inputDirInfo = new DirectoryInfo(_aTask.InputFolder);
            var fileNames = new List<string>();

            foreach (var file in inputDirInfo.EnumerateFiles("*", SearchOption.TopDirectoryOnly))
                fileNames.Add(file.Name);

            return fileNames.ToArray();
        }

        /// <summary>
        /// Only reads, so the transaction is opened but never committed; callers materialise the
        /// result with ToArray.
        /// </summary>
        private IEnumerable<FileProcessingVO> Get_ATaskActiveFiles(long aTaskId)
        {
            using (DBContext db = SQLiteContextFactory.CreateWithTransact(IsolationLevel.ReadCommitted))
                return FileProcessingBO.GetAll_NotDone(db, aTaskId, trans: db.Trans);
        }

        private FileProcessingVO Get_ATaskFile(long aFileId)
        {
            using (DBContext db = SQLiteContextFactory.CreateWithTransact(IsolationLevel.ReadCommitted))
                return FileProcessingBO.Get(db, aFileId, trans: db.Trans);
        }

        /// <summary>
        /// Throws for Done, Error and any state outside the chain; RunArchivation catches it and
        /// logs it.
        /// </summary>
        private eFileProcessingState GetNextState(eFileProcessingState state)
        {
            eFileProcessingState nextState;

            if (_statesNextLookup.TryGetValue(state, out nextState))
                return nextState;

            throw new ArchivationTaskException($"Next state for \"{state}\" not exist");
        }

        private void CheckFolderExist(string folder)
        {
            if (!Directory.Exists(folder))
                throw new ArchivationTaskException($"Folder \"{folder}\" doesnt exist");
        }

        /// <summary>
        /// Lives inside the input folder; Directory.CreateDirectory does nothing when the folder
        /// already exists.
        /// </summary>
        private string CreateBackupFolder()
        {
            string backupFolder = Path.Combine(_aTask.InputFolder, "Backup");
            Directory.CreateDirectory(backupFolder);
            return backupFolder;
        }


        /// <summary>
        /// Stores one step's outcome. Files to remove are queued in _fileDeleter during the
        /// transaction and deleted only after the commit, so a failed commit keeps the source file.
        /// </summary>
        class UpdateResultState
        {
            ArchivationTaskConfigVO _atConfig;
            FileDeleter _fileDeleter;
            CurrentDateTimeSequential _currentDateSequential;

            public UpdateResultState(ArchivationTaskConfigVO atConfig, CurrentDateTimeSequential currentDateSequential)
            {
                _atConfig = atConfig;
                _fileDeleter = new FileDeleter(1);
                _currentDateSequential = currentDateSequential;
            }

            /// <summary>
            /// Picks one of four paths. A skip only advances LastDoneState. A permanent error takes
            /// HardError. Any other error takes SoftError. A success takes Success. Pending
            /// deletions from an earlier call are cleared first, so only this call's files are
            /// deleted.
            /// </summary>
            public void Update(ExecutorResult er, long fileDbId, eFileProcessingState newState, ProcessedFileVO execFileVO)
            {
                _fileDeleter.Clear();

                using (DBContext db = SQLiteContextFactory.CreateWithTransact(IsolationLevel.ReadCommitted))
                {
                    if (er.Skip)
                    {
                        FileProcessingBO.Update_LastDoneState(db, fileDbId, newState, trans: db.Trans);
                    }
                    else
                    {
                        if (er.IsError)
                        {
                            if (er.IsPermanentException)
                                HardError(db, er, fileDbId, execFileVO, newState);
                            else 
                            {
                                // Read before SoftError writes anything; it is -1 when the file
                                // cannot be read.
                                var fileSize= Get_CurrentFilesize(execFileVO, newState);
                                SoftError(db, er, fileDbId, newState, fileSize);
                            }
                        }
                        else
                            Success(db,er.ResultState, fileDbId, newState);
                    }

                    db.Trans.Commit();
                }

                _fileDeleter.DeleteAll();
            }

            /// <summary>
            /// Overwrites the whole record from the executor's result, storing WorkingFilename as
            /// TemporalFilename. It then adds a successful log row stamped by the sequential clock.
            /// </summary>
            private void Success(DBContext db, ProcessedFileVO pfVO, long fileDbId, eFileProcessingState newState)
            {
                FileProcessingVO dbpfVO = new FileProcessingVO();
                dbpfVO.Id = fileDbId;
                dbpfVO.BackupFilename = pfVO.BackupFilename;
                dbpfVO.ErrorFilename = pfVO.ErrorFilename;
                dbpfVO.OriginalFilename = pfVO.OriginalFilename;
                dbpfVO.OutputFilename = pfVO.OutputFilename;
                dbpfVO.State = newState;
                dbpfVO.LastDoneState = newState;
                dbpfVO.TemporalFilename = pfVO.WorkingFilename;
                dbpfVO.WasSuccessfull = true;

                FileProcessingBO.Update(db, dbpfVO, db.Trans);

                FileProcessingLogVO fplVO = new FileProcessingLogVO();
                fplVO.CreateDateUtc = _currentDateSequential.GetCurrentUtc();
                fplVO.FileProcessingId = fileDbId;
                fplVO.FileSize = pfVO.FileSize;
                fplVO.State = _stateTypeMapper.MapByKey(newState);
                fplVO.WasSuccessfull = true;
                fplVO.DocumentValidToUTC = pfVO.DocumentValidToDate;

                FileProcessingLogBO.Insert(db, fplVO, db.Trans);
            }


            private void SoftError(DBContext db, ExecutorResult er, long fileDbId, eFileProcessingState newState, long fileSize)
            {
                FileProcessingBO.Update_WasSucessfull(db, fileDbId, false, db.Trans);

                // Carries DocumentValidToUTC forward from the newest log row GetAll_WithoutErrors
                // returns; it is null when there is none.
                var lastFPL= FileProcessingLogBO.GetAll_WithoutErrors(db, fileDbId, db.Trans).OrderByDescending(x=>x.CreateDateUtc).FirstOrDefault();

                FileProcessingLogVO fplVO = new FileProcessingLogVO();
                fplVO.CreateDateUtc = _currentDateSequential.GetCurrentUtc();
                fplVO.FileProcessingId = fileDbId;
                fplVO.FileSize = fileSize;
                fplVO.State = _stateTypeMapper.MapByKey(newState);
                fplVO.WasSuccessfull = false;
                fplVO.ErrorMessage = er.Exception.Message;
                fplVO.ErrorDetail = er.Exception.ToString().Prefix(2000);
                fplVO.DocumentValidToUTC = lastFPL?.DocumentValidToUTC;

                Set_Logs(fplVO, er.AdditionalData, newState);

                FileProcessingLogBO.Insert(db, fplVO, db.Trans);
            }

            /// <summary>
            /// Copies the current file to the error folder and sets State and LastDoneState to
            /// Error. Because Error has no next state, any later pass over this record throws in
            /// GetNextState.
            /// </summary>
            private void HardError(DBContext db, ExecutorResult er, long fileDbId, ProcessedFileVO execFileVO, eFileProcessingState newState)
            {
                string errFile = MoveFileToErrorFolder(execFileVO);

                FileProcessingVO fVO = new FileProcessingVO();
                fVO.Id = fileDbId;
                fVO.BackupFilename = execFileVO.BackupFilename;
                // errFile is null when no copy was made, and Path.GetFileName(null) returns null.
                fVO.ErrorFilename = System.IO.Path.GetFileName(errFile);
                fVO.OriginalFilename = execFileVO.OriginalFilename;
                fVO.OutputFilename = string.Empty;
                fVO.State = eFileProcessingState.Error;
                fVO.LastDoneState = eFileProcessingState.Error;
                fVO.TemporalFilename = string.Empty;
                fVO.WasSuccessfull = false;

                FileProcessingBO.Update(db, fVO, db.Trans);

                FileProcessingLogVO fplVO = new FileProcessingLogVO();
                fplVO.CreateDateUtc = _currentDateSequential.GetCurrentUtc();
                fplVO.FileProcessingId = fileDbId;
                // Stays -1 when the copied file cannot be read, including when errFile is null and
                // FileInfo throws.
                fplVO.FileSize = -1;

                try
                {
                    fplVO.FileSize = new System.IO.FileInfo(errFile).Length;
                }
                catch { }

                fplVO.DocumentValidToUTC = StepExecutorBase.Get_DocumentValidToDate(errFile);
                fplVO.State = _stateTypeMapper.MapByKey(newState);
                fplVO.WasSuccessfull = false;
                fplVO.ErrorMessage = er.Exception.Message;
                fplVO.ErrorDetail = er.Exception.ToString().Prefix(2000);

                Set_Logs(fplVO, er.AdditionalData, newState);

                FileProcessingLogBO.Insert(db, fplVO, db.Trans);
            }

            /// <summary>
            /// Copies the validation and PDF logs from any of five executors' AdditionalData types.
            /// Null or any other type leaves both log fields unset.
            /// </summary>
            public void Set_Logs(FileProcessingLogVO fplVO, object additionData, eFileProcessingState newState)
            {
                if(additionData is StepExecutor_FillOcspCrl.AdditionalData)
                {
                    var ad= additionData as StepExecutor_FillOcspCrl.AdditionalData;
                    fplVO.ValidationLog = ad.CertValidationLog;
                    fplVO.SignLog = ad.PDFLog;
                }else if(additionData is StepExecutor_SignFile.AdditionalData)
                {
                    var ad = additionData as StepExecutor_SignFile.AdditionalData;
                    fplVO.ValidationLog = ad.CertValidationLog;
                    fplVO.SignLog = ad.PDFLog;
                }
                else if (additionData is StepExecutor_DocumentTimestamp.AdditionalData)
                {
                    var ad = additionData as StepExecutor_DocumentTimestamp.AdditionalData;
                    fplVO.ValidationLog = ad.CertValidationLog;
                    fplVO.SignLog = ad.PDFLog;
                }
                else if (additionData is StepExecutor_FillTSP.AdditionalData)
                {
                    var ad = additionData as StepExecutor_FillTSP.AdditionalData;
                    fplVO.ValidationLog = ad.CertValidationLog;
                    fplVO.SignLog = ad.PDFLog;
                }
                else if (additionData is StepExecutor_Validation.AdditionalData)
                {
                    var ad = additionData as StepExecutor_Validation.AdditionalData;
                    fplVO.ValidationLog = ad.CertValidationLog;
                    fplVO.SignLog = ad.PDFLog;
                }
            }

            /// <summary>
            /// The source is the working copy when WorkingFilename is set, otherwise the original
            /// in the input folder. It returns null when the source or the error folder is missing.
            /// On success the source is only queued for deletion, not deleted here.
            /// </summary>
            private string MoveFileToErrorFolder(ProcessedFileVO execFileVO)
            {
                string filename = Path.Combine(_atConfig.InputFolder, execFileVO.OriginalFilename);

                if (!string.IsNullOrEmpty(execFileVO.WorkingFilename))
                    filename = Path.Combine(_atConfig.WorkingFolder, execFileVO.WorkingFilename);

                string newName = FileHelper.FindNotExist_FileName(Path.Combine(_atConfig.ErrorFolder, execFileVO.OriginalFilename));


                if (File.Exists(filename) && Directory.Exists(Path.GetDirectoryName(newName)))
                {
                    File.Copy(filename, newName);
                    _fileDeleter.Add(filename);
                    return newName;
                }

                return null;
            }

            /// <summary>
            /// A file about to be Started has no working copy yet, so its size comes from the input
            /// folder. Any failure gives -1, including a null WorkingFilename, which makes
            /// Path.Combine throw.
            /// </summary>
            private long Get_CurrentFilesize(ProcessedFileVO execFileVO, eFileProcessingState nextState)
            {
                try
                {
                    string currentFile = string.Empty;

                    if (nextState == eFileProcessingState.Started)
                        currentFile = Path.Combine(_atConfig.InputFolder, execFileVO.OriginalFilename);
                    else
                        currentFile = Path.Combine(_atConfig.WorkingFolder, execFileVO.WorkingFilename);

                    return new FileInfo(currentFile).Length;
                }
                catch
                {
                    return -1;
                }
            }
        }
    }
}
