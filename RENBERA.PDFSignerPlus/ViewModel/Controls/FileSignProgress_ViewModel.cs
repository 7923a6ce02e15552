/*
 * Tracks a batch file-signing run for a progress control and lets the user ask for cancellation.
 * Once Register_MessageNotifications has been called, int notifications set the total or processed
 * file count and recompute a percentage, while Visibility notifications show or hide the control.
 * Each incoming message goes through RegisterHelper.Filter with this instance's MessageTokenId
 * before it reaches a handler. Cancelling sends a message carrying ParentTokenId and marks
 * CancelPending.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using RENBERA.PDFSignerPlus.UtilsMvvm;
using System;
using System.Windows;
using System.Windows.Input;

namespace RENBERA.PDFSignerPlus.ViewModel.Controls
{
    public class FileSignProgress_ViewModel : ViewModel.New.CustomBaseWindowViewModel
    {

        /// <summary>
        /// Notification strings the handlers compare against. Init and Set arrive with an int
        /// payload and SetVisibility with a Visibility payload. A message with any other string is
        /// ignored.
        /// </summary>
        public const string CONST_MessageAction_Init = "Init";
        public const string CONST_MessageAction_Set = "Set";
        public const string CONST_MessageAction_SetVisibility = "SetVisibility";

        /// <summary>
        /// Token sent with the cancel message in CancelClick. Incoming messages are filtered by
        /// MessageTokenId, not by this value.
        /// </summary>
        public Guid ParentTokenId { get; set; }

        private bool _CancelPending;

        private IMessenger _messenger = WeakReferenceMessenger.Default;

        public bool CancelPending { get { return this._CancelPending; } set { _CancelPending = value; OnPropertyChanged(nameof(CancelPending)); } }

        private int _TotalCountFiles;
        public int TotalFiles { get { return this._TotalCountFiles; } set { _TotalCountFiles = value; OnPropertyChanged(nameof(TotalFiles)); } }

        private int _ProcessedCountFiles;
        public int ProcessedCountFiles { get { return this._ProcessedCountFiles; } set { _ProcessedCountFiles = value; OnPropertyChanged(nameof(ProcessedCountFiles)); } }

        private int _ProgressIndicator;
        public int ProgressIndicator { get { return this._ProgressIndicator; } set { _ProgressIndicator = value; OnPropertyChanged(nameof(ProgressIndicator)); } }

        private bool _Visible;
        public bool Visible { get { return this._Visible; } set { _Visible = value; OnPropertyChanged(nameof(Visible)); } }

        private Visibility _Visibility = Visibility.Collapsed;
        /// <summary>
        /// Setting Visibility also sets Visible, which is true only for Visibility.Visible.
        /// Collapsed and Hidden both give false, so the two bound properties always agree.
        /// </summary>
        public Visibility Visibility { get { return this._Visibility; } set { _Visibility = value; Visible = value == Visibility.Visible; OnPropertyChanged(nameof(Visibility)); } }

        public ICommand CancelCommand { get; private set; }

        public FileSignProgress_ViewModel()
        {
            CancelCommand = new RelayCommand(CancelClick);
        }

        /// <summary>
        /// Must be called before any progress message is sent, or the message goes unhandled. Both
        /// registrations use this instance as recipient on the default weak-reference messenger, so
        /// the registrations do not keep the view model alive.
        /// </summary>
        public void Register_MessageNotifications()
        {
            _messenger.Register<FileSignProgress_ViewModel, NotificationMessage<int>>(this, (r, m) => RENBERA.PDFSignerPlus.Utils.Mvvm.RegisterHelper.Filter(MessageTokenId, r, m, NotificationMessageReceived));
            _messenger.Register<FileSignProgress_ViewModel, NotificationMessage<Visibility>>(this, (r, m) => RENBERA.PDFSignerPlus.Utils.Mvvm.RegisterHelper.Filter(MessageTokenId, r, m, NotificationMessageReceived));
        }

        private void NotificationMessageReceived(FileSignProgress_ViewModel vm, NotificationMessage<int> msg)
        {
            // Init starts a new run. The total comes from the payload and the processed count goes
            // back to 0, so the indicator reads 0.
            if (msg.Notification == CONST_MessageAction_Init)
            {
                vm.TotalFiles = msg.Content;
                vm.ProcessedCountFiles = 0;
                vm.Helper_UpdateIndicator();
                return;
            }
            if (msg.Notification == CONST_MessageAction_Set)
            {
                vm.ProcessedCountFiles = msg.Content;
                vm.Helper_UpdateIndicator();
                return;
            }
        }
        private void NotificationMessageReceived(FileSignProgress_ViewModel vm, NotificationMessage<Visibility> msg)
        {
            if (msg.Notification == CONST_MessageAction_SetVisibility)
            {
                vm.Visibility = msg.Content;
                return;
            }
        }

        private void CancelClick()
        {
            _messenger.Send(new NotificationMessage(ParentTokenId, MainViewModel.CONST_MessageAction_CancelSigningFiles));
            CancelPending = true;
        }
        /// <summary>
        /// Gives an integer percentage, truncated: 3 of 7 files gives 100*3/7 = 42. Multiplying
        /// before dividing matters, because 3/7*100 would be 0 in integer arithmetic. A total of 0
        /// leaves the indicator at 0 instead of dividing by zero.
        /// </summary>
        void Helper_UpdateIndicator()
        {
            var progressIndicator = 0;
            if (_TotalCountFiles > 0)
            {
                progressIndicator = 100 * _ProcessedCountFiles / _TotalCountFiles;
            }


            ProgressIndicator = progressIndicator;
        }
    }
}
