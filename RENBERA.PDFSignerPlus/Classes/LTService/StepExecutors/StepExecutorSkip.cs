/*
 * A step that never processes anything: Run always returns a skip result, and AfterSuccessfullRun
 * does nothing.
 */
using RENBERA.PDFSignerPlus.Classes.LTService.VOs;

namespace RENBERA.PDFSignerPlus.Classes.LTService.StepExecutors
{
    internal class StepExecutorSkip : IStepExecutor
    {
        public void AfterSuccessfullRun(){}

        public ExecutorResult Run(ProcessedFileVO fileVO, ArchivationTaskConfigVO atConfig)
        {
            return new ExecutorResult(true);
        }
    }
}
