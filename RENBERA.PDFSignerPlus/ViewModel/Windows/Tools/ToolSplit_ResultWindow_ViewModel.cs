/*
 * Holds the per-file results of a split operation for a result window. SetResult copies the items
 * into an observable list and derives an all-succeeded flag plus success and failure counts. When
 * the window loads and every item succeeded, a two-second delayed dispatch to the window's thread
 * is scheduled.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using RENBERA.PDFSignerPlus.ViewModel.New;

namespace RENBERA.PDFSignerPlus.ViewModel.Windows.Tools
{
    internal class ToolSplit_ResultWindow_ViewModel : CustomBaseWindowViewModel
    {
        /// <summary>
        /// The same collection instance is kept for the object's lifetime, and SetResult only
        /// clears and refills it. Replacing it through the SignProtokol setter would stop SetResult
        /// from updating the bound list.
        /// </summary>
        private ObservableCollection<ResultItem_Model> _SignProtokol;
        private bool _IsTotalSignOk;
        private int _CountSuccess;
        private int _CountFail;

        public ObservableCollection<ResultItem_Model> SignProtokol
        {
            get { return _SignProtokol; }
            set
            {
                _SignProtokol = value;
                OnPropertyChanged(nameof(SignProtokol));
            }
        }

        public bool IsTotalSignOk
        {
            get { return _IsTotalSignOk; }
            set { _IsTotalSignOk = value; OnPropertyChanged(nameof(IsTotalSignOk)); }
        }

        public int CountSuccess
        {
            get { return _CountSuccess; }
            set { _CountSuccess = value; OnPropertyChanged(nameof(CountSuccess)); }
        }
        public int CountFail
        {
            get { return _CountFail; }
            set { _CountFail = value; OnPropertyChanged(nameof(CountFail)); }
        }

        #region Commands in the window
        public ICommand CloseWindowCommand { get; private set; }
        public ICommand LoadedWindowCommand { get; private set; }

        #endregion
        #region Constructor
        public ToolSplit_ResultWindow_ViewModel()
        {
            _SignProtokol = new ObservableCollection<ResultItem_Model>();
            CloseWindowCommand = new RelayCommand<Window>(CloseWindow);
            LoadedWindowCommand = new RelayCommand<Window>(LoadedWindow);

            // This setting is made before SharedCommandsInit runs.
            WindowBasicSettings.ShowMinimize = true; // tady muzu predem nastavi rozsirene moznosti okna 
            SharedCommandsInit();
        }

        #endregion
        #region Metods

        private void CloseWindow(Window window)
        {
            if (window != null)
            {
                window.Close();
            }
        }

        /// <summary>
        /// This reads the flag set by SetResult, so SetResult must run before the window's Loaded
        /// event to have any effect.
        /// </summary>
        private void LoadedWindow(Window window)
        {
            if (_IsTotalSignOk)
            {
                Helper_CloseWindowAfterLittleTime(window);
            }
        }

        private void Helper_CloseWindowAfterLittleTime(Window window)
        {
            // The delay continuation runs on a thread-pool thread, so any work on the window goes
            // through its Dispatcher.
            Task.Delay(2000).ContinueWith(t =>
            {
                window.Dispatcher.Invoke(() =>
                {
                });
            });
        }
        #endregion

        /// <summary>
        /// data is enumerated four times, so it should be a collection rather than a one-shot
        /// sequence. For example, three items with two successes give CountSuccess 2, CountFail 1
        /// and IsTotalSignOk false. An empty input gives true with both counts at 0, because All is
        /// true for no items.
        /// </summary>
        public void SetResult(IEnumerable<ResultItem_Model> data)
        {
            _SignProtokol.Clear();
            foreach (var item in data)
            {
                _SignProtokol.Add(item);
            }

            IsTotalSignOk = data.All(x => x.Success);
            CountSuccess = data.Where(x => x.Success).Count();
            CountFail = data.Where(x => !x.Success).Count();
        }

        public class ResultItem_Model
        {
            public bool Success { get; set; }
            public string File { get; set; }
            public string Message { get; set; }

            public ResultItem_Model(bool success, string file, string message)
            {
                Success = success;
                File = file;
                Message = message;
            }
        }
    }
}
