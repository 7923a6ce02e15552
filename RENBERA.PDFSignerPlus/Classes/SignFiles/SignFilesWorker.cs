/*
 * Runs a signing job on a background task. It picks a signing executor from the profile type,
 * gives it the files one by one or as one batch, and gathers each outcome in a list of
 * FileProtokol entries that it shares with the executor. Run starts the task only when none is
 * running. Cancel stops the per-file loop before the next file, and WaitToCompleteAsync awaits the
 * current run. Callers hear of start, per-file progress, end and unhandled failures through the
 * four events, which are raised from the background task rather than the caller's thread.
 * SignProfile must be set before Run, because the executor is chosen from it when the task body
 * starts.
 */
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ABOK;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ASIC;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.CAdES;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.XAdES;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ZPMZ;
using RENBERA.PDFSignerPlus.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RENBERA.PDFSignerPlus.Classes.SignFiles;

public class SignFilesWorker
{
    private ProfileWrapper? _signProfile;
    /// <summary>
    /// Each run's executor receives this same list instance and fills it, and every run empties it
    /// first. FileProtokol returns a snapshot array of it.
    /// </summary>
    private List<FileProtokol> _fileProtokol = new List<FileProtokol>();
    /// <summary>
    /// CreateTask replaces this on every run, so a Cancel issued for an earlier run does not stop
    /// the next one.
    /// </summary>
    private CancellationTokenSource _cancelToken = new CancellationTokenSource();
    private bool _isConsoleMode = false;

    #region Props

    public ProfileWrapper? SignProfile
    {
        get { return _signProfile; }
        set { _signProfile = value; }
    }
    
    
    public FileProtokol[] FileProtokol { get { return _fileProtokol.ToArray(); } }
    /// <summary>
    /// True only while a task exists and has not been canceled, completed or faulted. Run relies on
    /// it to refuse a second concurrent job.
    /// </summary>
    public bool IsRunning { get { return _taskCore != null && !(_taskCore.IsCanceled || _taskCore.IsCompleted || _taskCore.IsFaulted); } }

    #endregion

    #region Events

    /// <summary>
    /// Each event starts with an empty handler, so raising it never needs a null check.
    /// </summary>
    public event EventHandler EventStart = (sender, e) => { };
    public event EventHandler<SignProgressEventArgs> EventProgress = (sender, e) => { };
    public event EventHandler EventEnd = (sender, e) => { };
    public event EventHandler<ExceptionEventArgs> EventRunException = (sender, e) => { };

    #region Event functions

    private void OnStart(EventArgs e)
    {
        EventStart(this, e);
    }

    private void OnProgress(string fileName, int progress, int progressMax)
    {
        SignProgressEventArgs eVal = new SignProgressEventArgs(fileName, progress, progressMax);
        EventProgress(this, eVal);
    }

    private void OnEnd(EventArgs e)
    {
        EventEnd(this, e);
    }

    private void OnEventRunException(Exception ex)
    {
        EventRunException(this, new ExceptionEventArgs(ex));
    }

    #endregion

    #endregion


    public SignFilesWorker(bool isConsoleMode)
    {
        _isConsoleMode = isConsoleMode;
    }

