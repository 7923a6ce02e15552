/*
 * View model for a settings window that controls the scheduler task behind the archivation run,
 * through WinSchedulerManager.Current. The task's repeat interval is edited as four byte fields
 * (days, hours, minutes, seconds), which are turned into a TimeSpan when the task is created and
 * split back out of one when it is read. Each command that changes the task runs in its own
 * MethodCaller.Call_WithCatchExeption block, followed by a second such block that calls
 * ReloadTaskData. That way the form is refreshed from the task's real state even if the change
 * threw.
 */
using RENBERA.PDFSignerPlus.Classes;
using RENBERA.PDFSignerPlus.Classes.WPF;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.PDFSignerPlus.ViewModel.New;
using RENBERA.Shared.Helpers;
using System;
using System.Windows.Input;

namespace RENBERA.PDFSignerPlus.ViewModel.Windows.ArchivationLT
{
    class ALTSchedulerSettings_ViewModel : CustomBaseWindowViewModel
    {
        /// <summary>
        /// Each interval part is a byte, so a single field holds 0 to 255; GetIntervalTimeSpan
        /// combines the four parts and SetIntervalTimeSpan splits a TimeSpan back into them.
        /// </summary>
        public PropertyModelView<byte> Form_Interval_Days { get; set; } = new PropertyModelView<byte>();
        public PropertyModelView<byte> Form_Interval_Hours { get; set; } = new PropertyModelView<byte>();
        public PropertyModelView<byte> Form_Interval_Minutes { get; set; } = new PropertyModelView<byte>();
        public PropertyModelView<byte> Form_Interval_Secs { get; set; } = new PropertyModelView<byte>();
        public PropertyModelView<DateTime> Form_LastRunTime { get; set; } = new PropertyModelView<DateTime>();
        public PropertyModelView<DateTime> Form_NextRunTime { get; set; } = new PropertyModelView<DateTime>();
        /// <summary>
        /// Form_Enabled and Form_Disabled are always set together as opposites, by both
        /// ReloadTaskData and ClearForm.
        /// </summary>
        public PropertyModelView<bool> Form_Enabled { get; set; } = new PropertyModelView<bool>();
        public PropertyModelView<bool> Form_Disabled { get; set; } = new PropertyModelView<bool>();

        public ALTSchedulerSettings_ViewModel()
        {
            // Sets up the base window's shared commands before this view model's own commands are
            // created.
            SharedCommandsInit();
            InitCommands();
        }

        public ICommand Command_ActivateSTask { get; private set; }
        public ICommand Command_DeactivateSTask { get; private set; }
        public ICommand Command_RunArchivation { get; private set; }
        public ICommand Command_WindowLoaded { get; private set; }
        public ICommand Command_SetInterval { get; private set; }

        private void InitCommands()
        {
            Command_ActivateSTask = new CommunityToolkit.Mvvm.Input.RelayCommand(Command_ActivateSTask_Action);
            Command_DeactivateSTask = new CommunityToolkit.Mvvm.Input.RelayCommand(Command_DeactivateSTask_Action);
            Command_RunArchivation = new CommunityToolkit.Mvvm.Input.RelayCommand(Command_RunArchivation_Action);
            Command_WindowLoaded = new CommunityToolkit.Mvvm.Input.RelayCommand(Command_WindowLoaded_Action);
            Command_SetInterval = new CommunityToolkit.Mvvm.Input.RelayCommand(Command_SetInterval_Action);
        }

        /// <summary>
        /// If the task already exists, it is only re-enabled and keeps its stored interval;
        /// otherwise a new enabled task is created with the interval currently in the form.
        /// </summary>
        private void Command_ActivateSTask_Action()
        {
            MethodCaller.Call_WithCatchExeption(() =>
            {
                if (WinSchedulerManager.Current.ExistTask())
                {
                    WinSchedulerManager.Current.SetTaskEnable(true);
                }
                else
                {
                    WinSchedulerManager.Current.ScheduleArchivation(GetIntervalTimeSpan(), true);
                }
            });

            // Runs in a separate catching block so the form still reloads when enabling or
            // creating the task failed.
            MethodCaller.Call_WithCatchExeption(() =>
            {
                ReloadTaskData();
            });
        }

