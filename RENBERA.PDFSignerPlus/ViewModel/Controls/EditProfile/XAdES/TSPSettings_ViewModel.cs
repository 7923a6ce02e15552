/*
 * Lets a XAdES profile choose whether to include a TSP and which configured TSP entry to use. The
 * constructor fills the combo from TSPSettings.Current, so only entries present at construction
 * appear. Set_FromProfile then selects the profile's entry by Guid, and Set_ToProfile writes the
 * choice back. The detail command opens the selected entry in an edit dialog.
 */
using CommunityToolkit.Mvvm.Input;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.XAdES;
using RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings;
using RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings.TSPVOs;
using RENBERA.PDFSignerPlus.ViewModel.Windows.Settings.TSPSettings;
using RENBERA.PDFSignerPlus.Views.Windows.Settings.TSPSettings;
using RENBERA.PDFSignerPlus.WPFHelpers.DataSources;
using RENBERA.PDFSignerPlus.ViewModel.New;
using RENBERA.PDFSignerPlus.Views;
using System.Collections.ObjectModel;
using System.Linq;

namespace RENBERA.PDFSignerPlus.ViewModel.Controls.EditProfile.XAdES
{
    class TSPSettings_ViewModel : CustomBaseViewModel
    {
        bool _formTSPIsEnabled;
        public bool FormTSPIsEnabled
        {
            get { return _formTSPIsEnabled; }
            set { _formTSPIsEnabled = value; OnPropertyChanged("FormTSPIsEnabled"); }
        }
        public System.Windows.Input.ICommand Command_TSPDetail { get; private set; }
        /// <summary>
        /// InitTSPCombo sets this true only when at least one TSP entry was loaded into the combo.
        /// </summary>
        public PropertyModelView<bool> FormModel_TSPIsEnabled_IsEnabled { get; set; } = new PropertyModelView<bool>();
        public ObservableCollection<WpfComboSourceItem<System.Guid>> FormModel_TSP_SourceData { get; set; } = new ObservableCollection<WpfComboSourceItem<System.Guid>>();
        public PropertyModelView<WpfComboSourceItem<System.Guid>> FormModel_TSP_SelectedItem { get; set; } = new PropertyModelView<WpfComboSourceItem<System.Guid>>();
        public PropertyModelView<bool> FormModel_Add_ValidationData { get; set; } = new PropertyModelView<bool>();

        public TSPSettings_ViewModel()
        {
            InitCommands();
            InitTSPCombo();
        }
        public void InitTSPCombo()
        {
            var tsps = TSPSettings.Current.Get_TSPs();
            foreach (var item in tsps)
            {
                // Item2 becomes the Guid Key that profiles store as TSPId, and Item1 becomes the
                // shown text.
                FormModel_TSP_SourceData.Add(new WpfComboSourceItem<System.Guid>(item.Item2, item.Item1));
            }
            FormModel_TSPIsEnabled_IsEnabled.Value = FormModel_TSP_SourceData.Count > 0;
        }
        private void InitCommands()
        {
            Command_TSPDetail = new RelayCommand(Command_TSPDetail_Action);
        }

        /// <summary>
        /// Does nothing without a selection; otherwise loads that TSP into a new edit view model
        /// before ShowDialog, which blocks until the dialog closes. The dialog result is ignored.
        /// </summary>
        private void Command_TSPDetail_Action()
        {
            var selectedItem = FormModel_TSP_SelectedItem.Value;
            if (selectedItem == null)
            {
                return;
            }
            var guid = selectedItem.Key;
            var sel_TSP = TSPSettings.Current.GetTSP(guid);
            EditTSPWindowViewModel m = new EditTSPWindowViewModel();
            EditTSPWindow w = new EditTSPWindow(m);
            WindowHelpers.SetOwners(w, m, OwnerWindow);
            m.Set_From(sel_TSP);
            w.ShowDialog();
        }
        public bool Validate()
        {
            return true;
        }


        public void Set_FromProfile(ProfileXAdESVO profile)
        {
            var st = profile.SignSettings.TSP_Settings;
            FormTSPIsEnabled = st.IncludeTSP;
            // TSPId is nullable. With an id, the item with that Guid is selected, or null if no
            // item has it; without one, the first entry is preselected, or null when the list is
            // empty.
            if (profile.SignSettings.TSP_Settings.TSPId != null)
            {
                FormModel_TSP_SelectedItem.Value = FormModel_TSP_SourceData.FirstOrDefault(x => x.Key == profile.SignSettings.TSP_Settings.TSPId.Value);
            }
            else
            {
                FormModel_TSP_SelectedItem.Value = FormModel_TSP_SourceData.FirstOrDefault();
            }
        }
        public void Set_ToProfile(ProfileXAdESVO profile)
        {
            profile.SignSettings.TSP_Settings.IncludeTSP = FormTSPIsEnabled;
            // With no selection the profile keeps its previous TSPId rather than having it
            // cleared.
            if (FormModel_TSP_SelectedItem.Value != null)
            {
                profile.SignSettings.TSP_Settings.TSPId = FormModel_TSP_SelectedItem.Value.Key;
            }
        }
    }
}
