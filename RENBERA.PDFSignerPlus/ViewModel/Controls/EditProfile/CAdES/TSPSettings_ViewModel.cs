using CommunityToolkit.Mvvm.Input;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.CAdES;
using RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings;
using RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings.TSPVOs;
using RENBERA.PDFSignerPlus.ViewModel.New;
using RENBERA.PDFSignerPlus.ViewModel.Windows.Settings.TSPSettings;
using RENBERA.PDFSignerPlus.Views;
using RENBERA.PDFSignerPlus.Views.Windows.Settings.TSPSettings;
using RENBERA.PDFSignerPlus.WPFHelpers.DataSources;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace RENBERA.PDFSignerPlus.ViewModel.Controls.EditProfile.CAdES;

/// <summary>
/// Nastavení pro učtárnu času
/// </summary>
public class TSPSettings_ViewModel : CustomBaseViewModel
{
    /// <summary>
    /// Backing field for the main TSP checkbox. Its setter raises the change notification itself
    /// instead of going through PropertyModelView like the other fields.
    /// </summary>
    private bool _formTSPIsEnabled;

    /// <summary>
    /// Hlavní checkbox který povoluje nastavení
    /// </summary>
    public bool FormTSPIsEnabled
    {
        get
        {
            return _formTSPIsEnabled;
        }
        set
        {
            _formTSPIsEnabled = value;
            OnPropertyChanged(nameof(FormTSPIsEnabled));
        }
    }

    /// <summary>
    /// Zda jsou prvky povoleny
    /// </summary>
    public PropertyModelView<bool> FormModel_TSPIsEnabled_IsEnabled { get; set; } = new PropertyModelView<bool>();

    /// <summary>
    /// Zdrojová data pro čas TSP
    /// </summary>
    public ObservableCollection<WpfComboSourceItem<Guid>> FormModel_TSP_SourceData { get; set; } = new();

    /// <summary>
    /// Vybraný prvek
    /// </summary>
    public PropertyModelView<WpfComboSourceItem<Guid>> FormModel_TSP_SelectedItem { get; set; } = new();

    /// <summary>
    /// Přidat validate data to dokumentu poslední platnou OCSP odpověď a všechny certifikáty
    /// </summary>
    public PropertyModelView<bool> FormModel_Add_ValidationData { get; set; } = new();

    /// <summary>
    /// Init
    /// </summary>
    public TSPSettings_ViewModel()
    {
        InitCommands();
        InitTSPCombo();
    }

    /// <summary>
    /// Naplní se seznam TSP zdrojů.
    /// </summary>
    public void InitTSPCombo()
    {
        //data se nastaví v App
        foreach ((string name, Guid guid) in TSPSettings.Current.Get_TSPs())
        {
            FormModel_TSP_SourceData.Add(new WpfComboSourceItem<Guid>(guid, name));
        }

        // The TSP controls are enabled only when at least one TSP is configured. With an empty
        // list there is nothing to select.
        FormModel_TSPIsEnabled_IsEnabled.Value = FormModel_TSP_SourceData.Count > 0;
    }

    private void InitCommands()
    {
        Command_TSPDetail = new RelayCommand(Command_TSPDetail_Action);
    }

    #region Button Detail TSP

    /// <summary>
    /// Command pro zobrazení detailu
    /// </summary>
    public ICommand Command_TSPDetail { get; private set; }

    private void Command_TSPDetail_Action()
    {
        WpfComboSourceItem<Guid> itemID = FormModel_TSP_SelectedItem.Value;
        // Nothing is selected, so there is no TSP to show and the command does nothing.
        if (itemID == null)
        {
            return;
        }

        //potřebuju Guid
        Guid guid = itemID.Key;
        // The detail dialog shows the TSP looked up by the Guid of the selected combo item.
        TSPVO tsp = TSPSettings.Current.GetTSP(guid);

        //I když to nevypadá hezky, tak dialog se spustní ve svém viewmodelu
        //zatím jsem to nedodělal jinak myslím že se nedá lépe dodělat
        EditTSPWindowViewModel viewModel = new();
        EditTSPWindow formWindow = new(viewModel);
        // Owners are set before ShowDialog, which blocks until the detail window is closed.
        WindowHelpers.SetOwners(formWindow, viewModel, OwnerWindow);
        viewModel.Set_From(tsp);
        formWindow.ShowDialog();
    }

    #endregion Button Detail TSP

    /// <summary>
    /// Validace
    /// </summary>
    /// <returns></returns>
    public bool Validate()
    {
        // Always returns true. The TSP page adds no rule of its own to profile validation.
        return true;
    }

    /// <summary>
    /// Naplnit formulář z profilu
    /// </summary>
    /// <param name="profile"></param>

    public void Set_FromProfile(ProfileCAdESVO profile)
    {
        TSP_Settings? defTspParams = profile.SignSettings.TSP_Settings;
        //zda se to má vkládat do dokumentu
        //nijak to nekotroluju, to se dělá až při ukládání

        FormTSPIsEnabled = defTspParams.IncludeTSP;

        //GUID TSPu - vybrat odpovídající položku v comboboxu
        if (profile.SignSettings.TSP_Settings.TSPId != null)
        {
            // If the stored TSPId matches no listed TSP, FirstOrDefault yields null and the combo
            // shows no selection.
            FormModel_TSP_SelectedItem.Value = FormModel_TSP_SourceData.FirstOrDefault(x => x.Key == profile.SignSettings.TSP_Settings.TSPId);
        }
        else
        {
            // A profile without a stored TSP gets the first listed TSP preselected. The selection
            // is null when the list is empty.
            FormModel_TSP_SelectedItem.Value = FormModel_TSP_SourceData.FirstOrDefault();
        }

        FormModel_Add_ValidationData.Value = defTspParams.AddValidationData;
    }

    /// <summary>
    /// Uložit do profilu svá nastavení ze svého WPF formuláře
    /// Tohle se potom provede při ukládání formuláře
    /// </summary>
    /// <param name="profile"></param>
    public void Set_ToProfile(ProfileCAdESVO profile)
    {
        profile.SignSettings.TSP_Settings.IncludeTSP = FormTSPIsEnabled;

        WpfComboSourceItem<Guid> tspItem = FormModel_TSP_SelectedItem.Value;
        // With no selection, the TSPId already stored in the profile is kept, not cleared.
        if (tspItem != null)
        {
            profile.SignSettings.TSP_Settings.TSPId = tspItem.Key;
        }
        profile.SignSettings.TSP_Settings.AddValidationData = FormModel_Add_ValidationData.Value;
    }
}