        /// <summary>
        /// If no task exists, nothing is changed, and the reload then resets the form through
        /// ClearForm.
        /// </summary>
        private void Command_DeactivateSTask_Action()
        {
            MethodCaller.Call_WithCatchExeption(() =>
            {
                if (WinSchedulerManager.Current.ExistTask())
                {
                    WinSchedulerManager.Current.SetTaskEnable(false);
                }
            });

            MethodCaller.Call_WithCatchExeption(() =>
            {
                ReloadTaskData();
            });
        }

        /// <summary>
        /// Starts the program file in a new process with the argument "archService", so archivation
        /// runs at once, apart from the schedule.
        /// </summary>
        private void Command_RunArchivation_Action()
        {
            string exePath = WinSchedulerManager.Get_ProgramFile();
            try
            {
                System.Diagnostics.Process.Start(exePath, "archService");
            }
            catch { }



            GlobalDialogs.Show_InfoDialog("Archivace", "Archivace spuštěna.");
        }

        private void Command_WindowLoaded_Action()
        {
            MethodCaller.Call_WithCatchExeption(() =>
            {
                ReloadTaskData();
            });
        }

        /// <summary>
        /// The interval is changed by deleting the task and creating it again. Enabled is read
        /// before Delete so the new task keeps the old on or off state. If no task exists, this
        /// only reloads the form and creates nothing.
        /// </summary>
        private void Command_SetInterval_Action()
        {
            MethodCaller.Call_WithCatchExeption(() =>
            {
                if (WinSchedulerManager.Current.ExistTask())
                {
                    var basicInfo = WinSchedulerManager.Current.GetTaskBasicInfo();
                    bool isEnabled_AscTask = basicInfo.Enabled;

                    WinSchedulerManager.Current.Delete();
                    WinSchedulerManager.Current.ScheduleArchivation(GetIntervalTimeSpan(),
                        isEnabled_AscTask);
                }
            });


            MethodCaller.Call_WithCatchExeption(() =>
            {
                ReloadTaskData();
            });
        }


        /// <summary>
        /// Fills the form from the task's basic info, or resets it through ClearForm when the
        /// manager returns the SchedulerTaskBasicInfo.NullObj marker.
        /// </summary>
        private void ReloadTaskData()
        {
            var taskInfo = WinSchedulerManager.Current.GetTaskBasicInfo();
            if (taskInfo == SchedulerTaskBasicInfo.NullObj)
            {
                ClearForm();
                return;
            }

            SetIntervalTimeSpan(taskInfo.Interval);

            Form_LastRunTime.Value = taskInfo.LastRunTime;
            Form_NextRunTime.Value = taskInfo.NextRunTime;

            Form_Enabled.Value = taskInfo.Enabled;
            Form_Disabled.Value = !(taskInfo.Enabled);
        }

        private void ClearForm()
        {
            // With no task, the form shows a default interval of one minute and the disabled
            // state.
            SetIntervalTimeSpan(new TimeSpan(0, 1, 0));
            Form_Disabled.Value = true;
            Form_Enabled.Value = false;
            // DateTime.MinValue marks the run times as unknown when there is no task.
            Form_LastRunTime.Value = DateTime.MinValue;
            Form_NextRunTime.Value = DateTime.MinValue;
        }

        /// <summary>
        /// TimeSpan keeps Hours at 0-23 and Minutes and Seconds at 0-59, so only the Days part can
        /// go past a byte's range when it is cast.
        /// </summary>
        private void SetIntervalTimeSpan(TimeSpan ts)
        {
            Form_Interval_Days.Value = (byte)ts.Days;
            Form_Interval_Hours.Value = (byte)ts.Hours;
            Form_Interval_Minutes.Value = (byte)ts.Minutes;
            Form_Interval_Secs.Value = (byte)ts.Seconds;
        }

        /// <summary>
        /// The TimeSpan constructor carries over parts that are too large. For example, 0 days, 25
        /// hours, 90 minutes and 0 seconds becomes 1.02:30:00, and after a reload the form shows 1,
        /// 2, 30, 0.
        /// </summary>
        private TimeSpan GetIntervalTimeSpan()
        {
            return new TimeSpan(
                (int)Form_Interval_Days.Value,
                (int)Form_Interval_Hours.Value,
                (int)Form_Interval_Minutes.Value,
                (int)Form_Interval_Secs.Value);
        }

    }
}
