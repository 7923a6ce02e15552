/*
 * Carries one progress step raised by SignFilesWorker: a file name or batch label, the step's
 * zero-based index, and the step count.
 */
using System;

namespace RENBERA.PDFSignerPlus.Classes.SignFiles;

public class SignProgressEventArgs : EventArgs
{
    public string FileName { get; set; }
    public int Progress { get; set; }
    public int ProgressMax { get; set; }

    public SignProgressEventArgs(string fileName, int progress, int progressMax)
    {
        FileName = fileName;
        Progress = progress;
        ProgressMax = progressMax;
    }
}
