/*
 * Records one file's outcome in a signing run: its state, the file name (or all names joined by
 * newlines for a batch), a message and any exception.
 */
using System;

namespace RENBERA.PDFSignerPlus.Classes.SignFiles;

public class FileProtokol
{
    public enum eState
    {
        Successs = 0,
        Error = 1,
        Cancel = 2,
    }

    public eState State { get; private set; }
    public string File { get; private set; }
    public Exception? Exception { get; private set; }
    public string Message { get; set; }

    public FileProtokol(eState state, string file, string message, Exception? ex)
    {
        File = file;
        Exception = ex;
        Message = message;
        State = state;
    }
}
