/*
 * Carries the exception of a failed signing run to EventRunException subscribers.
 */
using System;

namespace RENBERA.PDFSignerPlus.Classes.SignFiles;

public class ExceptionEventArgs : EventArgs
{
    public Exception Ex { get; set; }

    public ExceptionEventArgs(Exception ex)
    {
        Ex = ex;
    }
}
