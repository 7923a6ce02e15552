/*
 * Holds the outcome of one signing step. SignFiles_ABOK builds it with the temporary file path
 * when signing succeeded. The derived flags read WasRun and Success together, and CancelRun marks
 * a step that was stopped.
 */
namespace RENBERA.PDFSignerPlus.Classes.SignFiles;

internal class StepResult
{
    public bool WasRun;
    public bool Success;
    public bool Cancel;
    public string? NewDestFile;

    public bool HasNewFile { get { return !string.IsNullOrEmpty(NewDestFile); } }
    /// <summary>
    /// False when the step never ran, whatever Success holds.
    /// </summary>
    public bool IsRun_Error { get { return WasRun && !Success; } }
    public bool IsRun_Success { get { return WasRun && Success; } }

    public StepResult(bool wasRun, bool success)
    {
        WasRun = wasRun;
        Success = success;
    }

    public StepResult(bool wasRun, bool success, string newDestFile)
        : this(wasRun, success)
    {
        NewDestFile = newDestFile;
    }

    public static StepResult CancelRun(bool wasRun)
    {
        return new StepResult(wasRun, false) { Cancel = true };
    }
}
