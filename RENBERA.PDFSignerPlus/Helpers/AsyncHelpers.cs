using System;
using System.Threading.Tasks;

namespace RENBERA.PDFSignerPlus.Helpers
{
    public static class AsyncHelpers
    {
        /// <summary>
        /// Spustí asynchronní práci synchronně (z pracovního vlákna), výjimku předá volajícímu
        /// </summary>
        public static void RunSync(Func<Task> task)
        {
            Task.Run(task).GetAwaiter().GetResult();
        }
    }
}
