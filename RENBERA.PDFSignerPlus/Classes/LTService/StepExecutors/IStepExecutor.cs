/*
 * Contract for one processing step: Run receives a processed file and an archiving task
 * configuration and returns an ExecutorResult. AfterSuccessfullRun takes no arguments.
 */
using RENBERA.PDFSignerPlus.Classes.LTService.VOs;

namespace RENBERA.PDFSignerPlus.Classes.LTService.StepExecutors
{
    internal interface IStepExecutor
    {
        ExecutorResult Run(ProcessedFileVO fileVO, ArchivationTaskConfigVO atConfig);
        void AfterSuccessfullRun();
    }
}
