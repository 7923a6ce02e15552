/*
 * Binds the timestamp-server part of an ASIC profile: whether a timestamp is included and which
 * configured server is used. The combo is filled once in the constructor from TSPSettings.Current,
 * and it is enabled only when at least one server is listed. Set_FromProfile and Set_ToProfile
 * copy IncludeTSP and TSPId between the profile and the form. The IncludeTSP value written here is
 * what the general settings view model reads to tell CAdES from CAdES_T and XAdES from XAdES_T.
 * Command_TSPDetail opens the selected server in a modal edit window.
 */
using CommunityToolkit.Mvvm.Input;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ASIC;
using RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings;
using RENBERA.PDFSignerPlus.ViewModel.New;
using RENBERA.PDFSignerPlus.ViewModel.Windows.Settings.TSPSettings;
using RENBERA.PDFSignerPlus.Views;
using RENBERA.PDFSignerPlus.Views.Windows.Settings.TSPSettings;
using RENBERA.PDFSignerPlus.WPFHelpers.DataSources;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace RENBERA.PDFSignerPlus.ViewModel.Controls.EditProfile.ASIC
{
    public class TSPSettings_ViewModel : CustomBaseViewModel
    {
        #region Bind
        public PropertyModelView<bool> FormModel_TSPIsEnabled_IsEnabled { get; set; } = new PropertyModelView<bool>();
        public ObservableCollection<WpfComboSourceItem<Guid>> FormModel_TSP_SourceData { get; set; } = new ObservableCollection<WpfComboSourceItem<Guid>>();
        public PropertyModelView<WpfComboSourceItem<Guid>> FormModel_TSP_SelectedItem { get; set; } = new PropertyModelView<WpfComboSourceItem<Guid>>();

        private bool _formTSPIsEnabled;
        public bool FormTSPIsEnabled
        {
            get
            {
                return _formTSPIsEnabled;
            }
            set
            {
                _formTSPIsEnabled = value;
                this.OnPropertyChanged();
            }
        }
        public ICommand Command_TSPDetail { get; private set; }

        #endregion

        #region INIT

        public TSPSettings_ViewModel()
        {
            InitCommands();
            InitTSPCombo();
        }
        public void InitTSPCombo()
        {
            // Appends without clearing the list, so a second call would list each server twice.
            foreach ((string Name, Guid Id) item in TSPSettings.Current.Get_TSPs())
            {
                this.FormModel_TSP_SourceData.Add(new WpfComboSourceItem<Guid>(item.Id, item.Name));
            }

            FormModel_TSPIsEnabled_IsEnabled.Value = FormModel_TSP_SourceData.Count > 0;
        }
        private void InitCommands()
        {
            Command_TSPDetail = new RelayCommand(Command_TSPDetail_Action);
        }

        private void Command_TSPDetail_Action()
        {
            WpfComboSourceItem<Guid> item = FormModel_TSP_SelectedItem.Value;

            // With nothing selected, for example when no server is configured, the command does
            // nothing.
            if(item == null)
            {
                return;
            }

            Guid TSP_ID = item.Key;
            RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings.TSPVOs.TSPVO tsp = RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings.TSPSettings.Current.GetTSP(TSP_ID);


            EditTSPWindowViewModel viewModel = new EditTSPWindowViewModel();
            EditTSPWindow editTSPWindow = new EditTSPWindow(viewModel);
            // Owners are set before ShowDialog so the edit window opens modal to this view model's
            // owner window.
            WindowHelpers.SetOwners(editTSPWindow, viewModel, this.OwnerWindow);
            viewModel.Set_From(tsp);
            editTSPWindow.ShowDialog();
        }
        public bool Validate()
        {
            // Always accepts; no input in this form is rejected.
            return true;
        }

        #endregion


        #region API
        public void Set_FromProfile(ProfileASICVO profile)
        {
            RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ASIC.TSP_Settings TSP_Settings = profile.SignSettings.TSP_Settings;

            this.FormTSPIsEnabled = TSP_Settings.IncludeTSP;

            // SELECT TSP
            if (profile.SignSettings.TSP_Settings.TSPId != null)
            {
                // A stored ID that is no longer in the list leaves the selection null.
                this.FormModel_TSP_SelectedItem.Value = FormModel_TSP_SourceData.FirstOrDefault(x => x.Key == profile.SignSettings.TSP_Settings.TSPId.Value);
            }
            else
            {
                // With no stored ID, the first listed server is preselected, or the selection is
                // null when the list is empty.
                FormModel_TSP_SelectedItem.Value = FormModel_TSP_SourceData.FirstOrDefault();
            }
        }
        public void Set_ToProfile(ProfileASICVO profile)
        {
            profile.SignSettings.TSP_Settings.IncludeTSP = this.FormTSPIsEnabled;

            WpfComboSourceItem<Guid> value = FormModel_TSP_SelectedItem.Value;
            // With no selection, the profile keeps whatever TSPId it already had, while IncludeTSP
            // is still written above.
            if (value != null)
            {
                profile.SignSettings.TSP_Settings.TSPId = value.Key;
            }
        }
        #endregion

    }
}
