/*
 * Backs the log section of the settings screen with two actions on the application's local log
 * folder. One zips the folder, wraps the zip as an attachment in a generated e-mail file and opens
 * that file with the shell. The other opens the folder in the shell. Both run inside
 * MethodCaller.Call_WithCatchExeption, so a failure shows an error instead of propagating.
 */
using CommunityToolkit.Mvvm.Input;
using RENBERA.PDFSignerPlus.Classes.WPF;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Windows.Input;

namespace RENBERA.PDFSignerPlus.ViewModel.Controls.Settings
{
    public class LogsSettingsControl_ViewModel : New.CustomBaseViewModel
    {
        public ICommand Command_SendEmail { get; private set; }
        public ICommand Command_OpenLogFolder { get; private set; }

        public LogsSettingsControl_ViewModel() { InitCommands(); }

        public void InitCommands()
        {
            Command_SendEmail = new RelayCommand(Command_SendEmail_Action);
            Command_OpenLogFolder = new RelayCommand(Command_OpenLogFolder_Action);
        }

        private void Command_SendEmail_Action()
        {
            MethodCaller.Call_WithCatchExeption(() =>
            {
                // The folder path is built from the per-user local application data directory; the
                // same expression is repeated in Command_OpenLogFolder_Action.
                string logFolder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), @"renbera\PDFSigner+\log\");
                // A new GUID file name keeps repeated sends from colliding in the shared temp
                // folder.
                string logZipFile = Path.Combine(Shared.Helpers.FileHelper.GetTempFolder("PdfSigner_Zipped"), System.Guid.NewGuid().ToString() + ".zip");
                // Passing false leaves the log folder's own name out of the archive, so the log
                // files sit at the zip root. A missing folder throws here, and the error message
                // is shown.
                ZipFile.CreateFromDirectory(logFolder, logZipFile, CompressionLevel.Optimal, false);
                string fileEml = Utils.EmailAsEml.GenerateForOnlyOutlook("", "Logy z aplikace PdfSigner", "from@sender.example", "helpdesk@vendor.example", ((logZipFile, "logs.zip")));
                // The zip is deleted once the message file has been generated and before the
                // message is opened.
                Shared.Helpers.FileHelper.DeleteFile_NoExeption(logZipFile);
                // With UseShellExecute and the "open" verb, the .eml file opens in whatever
                // program the system associates with that extension.
                Process.Start(new ProcessStartInfo { FileName = fileEml, UseShellExecute = true, Verb = "open" });
            }, true, "Odesání logu selhalo. (odeslání emailu předpokladá přítomnost MS office outlook)");
        }
        private void Command_OpenLogFolder_Action()
        {
            MethodCaller.Call_WithCatchExeption(() =>
            {
                string logFolder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), @"renbera\PDFSigner+\log\");
                Process.Start(new ProcessStartInfo { FileName = logFolder, UseShellExecute = true, Verb = "open" });
            }, true, null);
        }
    }
}
