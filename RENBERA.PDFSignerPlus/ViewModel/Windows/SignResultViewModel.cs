/*
 * Backs the window that reports the outcome of a signing run. SetResult fills the bound protocol
 * list and derives the overall flag and the success and failure counts. When the window loads and
 * every item succeeded, it closes itself after five seconds, and also closes the main window when
 * the app was started by drag and drop. SaveProtocol lets the user pick a text file and writes the
 * list, the counts and a timestamp to it.
 */
using CommunityToolkit.Mvvm.Input;
using RENBERA.PDFSignerPlus.Classes;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.PDFSignerPlus.ViewModel.New;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace RENBERA.PDFSignerPlus.ViewModel.Windows
{
    public class SignResultViewModel : CustomBaseWindowViewModel
    {
        private ObservableCollection<Models.SignResultModels.SignResultItem_Model> _SignProtokol;
        public ObservableCollection<Models.SignResultModels.SignResultItem_Model> SignProtokol
        {
            get { return _SignProtokol; }
            set { _SignProtokol = value; OnPropertyChanged(nameof(SignProtokol)); }
        }

        private bool _IsTotalSignOk;
        public bool IsTotalSignOk
        {
            get { return _IsTotalSignOk; }
            set { _IsTotalSignOk = value; OnPropertyChanged(nameof(IsTotalSignOk)); }
        }

        private Int32 _CountSuccess;
        public Int32 CountSuccess
        {
            get { return _CountSuccess; }
            set { _CountSuccess = value; OnPropertyChanged(nameof(CountSuccess)); }
        }

        private Int32 _CountFail;
        public Int32 CountFail
        {
            get { return _CountFail; }
            set { _CountFail = value; OnPropertyChanged(nameof(CountFail)); }
        }

        #region Commands

        public ICommand CloseWindowCommand { get; private set; }

        public ICommand SaveProtocolCommand { get; private set; }

        public ICommand LoadedWindowCommand { get; private set; }

        #endregion

        /// <summary>
        /// The collection is created once here and is only cleared and refilled later, so bindings
        /// to SignProtokol keep pointing at the same instance.
        /// </summary>
        public SignResultViewModel()
        {
            _SignProtokol = new ObservableCollection<Models.SignResultModels.SignResultItem_Model>();

            CloseWindowCommand = new RelayCommand<Window>(CloseWindow);
            SaveProtocolCommand = new RelayCommand(SaveProtocol);
            LoadedWindowCommand = new RelayCommand<Window>(LoadedWindow);

            WindowBasicSettings.ShowMinimize = true;

            SharedCommandsInit();
        }

        /// <summary>
        /// Uzavře okno
        /// </summary>
        /// <param name="window"></param>
        private void CloseWindow(Window window)
        {
            // The window arrives as the command parameter and may be null when the binding
            // supplies none.
            if (window is not null)
                window.Close();
        }

        /// <summary>
        /// Provede po spuštění okna
        /// </summary>
        /// <param name="window"></param>
        private void LoadedWindow(Window window)
        {
            // Reads the field set by SetResult, so SetResult must run before the window loads for
            // the auto-close to happen.
            if (_IsTotalSignOk)
                Helper_CloseWindowAfterLittleTime(window);
        }

        private void Helper_CloseWindowAfterLittleTime(Window window)
        {
            // The delay finishes off the UI thread, so the closing work is marshalled through the
            // window's Dispatcher, because WPF windows may only be closed on the thread that owns
            // them.
            Task.Delay(5000)
                  .ContinueWith(t => window.Dispatcher.Invoke(() =>
                  {
                      //Pokud je app spustěna z ikony -> ukonci
                      if (ShareSettings.AppStartBy_DragAndDrop)
                          Application.Current.MainWindow.Close();

                      if (window is not null)
                          window.Close();
                  }));
        }

        /// <summary>
        /// Uloží protokol o podepsání
        /// </summary>
        private void SaveProtocol()
        {
            try
            {
                //Vyber cilovy soubor
                Microsoft.Win32.SaveFileDialog saveFileDialog = new()
                {
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    AddExtension = true,
                    Filter = "Text files(*.txt) | *.txt | All files(*.*) | *.*",
                    DefaultExt = "*.txt",
                };

                // ShowDialog returns a nullable bool, and only an explicit true (the user
                // confirmed a file name) leads to writing.
                var _saveOk = saveFileDialog.ShowDialog();

                if (_saveOk is not null && _saveOk == true)
                {
                    SaveProtocolToFile(saveFileDialog.FileName);
                }
            }
            catch (Exception e)
            {
                // Any failure, whether from the dialog or from writing the file, is logged and
                // reported to the user instead of escaping the command.
                LogGlobal.Get().LogError(e);

                GlobalDialogs.Show_InfoDialog("Nasala chyba během ukládání");
            }
        }

        public void SetResult(IEnumerable<Models.SignResultModels.SignResultItem_Model> data)
        {
            _SignProtokol.Clear();

            foreach (var _item in data)
            {
                _SignProtokol.Add(_item);
            }

            // Example: three items with two successes give IsTotalSignOk false, CountSuccess 2 and
            // CountFail 1. An empty sequence makes All return true, so an empty result counts as
            // fully successful and triggers the auto-close on load.
            IsTotalSignOk = data.All(x => x.Success);
            CountSuccess = data.Where(x => x.Success).Count();
            CountFail = data.Where(x => !x.Success).Count();
        }

        /// <summary>
        /// FileMode.Create overwrites an existing file, and the using declarations dispose the
        /// writer and then the stream at the end of the method, flushing the buffered text.
        /// </summary>
        private void SaveProtocolToFile(string fileName)
        {
            using FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write);
            using StreamWriter sw = new StreamWriter(fs, Encoding.UTF8);

            //HEADER
            sw.WriteLine($"Vytvořeno pomocí PDFSigner+ verze {VersionManager.Current.AppVersion}");
            sw.WriteLine();
            sw.WriteLine();

            //Vypsani vysledku
            foreach (var _item in _SignProtokol)
            {
                // Line breaks in the exception text become spaces, so each exception takes a
                // single line in the protocol.
                string _exceptionText = _item.Exception is null ? string.Empty : _item.Exception.ToString().Replace("\n", " ").Replace("\r", " ");

                // Each item produces a "file,message" line, an optional Exception line and a blank
                // separator.
                sw.WriteLine($"{_item.File},{_item.Message}");

                if (_item.Exception != null)
                    sw.WriteLine($"Exception: {_exceptionText}");

                sw.WriteLine();
            }

            sw.WriteLine();
            sw.WriteLine();
            // The totals come from the counts computed in SetResult and are not recounted from the
            // list.
            sw.WriteLine($"Podepsáno v pořádku: {_CountSuccess} chyb: {_CountFail}");

            sw.WriteLine($"Datum operace: {DateTime.Now:dd.MM.yyyy HH:mm:ss} ");
        }
    }
}
