/*
 * Final pipeline step: it copies the current working file into the output folder under the
 * original file name with the working file's extension. It then returns a record that clears
 * WorkingFilename and holds the output name, size and validity date. The working file is only
 * queued for deletion and is removed in AfterSuccessfullRun, so a failed copy keeps it available.
 */
using System;
using System.IO;
using RENBERA.PDFSignerPlus.Classes.LTService.VOs;
using RENBERA.PDFSignerPlus.Classes.Tools;
using RENBERA.Shared.Helpers;

namespace RENBERA.PDFSignerPlus.Classes.LTService.StepExecutors
{
    class StepExecutor_Done : StepExecutorBase, IStepExecutor
    {
        FileDeleter _fileDeleter = new FileDeleter(2);

        public StepExecutor_Done(bool isFakeMode)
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
            string workingFilenameFull = Path.Combine(atConfig.WorkingFolder, fileVO.WorkingFilename ?? string.Empty);
            base.CheckExistenceFile(workingFilenameFull);

            // Example: OriginalFilename "contract.docx" with a working file ending in ".pdf" gives
            // "contract.pdf" in the output folder. That name is passed through
            // FindNotExist_FileName before the copy.
            string outFilenameFull = Path.Combine(atConfig.OutputFolder, Path.ChangeExtension(fileVO.OriginalFilename, Path.GetExtension(workingFilenameFull)));
            outFilenameFull = FileHelper.FindNotExist_FileName(outFilenameFull);
            File.Copy(workingFilenameFull, outFilenameFull);

            // Queued after the copy succeeded; a failed copy leaves the working file and queues
            // nothing.
            _fileDeleter.Add(workingFilenameFull);


            return new ProcessedFileVO(fileVO)
            {
                WorkingFilename = string.Empty,
                OutputFilename = Path.GetFileName(outFilenameFull),
                FileSize = FileHelper.Get_Filesize_NoExp(outFilenameFull),
                DocumentValidToDate = Get_DocumentValidToDate(outFilenameFull)
            };
        }
    }
}
