/*
 * First pipeline step: it takes a file from the input folder and rejects unsupported types. It
 * then copies the file to the backup folder and into the working folder under a new temp name. The
 * returned record holds the backup name, working name, size and validity date. The input file is
 * only queued for deletion and removed in AfterSuccessfullRun, so a failure leaves it in the input
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RENBERA.PDFSignerPlus.Classes.LTService.VOs;
using RENBERA.PDFSignerPlus.Classes.Tools;
using RENBERA.Shared.Helpers;
using RENBERA.Shared.Tools;

namespace RENBERA.PDFSignerPlus.Classes.LTService.StepExecutors
{
    class StepExecutor_Start : StepExecutorBase, IStepExecutor
    {
        FileDeleter _fileDeleter = new FileDeleter(2);

        public StepExecutor_Start(bool isFakeMode)
            : base(isFakeMode)
        {
        }

        public ExecutorResult Run(ProcessedFileVO fileVO, ArchivationTaskConfigVO atConfig)
        {
            try
            {
                _fileDeleter.Clear();
                return new ExecutorResult(MoveFile(fileVO, atConfig));
            }
            catch (StepPermanentException ex)
            {
                return new ExecutorResult(ex, isPermanent: true);
            }
            catch (Exception ex)
            {
                return new ExecutorResult(ex, isPermanent: false);
            }
        }

        public void AfterSuccessfullRun()
        {
            _fileDeleter.DeleteAll();
        }

        private ProcessedFileVO MoveFile(ProcessedFileVO fileVO, ArchivationTaskConfigVO atConfig)
        {
            string inFilenameFull = Path.Combine(atConfig.InputFolder, fileVO.OriginalFilename);
            CheckExistenceFile(inFilenameFull);

            // Checked before any copy, so an unsupported file leaves no backup or working copy
            // behind.
            Check_FileIsSupported(inFilenameFull);

            string backupFilenameFull = Path.Combine(atConfig.BackupFolder, fileVO.OriginalFilename);
            backupFilenameFull = FileHelper.FindNotExist_FileName(backupFilenameFull);
            // The backup copy is separate from the working copy, and later steps work only from
            // WorkingFilename.
            File.Copy(inFilenameFull, backupFilenameFull);


            var originalTempFilename = Get_NewFileName_BaseOn(fileVO.OriginalFilename);
            var originalTempFilenameFull = FileHelper.FindNotExist_FileName(Path.Combine(atConfig.WorkingFolder, originalTempFilename));
            File.Copy(inFilenameFull, originalTempFilenameFull);

            // Queued after both copies succeeded. If either copy throws, the input file stays and
            // nothing is deleted.
            _fileDeleter.Add(inFilenameFull);

            return new ProcessedFileVO(fileVO)
            {
                BackupFilename = Path.GetFileName(backupFilenameFull),
                WorkingFilename = Path.GetFileName(originalTempFilenameFull),
                FileSize = FileHelper.Get_Filesize_NoExp(originalTempFilenameFull),
                DocumentValidToDate = Get_DocumentValidToDate(originalTempFilenameFull)
            };
        }

        private void Check_FileIsSupported(string fileName)
        {
            var supportedFileExtensions = new HashSet<string>() { ".pdf", ".docx", ".doc" };

            // Lowercasing makes the check case-insensitive: "Scan.PDF" gives ".pdf" and passes,
            // while "notes.txt" reaches the throw and Run reports it as a permanent failure.
            var ext = Path.GetExtension(fileName).ToLower();
            if (supportedFileExtensions.Contains(ext))
            {
                return;
            }

            throw new StepPermanentException($"File \"{fileName}\" not supported");
        }
    }
}
