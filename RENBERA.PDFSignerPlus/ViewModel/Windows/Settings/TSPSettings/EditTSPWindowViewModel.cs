/*
 * Edits one TSP entry in a dialog window. Set_From loads the name and id and passes the TSP data
 * to the TSPSettings_ViewModel child, which holds the editable details. Save lets the child
 * validate, builds a new TSPVO, passes it to the shared TSP settings through UpdateTSP, writes the
 * settings and closes the window, and WasSaved then tells the caller that this succeeded.
 */
using System;
using RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings;
using RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings.TSPVOs;
using RENBERA.PDFSignerPlus.Models;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.PDFSignerPlus.ViewModel.Controls.EditTSP;
using CommunityToolkit.Mvvm.Input;
using System.Windows;

namespace RENBERA.PDFSignerPlus.ViewModel.Windows.Settings.TSPSettings
{
    class EditTSPWindowViewModel : ViewModel.New.CustomBaseWindowViewModel
    {
        /// <summary>
        /// Id of the entry being edited, copied back on save; it stays Guid.Empty if Set_From is
        /// never called.
        /// </summary>
        Guid _id;
        /// <summary>
        /// Becomes true only once UpdateTSP and SaveSettings have both returned without an
        /// exception.
        /// </summary>
        private bool _WasSaved;
        private string _Name;
        private TSPSettings_ViewModel _tspSettings;

        public bool WasSaved
        {
            get { return _WasSaved; }
        }

        public string Name
        {
            get { return _Name; }
            set { _Name = value; OnPropertyChanged("Name"); }
        }

        public TSPSettings_ViewModel TSPSettings
        {
            get { return _tspSettings; }
            set
            {
                _tspSettings = value;
                OnPropertyChanged("TSPSettings");
            }
        }

        public System.Windows.Input.ICommand SaveCommand { get; private set; }



        public EditTSPWindowViewModel()
        {
            SaveCommand = new RelayCommand<Window>(Save);

            SharedCommandsInit();

            TSPSettings = new TSPSettings_ViewModel();
            // Switches the child's form into its editable state.
            TSPSettings.FormTSPIsEnabled = true;
        }


        #region From/To form
        /// <summary>
        /// data must not be null; the child receives data.TSPData and fills its own fields from it.
        /// </summary>
        public void Set_From(TSPVO data)
        {
            Name = data.Name;
            _id = data.Id;

            TSPSettings.Set_FromProfile(data.TSPData);
        }

        /// <summary>
        /// Keeps the original id so that UpdateTSP works on the same entry, and lets the child fill
        /// the new object's TSPData.
        /// </summary>
        TSPVO Get_ForSave()
        {
            var ret = new TSPVO();
            ret.Name = Name;
            ret.Id = _id;

            TSPSettings.Set_ToProfile(ret.TSPData);

            return ret;
        }
        #endregion

        #region Custom Event
        protected override void Command_WindowCloseClick(Window window)
        {
            base.Command_WindowCloseClick(window);
        }
        #endregion
        
        #region Save
        /// <summary>
        /// If validation fails, the window stays open. If an exception occurs, it is logged and
        /// shown in a dialog, and WasSaved stays false.
        /// </summary>
        private void Save(Window window)
        {
            try
            {
                if (!_tspSettings.Validate())
                    return;

                var tsp = Get_ForSave();
                global::RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings.TSPSettings.Current.UpdateTSP(tsp);
                // Runs after UpdateTSP, so the edited entry is part of what gets written.
                global::RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings.TSPSettings.Current.SaveSettings();

                _WasSaved = true;

                window?.Close();
            }
            catch (Exception ex)
            {
                LogGlobal.Get().LogError(ex);
                GlobalDialogs.Show_InfoDialog("Nasala chyba během ukládání");
            }
        }
        #endregion
    }
}
