/*
 * Backs the timestamp-server (TSP) part of a profile editor. It lists the TSPs from
 * TSPSettings.Current in a combo, holds an include flag, and copies both to and from a profile's
 * SignSettings.TSP_Settings. The constructor creates the detail command and fills the combo, so
 * the list reflects the TSPs known at construction time. The detail command opens the selected TSP
 * in a modal edit window owned by this view model's owner window.
 */
namespace RENBERA.PDFSignerPlus.ViewModel.Controls.EditProfile.ZPMZ
{
    using System;
    using System.Linq;
    using System.Windows.Input;
    using BaseViewModel = New.CustomBaseViewModel;
    using PDFSignerPlus.Classes.Settings.ProfileSettings.ZPMZ;
    using Views.Windows.Settings.TSPSettings;
    using ViewModel.Windows.Settings.TSPSettings;

    using PDFSignerPlus.Classes.Settings.TSPSettings;

    using PDFSignerPlus.WPFHelpers.DataSources;



    public class TSPSettings_ViewModel : BaseViewModel
    {
        #region Property

        private bool _formTSPIsEnabled= false;

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        public bool FormTSPIsEnabled
        {
            get => _formTSPIsEnabled;

            set
            {
                _formTSPIsEnabled = value;
                OnPropertyChanged("FormTSPIsEnabled");
                
            }
        }


        public ICommand Command_TSPDetail { get; private set; }

        public PropertyModelView<bool> FormModel_TSPIsEnabled_IsEnabled { get; set; } = new PropertyModelView<bool>();

        public System.Collections.ObjectModel.ObservableCollection<WpfComboSourceItem<Guid>> FormModel_TSP_SourceData { get; set; } = new System.Collections.ObjectModel.ObservableCollection<WpfComboSourceItem<Guid>>();

        public PropertyModelView<WpfComboSourceItem<Guid>> FormModel_TSP_SelectedItem { get; set; } = new PropertyModelView<PDFSignerPlus.WPFHelpers.DataSources.WpfComboSourceItem<System.Guid>>();


        #endregion

        public TSPSettings_ViewModel():base()
        {
            this.InitCommands();

            this.InitTSPCombo();
        }

        /// <summary>
        /// Appends to the list without clearing it, so a second call would list every TSP twice.
        /// The enabled flag is true only when at least one TSP exists.
        /// </summary>
        public void InitTSPCombo()
        {
            foreach (var item in TSPSettings.Current.Get_TSPs())
            {
                this.FormModel_TSP_SourceData.Add(new WpfComboSourceItem<Guid>(item.tspId, item.tspTitle));
            }

            this.FormModel_TSPIsEnabled_IsEnabled.Value = this.FormModel_TSP_SourceData.Count > 0;
        }

        #region CommandMethods

        private void InitCommands()
        {
            this.Command_TSPDetail = new CommunityToolkit.Mvvm.Input.RelayCommand(Command_TSPDetail_Action);
        }

        /// <summary>
        /// Does nothing when no TSP is selected. Owners are set before Set_From loads the TSP, and
        /// ShowDialog blocks until the window closes.
        /// </summary>
        private void Command_TSPDetail_Action()
        {
            WpfComboSourceItem<Guid> v = this.FormModel_TSP_SelectedItem.Value;
            if (v == null) return;
            Guid tspId = v.Key;

            var tsp = TSPSettings.Current.GetTSP(tspId);

            var vm = new EditTSPWindowViewModel();
            var DetailWindow = new EditTSPWindow(vm);



            Views.WindowHelpers.SetOwners(DetailWindow, vm, this.OwnerWindow);
            vm.Set_From(tsp);

            DetailWindow.ShowDialog();


        }

        #endregion

        #region ValidateMethods

        /// <summary>
        /// Always succeeds; no TSP field is checked.
        /// </summary>
        public bool Validate()
        {
            return true;
        }

       
        #endregion

        #region Mapping

        /// <summary>
        /// When the profile names a TSP, the item with that id is selected, or null if the list
        /// lacks it. Otherwise the first item is selected, or null if the list is empty.
        /// </summary>
        public void Set_FromProfile(ProfileZPMZVO profile)
        {
            var tspSettings = profile.SignSettings.TSP_Settings;
            this.FormTSPIsEnabled = tspSettings.IncludeTSP;
            if (profile.SignSettings.TSP_Settings.TSPId!=null)
            {
                this.FormModel_TSP_SelectedItem.Value = this.FormModel_TSP_SourceData.FirstOrDefault(x => x.Key == profile.SignSettings.TSP_Settings.TSPId);
            }
            else
            {
                this.FormModel_TSP_SelectedItem.Value = this.FormModel_TSP_SourceData.FirstOrDefault();


            }

        }

        /// <summary>
        /// IncludeTSP is always overwritten, but with no selection the stored TSPId is left as it
        /// was.
        /// </summary>
        public void Set_ToProfile(ProfileZPMZVO profile)
        {
            profile.SignSettings.TSP_Settings.IncludeTSP = this.FormTSPIsEnabled;
            var tsp = this.FormModel_TSP_SelectedItem;

            if (tsp.Value != null)
                profile.SignSettings.TSP_Settings.TSPId = tsp.Value.Key;


        }
        #endregion
    }
}
