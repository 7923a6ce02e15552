/*
 * Backs a window that shows a task's error text and lets the user save it as a text file. The save
 * command asks for a file name, then writes a version header followed by Message. Dialog or write
 * errors are logged and reported in an info dialog instead of propagating.
 */
using CommunityToolkit.Mvvm.Input;
using RENBERA.PDFSignerPlus.Classes;
using RENBERA.PDFSignerPlus.Utils;
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace RENBERA.PDFSignerPlus.ViewModel.Windows.ArchivationLT
{
    internal class TaskDetailErrorWindow_ViewModel : ViewModel.New.CustomBaseWindowViewModel
    {
        public ICommand CloseWindowCommand { get; private set; }
        public ICommand SaveProtocolCommand { get; private set; }
        public PropertyModelView<string> Message { get; set; } = new PropertyModelView<string>();

        public TaskDetailErrorWindow_ViewModel()
        {
            // The window to close arrives as the command parameter, and a null parameter is
            // ignored.
            CloseWindowCommand = new RelayCommand<Window>((window) => CloseWindow(window));
            SaveProtocolCommand = new RelayCommand(Command_SaveProtocol_Action);

            SharedCommandsInit();
        }
        private void CloseWindow(Window window)
        {
            if (window != null)
                window.Close();
        }
        private void Command_SaveProtocol_Action()
        {
            try
            {
                // The dialog starts in the user's Documents folder. AddExtension together with
                // DefaultExt appends an extension when the user types a name without one.
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog
                {
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    AddExtension = true,
                    Filter = "Text files(*.txt) | *.txt | All files(*.*) | *.*",
                    DefaultExt = "*.txt",
                };

                bool? result = saveFileDialog.ShowDialog();
                // ShowDialog returns false or null when the user cancels, and then nothing is
                // written.
                if (result.HasValue && result.Value)
                {
                    SaveProtocolToFile(saveFileDialog.FileName);
                }
            }
            catch (Exception ex)
            {
                LogGlobal.Get().LogError(ex);
                GlobalDialogs.Show_InfoDialog($"Nasala chyba během ukládání");
                return;
            }
        }

        private void SaveProtocolToFile(string fileName)
        {
            // FileMode.Create overwrites an existing file. The writer uses Encoding.UTF8, which
            // writes a byte-order mark. Its using declaration ends with the enclosing block, so
            // the writer flushes before the stream closes. The output is a version line, two blank
            // lines, then the message.
            using (var fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                using StreamWriter sw = new StreamWriter(fs, Encoding.UTF8);
                sw.WriteLine($"Vytvořeno pomocí PDFSigner+ verze {VersionManager.Current.AppVersion}");
                sw.WriteLine();
                sw.WriteLine();
                sw.WriteLine(Message.Value);
            }
        }
    }
}
