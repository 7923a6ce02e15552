/*
 * Backs the main archiving window. It owns an ArchivationLog_ViewModel for the archiving log and
 * opens the scheduler settings and the task list as modal child windows. The log view model is
 * created in the constructor but initialised and loaded only when the window's loaded command
 * runs, after it has received the owner window. When the task list closes, the log's task filter
 * is refreshed, because tasks may have been added, changed or removed there.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using System.Windows.Input;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

using RENBERA.PDFSignerPlus.Utils.Mvvm;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.PDFSignerPlus.Classes;
using RENBERA.PDFSignerPlus.Classes.ViewModelBOs;
using RENBERA.PDFSignerPlus.Classes.Settings;
using RENBERA.PDFSignerPlus.Views;
using RENBERA.PDFSignerPlus.Classes.WPF;
using RENBERA.PDFSignerPlus.UtilsMvvm;
using RENBERA.Shared.Utils;
using Microsoft.Win32;
using RENBERA.PDFSignerPlus.Classes.ViewModelBOs.ArchivationLT;
using RENBERA.PDFSignerPlus.Views.Windows.ArchivationLT;
using RENBERA.PDFSignerPlus.ViewModel.Controls.ArchivationLT;

namespace RENBERA.PDFSignerPlus.ViewModel.Windows.ArchivationLT
{
    internal class ArchivationLTWindow_ViewModel : ViewModel.New.CustomBaseWindowViewModel
    {
        private ArchivationLog_ViewModel _formModel_ArchivationLog = null;
        public ArchivationLog_ViewModel FormModel_ArchivationLog { get { return _formModel_ArchivationLog; } set { _formModel_ArchivationLog = value; OnPropertyChanged(nameof(FormModel_ArchivationLog)); } }


        public ICommand Command_SchedulerSettings { get; private set; }
        public ICommand Command_ArchivationSettings { get; private set; }
        public ICommand Command_WindowLoaded { get; private set; }
        public ICommand Command_RefreshLog { get; private set; }

        public ArchivationLTWindow_ViewModel()
        {
           SharedCommandsInit();

            WindowBasicSettings.ShowMaximizeRestore = true;
            WindowBasicSettings.ShowMinimize = true;

            InitCommands();
            // Each instance gets a new MessageTokenId, so two open windows do not share a token.
            MessageTokenId = Guid.NewGuid();
            // Assigned to the field inside the constructor, so no change notification is raised.
            // The view reads the property when it binds.
            _formModel_ArchivationLog = new ArchivationLog_ViewModel();
        }

        private void InitCommands()
        {

            Command_SchedulerSettings = new RelayCommand(Command_SchedulerSettings_Action);
            Command_ArchivationSettings = new RelayCommand(Command_ArchivationSettings_Action);
            Command_WindowLoaded = new RelayCommand(Command_WindowLoaded_Action);
            Command_RefreshLog = new RelayCommand(Command_RefreshLog_Action);
            
        }

        private void Command_SchedulerSettings_Action()
        {
            var windowModel = new ALTSchedulerSettings_ViewModel();
            var window = new ALTSchedulerSettings(windowModel);
            window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            Views.WindowHelpers.SetOwners(window, windowModel, OwnerWindow); // https://stackoverflow.com/questions/19312485/how-do-i-get-a-reference-to-a-window-from-viewmodel-in-wpf-mvvm
            // ShowDialog blocks until the scheduler window closes, and nothing here is refreshed
            // afterwards.
            window.ShowDialog();
        }
        private void Command_RefreshLog_Action()
        {
            _formModel_ArchivationLog.Reload();
        }
        /// <summary>
        /// The task list is modal, so the filter refresh below runs only after the user has closed
        /// it.
        /// </summary>
        private void Command_ArchivationSettings_Action()
        {
            var windowModel = new ArchivationLTTaskListWindow_ViewModel();
            var window = new ArchivationLTTaskList(windowModel);
            window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            Views.WindowHelpers.SetOwners(window, windowModel, OwnerWindow); // https://stackoverflow.com/questions/19312485/how-do-i-get-a-reference-to-a-window-from-viewmodel-in-wpf-mvvm
            window.ShowDialog();
            _formModel_ArchivationLog.RefreshComboboxFilter(); //reload list of tasks, maybe data change
        }

        /// <summary>
        /// The owner window is handed to the log before Init, and Reload runs only after Init has
        /// completed.
        /// </summary>
        private void Command_WindowLoaded_Action()
        {
            _formModel_ArchivationLog.OwnerWindow = OwnerWindow;
            _formModel_ArchivationLog.Init();
            _formModel_ArchivationLog.Reload();
        }



    }
}