    /// <summary>
    /// When a run is still in progress, returns false and does nothing. Otherwise builds and starts
    /// a new task and returns true at once, before any file is signed.
    /// </summary>
    public bool Run(string[] files, SignFilesWorker_Certificate cert)
    {
        if (!IsRunning)
        {
            _taskCore = CreateTask(files, cert);
            _taskCore.Start();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns at once when nothing is running. Otherwise awaits the task, so a fault in the run is
    /// rethrown to the awaiting caller.
    /// </summary>
    public async Task WaitToCompleteAsync()
    {
        if (_taskCore == null || !IsRunning)
        {
            return;
        }

        await _taskCore;
    }

    /// <summary>
    /// Only sets the token. The per-file loop sees it before the next file, and a batch run is not
    /// interrupted.
    /// </summary>
    public void Cancel()
    {
        _cancelToken.Cancel();
    }

    private Task CreateTask(string[] files, SignFilesWorker_Certificate cert)
    {
        // The lambda reads this field when the body runs, so the fresh source must be assigned
        // before the task starts.
        _cancelToken = new CancellationTokenSource();
        TaskCreationOptions tOption = TaskCreationOptions.None;
        // Because the token is also passed to the Task constructor, a cancel that comes before the
        // task starts moves it straight to Canceled without running the body.
        var taskTmp = new Task(o => this.TaskCoreExecute(files, cert, _cancelToken.Token), _cancelToken.Token, tOption);

        // This option mix leaves only the faulted case, so the continuation runs just when the
        // body threw. It is a separate task, so WaitToCompleteAsync does not wait for it.
        taskTmp.ContinueWith(x => TaskCore_OnException(x.Exception), TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);

        return taskTmp;
    }

    private void TaskCore_OnException(Exception ex)
    {
        // The Exception of a faulted task is an AggregateException, and it goes through this
        // helper before subscribers see it.
        ex = ExceptionsHelper.RemoveAgregateException(ex);

        OnEventRunException(ex);
    }

    private void TaskCoreExecute(string[] files, SignFilesWorker_Certificate cert, CancellationToken cancelToken)
    {
        // Clearing first means FileProtokol reports only this run's files.
        _fileProtokol.Clear();

        // For an ASiC profile the list may be narrowed to a single container, so files is replaced
        // by what the selector returns.
        var prop = GetSignFile_Executor(cert, files);
        ISignFiles executor = prop.Executor;
        files = prop.Files;

        OnStart(EventArgs.Empty);

        // Batch mode passes every file to one SignFiles call, reports a single step of 0 of 1, and
        // does not check the cancel token.
        if (executor.IsBatchMode)
        {
            OnProgress("Zpracování dávky souborů", 0, 1);
            this.SignFiles(executor, files);
            executor.SaveAndFlushLog();
        }
        else
        {
            for (int i = 0; i < files.Length; i++)
            {
                string file = files[i];
                // The token is checked before each file. When it is set, this file and every later
                // one are recorded as canceled and the loop stops, so a file already being signed
                // is finished first.
                if (cancelToken.IsCancellationRequested)
                {
                    CancelSigning(files, i);
                    break;
                }

                // Progress is the zero-based index; for example, the third of five files reports 2
                // of 5.
                OnProgress(file, i, files.Length);
                this.SignFile(executor, file);
                // Logs are written and cleared after every file, so each written log covers one
                // file.
                executor.SaveAndFlushLog();
            }
        }
        // Not reached when the body throws. In that case EventRunException is raised instead.
        OnEnd(EventArgs.Empty);
    }

    /// <summary>
    /// Chooses the executor by profile type. PAdES signs with the old-API certificate in cert.Cert,
    /// and the other types sign with cert.NapiCert. Every executor gets the shared protocol list
    /// and the console flag. Any other type throws, which faults the task.
    /// </summary>
    private (ISignFiles Executor, string[] Files) GetSignFile_Executor(SignFilesWorker_Certificate cert, string[] files)
    {
        if (_signProfile!.Type == ProfileWrapper.ProfileType.PAdES)
        {
            ProfilePAdESVO paDES = _signProfile.GetData<ProfilePAdESVO>();
            return (Executor: new SignFiles_PAdES(_fileProtokol, paDES, cert.Cert!.Cert, _isConsoleMode), files);
        }
        else if (_signProfile!.Type == ProfileWrapper.ProfileType.CAdES)
        {
            var command = _signProfile!.GetData<ProfileCAdESVO>();
            return (Executor: new SignFiles_CAdES(_fileProtokol, command, cert.NapiCert!.Cert, _isConsoleMode), files);
        }
        else if (_signProfile!.Type == ProfileWrapper.ProfileType.XAdES)
        {
            var command = _signProfile!.GetData<ProfileXAdESVO>();
            return (Executor: new SignFiles_XAdES(_fileProtokol, command, cert.NapiCert!.Cert, _isConsoleMode), files);
        }
        else if (_signProfile!.Type == ProfileWrapper.ProfileType.ASIC)
        {
            return GetSignFile_Executor_ASICE(cert, files);
        }
        else if (_signProfile!.Type == ProfileWrapper.ProfileType.ABOK)
        {
            var command = _signProfile.GetData<ProfileABOKVO>();
            return (Executor: new SignFiles_ABOK(_fileProtokol, command, cert.NapiCert!.Cert, _isConsoleMode), files);
        }
        else if (_signProfile!.Type == ProfileWrapper.ProfileType.ZPMZ)
        {
            var command = _signProfile.GetData<ProfileZPMZVO>();
            return (Executor: new SignFiles_ZPMZ(_fileProtokol, command, cert.NapiCert!.Cert, _isConsoleMode), files);
        }
        else
        {
            throw new Exception($"Not supported type profile \"{_signProfile.Type}\"");
        }
    }

    private (ISignFiles Executor, string[] Files) GetSignFile_Executor_ASICE(SignFilesWorker_Certificate cert, string[] files)
    {
        var command = _signProfile!.GetData<ProfileASICVO>()!;
        string asiceExt = SignFiles_Base.Helper_GetExtension(command.SignSettings.ASICNameExtension, SignFiles_ASIC.CONST_Default_AsiceExtension);

        // Example: with a.pdf, b.asice and c.asice and the extension .asice, index 1 is found and
        // only b.asice is signed, singly and in place. With no match, every file is packed into
        // one new container in batch mode.
        int indexAsiceSelectFile = FindIndexOfASiCEFile(files, asiceExt);
        if (indexAsiceSelectFile < 0)
        {
            return (Executor: new SignFiles_ASIC(_fileProtokol, command, cert.NapiCert!.Cert, _isConsoleMode, true), files);
        }
        else
        {
            return (Executor: new SignFiles_ASIC(_fileProtokol, command, cert.NapiCert!.Cert, _isConsoleMode, false), Files: new string[] { files[indexAsiceSelectFile] });
        }
    }

    private int FindIndexOfASiCEFile(string[] files, string asiceExt)
    {
        for (int i = 0; i < files.Length; i++)
        {
            // This is a case-insensitive suffix match, and the first hit wins.
            if (files[i].EndsWith(asiceExt, StringComparison.OrdinalIgnoreCase))
            {
                return i;
            }
        }
        return -1;
    }

    private void CancelSigning(string[] files, int indexCanceledFrom)
    {
        // Every file from the given index to the end gets a Cancel entry with no exception.
        for (int i = indexCanceledFrom; i < files.Length; i++)
        {
            string file = files[i];
            string message = "Zrušeno podepsání souboru \"" + file + "\".";
            _fileProtokol.Add(new FileProtokol(Classes.SignFiles.FileProtokol.eState.Cancel, file, message, null));
        }
    }

    
    private Task? _taskCore;
    private void SignFile(ISignFiles signExecutor, string file)
    {
        signExecutor.SignFile(file);
    }

    private void SignFiles(ISignFiles signExecutor, string[] files)
    {
        signExecutor.SignFiles(files);
    }

}
