/*
 * Drives a progress window from messages on the shared WeakReferenceMessenger, each wrapped in a
 * TokenMessage. Each message is handed with this instance's MessageTokenId to
 * RegisterHelper.Filter. NM_Init sets the total and resets the processed count. NM_Update sets the
 * processed count, and NM_Update_Text sets a secondary line. Every update is marshalled onto the
 * UI dispatcher, then the text is rebuilt through a swappable formatter and the percentage is
 * recomputed. The Cancel command sends NM_Cancel under the same token and marks cancellation as
 * pending.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using RENBERA.PDFSignerPlus.Utils.Mvvm;
using RENBERA.PDFSignerPlus.UtilsMvvm;
using RENBERA.PDFSignerPlus.ViewModel.New;
using System;
using System.Windows;
using System.Windows.Input;

namespace RENBERA.PDFSignerPlus.ViewModel.Windows.General
{
    internal class UniversalProgressWindow_ViewModel : CustomBaseWindowViewModel
    {
        #region Properties Form

        /// <summary>
        /// Builds the main progress line from the processed and total counts; it is replaced only
        /// through Set_ProgressTextAction.
        /// </summary>
        private ProgressTextDelegate _progressTextAction;
        /// <summary>
        /// Set to true by CancelClick; nothing in this class sets it back to false.
        /// </summary>
        public bool Form_CancelPending
        {
            get { return _Form_CancelPending; }
            set
            {
                _Form_CancelPending = value;
                OnPropertyChanged(nameof(Form_CancelPending));
            }
        }
        private bool _Form_CancelPending;


        public int Form_TotalFiles
        {
            get { return _Form_TotalCountFiles; }
            set
            {
                _Form_TotalCountFiles = value;
                OnPropertyChanged(nameof(Form_TotalFiles));
            }
        }
        private int _Form_TotalCountFiles;

        public int Form_ProcessedCountFiles
        {
            get { return _Form_ProcessedCountFiles; }
            set
            {
                _Form_ProcessedCountFiles = value;
                OnPropertyChanged(nameof(Form_ProcessedCountFiles));
            }
        }
        private int _Form_ProcessedCountFiles;

        public string Form_Title
        {
            get => _Form_Title;
            set
            {
                _Form_Title = value;
                OnPropertyChanged(nameof(Form_Title));
            }
        }
        private string _Form_Title;

        public string Form_ProgressTextInfo
        {
            get { return _Form_ProgressTextInfo; }
            set { _Form_ProgressTextInfo = value; OnPropertyChanged(nameof(Form_ProgressTextInfo)); }
        }
        private string _Form_ProgressTextInfo;

        public string Form_ProgressTextInfo_Secondary
        {
            get { return _Form_ProgressTextInfo_Secondary; }
            set
            {
                _Form_ProgressTextInfo_Secondary = value;
                OnPropertyChanged(nameof(Form_ProgressTextInfo_Secondary));
            }
        }
        private string _Form_ProgressTextInfo_Secondary;

        public int Form_ProgressIndicator
        {
            get { return _Form_ProgressIndicator; }
            set { _Form_ProgressIndicator = value; OnPropertyChanged(nameof(Form_ProgressIndicator)); }
        }
        private int _Form_ProgressIndicator;


        #endregion

        #region Commands
        public ICommand CancelCommand { get; private set; }
        #endregion

        #region Messages

        /// <summary>
        /// Starts a run: NMR_Init takes TotalCount as the total and resets the processed count to
        /// zero.
        /// </summary>
        public class NM_Init
        {
            public int TotalCount;
            public NM_Init(int totalCount)
            {
                TotalCount = totalCount;
            }
        }

        /// <summary>
        /// ProgressCount is the absolute number processed so far, not an increment; the
        /// parameterless constructor leaves it at 0.
        /// </summary>
        public class NM_Update
        {
            public int ProgressCount;
            public NM_Update(int progressCount)
            {
                ProgressCount = progressCount;
            }

            public NM_Update()
            {

            }
        }

        public class NM_Update_Text
        {
            public string Text;
            public NM_Update_Text(string text)
            {
                Text = text;
            }
            public NM_Update_Text()
            {

            }
        }

        public class NM_Cancel
        {
            public NM_Cancel()
            {

            }
        }
        #endregion
        #region Delegates

        /// <summary>
        /// Receives the processed count first and the total second.
        /// </summary>
        public delegate string ProgressTextDelegate(int progressCount, int totalCount);
        #endregion
        /// <summary>
        /// WeakReferenceMessenger holds recipients weakly, so registering here does not by itself
        /// keep this view model alive.
        /// </summary>
        private CommunityToolkit.Mvvm.Messaging.IMessenger _messenger = CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default;

        #region Constructor

        public UniversalProgressWindow_ViewModel()
        {
            // The id is created before the registrations below and before any cancel message, so
            // both sides use the same token for this instance.
            MessageTokenId = Guid.NewGuid();

            SharedCommandsInit();

            CancelCommand = new RelayCommand(CancelClick);

            // The default formatter gives, for example, 3 and 10 as "Zpracováno 3 z 10".
            _progressTextAction = (progress, total) =>
            {
                return string.Format("Zpracováno {0} z {1}", progress, total);
            };
            // Both counts are still 0 here, so the initial text reads "Zpracováno 0 z 0".
            Form_ProgressTextInfo = _progressTextAction(Form_ProcessedCountFiles, Form_TotalFiles);

            Register_MessageNotifications();
            Form_ProgressTextInfo_Secondary = string.Empty;
        }

        /// <summary>
        /// A null argument keeps the current formatter. A new formatter changes the text only from
        /// the next NM_Init or NM_Update, not the text already shown.
        /// </summary>
        public void Set_ProgressTextAction(ProgressTextDelegate action)
        {
            if (action != null)
                _progressTextAction = action;
        }

        public void Register_MessageNotifications()
        {
            _messenger.Register<UniversalProgressWindow_ViewModel, TokenMessage<NM_Init>>(this, (r, m) =>
            {
                RegisterHelper.Filter(this.MessageTokenId, r, m, NMR_Init);
            });

            _messenger.Register<UniversalProgressWindow_ViewModel, TokenMessage<NM_Update>>(this, (r, m) =>
            {
                RegisterHelper.Filter(this.MessageTokenId, r, m, NMR_Update);
            });

            _messenger.Register<UniversalProgressWindow_ViewModel, TokenMessage<NM_Update_Text>>(this, (r, m) =>
            {
                RegisterHelper.Filter(this.MessageTokenId, r, m, NMR_Update_Text);
            });
        }

        private void NMR_Init(UniversalProgressWindow_ViewModel vm, TokenMessage<NM_Init> msg)
        {
            // Invoke runs the update on the UI thread and blocks the sending thread until it
            // finishes.
            Application.Current.Dispatcher.Invoke(() =>
            {
                vm.Form_TotalFiles = msg.Content.TotalCount;
                // The processed count is reset before the text and percentage are rebuilt, so a
                // second NM_Init restarts the display from zero.
                vm.Form_ProcessedCountFiles = 0;
                vm.Form_ProgressTextInfo = vm._progressTextAction(vm.Form_ProcessedCountFiles, vm.Form_TotalFiles);
                vm.Helper_UpdateIndicator();
            });
        }

        private void NMR_Update(UniversalProgressWindow_ViewModel vm, TokenMessage<NM_Update> msg)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                vm.Form_ProcessedCountFiles = msg.Content.ProgressCount;
                // The total from the last NM_Init is used here; before any NM_Init it is 0, so the
                // indicator stays at 0.
                vm.Form_ProgressTextInfo = vm._progressTextAction(vm.Form_ProcessedCountFiles, vm.Form_TotalFiles);
                vm.Helper_UpdateIndicator();
            });
        }

        private void NMR_Update_Text(UniversalProgressWindow_ViewModel vm, TokenMessage<NM_Update_Text> msg)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                vm.Form_ProgressTextInfo_Secondary = msg.Content.Text;
            });
        }

        #endregion

        #region Action commands

        #endregion

        #region Other Metods

        private void CancelClick()
        {
            // This instance does not register for NM_Cancel, so the message only reaches other
            // listeners that filter on the same token.
            _messenger.Send(new TokenMessage<NM_Cancel>(this.MessageTokenId, new NM_Cancel()));
            Form_CancelPending = true;
        }

        private void Helper_UpdateIndicator()
        {
            // The result is an integer percentage rounded down: 3 of 8 gives 300 / 8 = 37. A zero
            // total gives 0 and avoids division by zero. The value is not capped, so a processed
            // count above the total yields more than 100.
            int newIndicator = 0;

            if (_Form_TotalCountFiles > 0)
            {
                newIndicator = _Form_ProcessedCountFiles * 100 / _Form_TotalCountFiles;
            }
           
            this.Form_ProgressIndicator = newIndicator;
        }
        #endregion
    }
}
