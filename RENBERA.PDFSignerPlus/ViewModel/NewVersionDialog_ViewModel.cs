/*
 * Backs a dialog that offers a newer application version. Set stores the version info, shows its
 * number and raises a flag when the running version is older than the last compatible one. The
 * download command turns off its button and runs a background task. That task streams the
 * installer from the stored link into a temp file, renames it to .exe, starts it and ends the
 * application. If the task faults, a continuation logs the error, shows a message and turns the
 * button back on.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using RENBERA.PDFSignerPlus.Classes;
using RENBERA.PDFSignerPlus.Classes.WPF;
using RENBERA.PDFSignerPlus.Helpers;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.PDFSignerPlus.ViewModel.New;

namespace RENBERA.PDFSignerPlus.ViewModel {
    class NewVersionDialog_ViewModel : CustomBaseWindowViewModel {

        #region Vars

        /// <summary>
        /// Filled by Set; the download reads its Link, so Set must run before the command.
        /// </summary>
        private VersionInfo _versionInfo;

        #endregion

        #region Propertes

        private bool _show_version_incompatible;
        public bool Show_version_incompatible {
            get => _show_version_incompatible;
            set {
                _show_version_incompatible = value;
                OnPropertyChanged(nameof(Show_version_incompatible));
            }
        }
        private VersionNumber _version_number;
        public VersionNumber Version_number {
            get => _version_number;
            set {
                _version_number = value;
                OnPropertyChanged(nameof(Version_number));
            }
        }
        /// <summary>
        /// Starts true, is cleared when a download starts, and is restored only in the failure
        /// path.
        /// </summary>
        private bool _enable_downloadInstallButton = true;
        public bool Enable_downloadInstallButton {
            get => _enable_downloadInstallButton;
            set {
                _enable_downloadInstallButton = value;
                OnPropertyChanged(nameof(Enable_downloadInstallButton));
            }
        }

        #endregion

        #region Commands

        public ICommand DownloadAndInstallCommand { get; private set; }

        #endregion
        public NewVersionDialog_ViewModel() : base() {
            SharedCommandsInit();
            DownloadAndInstallCommand = new RelayCommand(DownloadAndInstall_Command_Action);
        }

        #region Command actions

        private void DownloadAndInstall_Command_Action() {
            // Turned off first so that repeated clicks cannot start a second download.
            Enable_downloadInstallButton = false;
            var task = new Task(Worker_DownloadAndUpdate);
            // The continuation runs only when the task faults, not on success or cancel. It runs
            // on the thread that completed the task.
            task.ContinueWith(x => Worker_Exception_DownloadAndUpdate(x.Exception), TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously);
            task.Start();
        }

        #endregion

        #region Workers

        private void Worker_DownloadAndUpdate() {
            using (var c = new OverrideCursor(Cursors.Wait)) {
                // GetTempFileName creates the empty file, which is why FileMode.Open works here.
                string nameExe = Path.GetTempFileName();
                using (FileStream fs = new FileStream(nameExe, FileMode.Open)) {
                    // Blocks this worker thread until the whole body has been copied. Leaving the
                    // using block closes the file before the rename.
                    AsyncHelpers.RunSync(async () => await Worker_DownloadAndUpdate_DownloadToStream_async(fs));
                }

                // For example, a temp path ending in .tmp becomes the same path ending in .exe.
                string destFile = Path.ChangeExtension(nameExe, ".exe");
                File.Move(nameExe, destFile);

                System.Diagnostics.Process.Start(destFile);
                Startup.ExitImmediately(0);
            }
        }

        private async Task Worker_DownloadAndUpdate_DownloadToStream_async(Stream outputFileStream) {
            // ResponseHeadersRead returns once the headers arrive, so the body is streamed into
            // the file rather than buffered first.
            var res = await CachedHttpClient.Get().GetAsync(_versionInfo.Link, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
            // The error body is only logged. The thrown exception faults the task and starts the
            // continuation.
            if (res.IsSuccessStatusCode == false) {
                string msg = await res.Content.ReadAsStringAsync().ConfigureAwait(false);
                string msg2 = $"Fail download from \"{_versionInfo.Link}\"";
                LogGlobal.Get().LogError(msg2 + "  Messge: " + msg);
                throw new HttpRequestException(msg2);
            }

            var inputStream = await res.Content.ReadAsStreamAsync().ConfigureAwait(false);
            await inputStream.CopyToAsync(outputFileStream).ConfigureAwait(false);
        }
        private void Worker_Exception_DownloadAndUpdate(Exception ex) {
            LogGlobal.Get().LogError("Selhala instalace nové verze", ex);
            GlobalDialogs.Show_InfoDialog("Chyba: Selhala instalace nové verze.");
            // Marshalled to the UI dispatcher because the continuation runs on a background
            // thread.
            Application.Current.Dispatcher.Invoke(() => {
                Enable_downloadInstallButton = true;
            });
        }

        #endregion


        public void Set(VersionInfo result) {
            Version_number = result.CurrentVersion;

            // A result below zero means the running version is older than the last compatible one.
            // Otherwise the flag is left unchanged.
            if (VersionManager.Current.AppVersion.CompareTo(result.LastCompatible) < 0) { // I.e. smaller
                Show_version_incompatible = true;
            }

            _versionInfo = result;
        }

    }
}
