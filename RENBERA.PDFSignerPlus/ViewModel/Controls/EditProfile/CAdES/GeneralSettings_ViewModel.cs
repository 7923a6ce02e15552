/*
 * Holds the general CAdES profile settings edited in a WPF form: the hash algorithm chosen from a
 * combo box, the backup-before-sign flag and the signature file extension name. A static
 * TypeMapper, built once in the static constructor, translates between the settings enum and this
 * class's own eHashAlgorithm. Set_FromProfile copies a profile's SignSettings into the form
 * properties and Set_ToProfile writes them back, going through the mapper in opposite directions.
 */
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.CAdES;
using RENBERA.PDFSignerPlus.ViewModel.New;
using RENBERA.PDFSignerPlus.WPFHelpers.DataSources;
using RENBERA.Shared.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace RENBERA.PDFSignerPlus.ViewModel.Controls.EditProfile.CAdES;

/// <summary>
/// Obecná nastavení
/// </summary>
public class GeneralSettings_ViewModel : CustomBaseViewModel
{
    /// <summary>
    /// Hash algoritmus relace obrazovka
    /// </summary>
    public static TypeMapper<SignSettingsVO.eHashAlgorithm, eHashAlgorithm> HashAlgorithmMap;

    public Action Action_UpdateDataBetweenViews;

    /// <summary>
    /// Runs once before the type is first used, so the mapper is already filled when any instance
    /// calls Set_FromProfile or Set_ToProfile.
    /// </summary>
    static GeneralSettings_ViewModel()
    {
        // The mapper must exist before Init_HashAlgorithm adds pairs to it.
        HashAlgorithmMap = new TypeMapper<SignSettingsVO.eHashAlgorithm, eHashAlgorithm>();
        Init_HashAlgorithm();
    }

    /// <summary>
    /// Init HashAlgorithmMap
    /// </summary>
    private static void Init_HashAlgorithm()
    {
        // Four one-to-one pairs, each settings value to the local value of the same name; the
        // mapper is read by key when loading and by value when saving.
        HashAlgorithmMap.Add(SignSettingsVO.eHashAlgorithm.SHA1, eHashAlgorithm.SHA1);
        HashAlgorithmMap.Add(SignSettingsVO.eHashAlgorithm.SHA256, eHashAlgorithm.SHA256);
        HashAlgorithmMap.Add(SignSettingsVO.eHashAlgorithm.SHA384, eHashAlgorithm.SHA384);
        HashAlgorithmMap.Add(SignSettingsVO.eHashAlgorithm.SHA512, eHashAlgorithm.SHA512);
    }

    /// <summary>
    /// Local mirror of the settings hash enum, used as the key of each combo item.
    /// </summary>
    public enum eHashAlgorithm
    {
        SHA1,

        SHA256,

        SHA384,

        SHA512
    }

    /// <summary>
    /// Hash algoritmus
    /// </summary>
    public PropertyModelView<WpfComboSourceItem<eHashAlgorithm>> FormeHashAlgorithm_SelectedItem { get; set; } = new();

    /// <summary>
    /// Filled in the instance constructor; Set_FromProfile looks up items here by key.
    /// </summary>
    public ObservableCollection<WpfComboSourceItem<eHashAlgorithm>> FormHashAlgorithm_SourceData { get; set; }

    public PropertyModelView<bool> FormCreateBackupBeforeSign { get; set; } = new();

    public PropertyModelView<string> FormExtensionName { get; set; } = new();

    /// <summary>
    /// Init
    /// </summary>
    public GeneralSettings_ViewModel()
    {
        //musím naplnit ručně - neejde to z mapování v App.cs
        FormHashAlgorithm_SourceData = new();
        // Items are added in enum order, so index 1, used for the default selection below, is
        // SHA256.
        FormHashAlgorithm_SourceData.Add(new(eHashAlgorithm.SHA1, "SHA1", false));
        FormHashAlgorithm_SourceData.Add(new(eHashAlgorithm.SHA256, "SHA256"));
        FormHashAlgorithm_SourceData.Add(new(eHashAlgorithm.SHA384, "SHA384"));
        FormHashAlgorithm_SourceData.Add(new(eHashAlgorithm.SHA512, "SHA512"));

        //nastavení výchozí položky
        FormeHashAlgorithm_SelectedItem.Value = FormHashAlgorithm_SourceData[1];
    }

    /// <summary>
    /// Naplnit formulář z profilu
    /// </summary>
    /// <param name="profile"></param>
    public void Set_FromProfile(ProfileCAdESVO profile)
    {
        //nastavení hash algo
        SignSettingsVO settings = profile.SignSettings;
        // Converts the stored settings value to the local enum, e.g.
        // SignSettingsVO.eHashAlgorithm.SHA384 becomes eHashAlgorithm.SHA384.
        eHashAlgorithm hashType = HashAlgorithmMap.get_MapByKey(settings.HashAlgorithm);

        // FirstOrDefault leaves the selection null if no combo item has that key.
        FormeHashAlgorithm_SelectedItem.Value = FormHashAlgorithm_SourceData.FirstOrDefault(x => x.Key == hashType);

        //naplnit property
        FormExtensionName.Value = profile.SignSettings.CadesNameExtension;
        FormCreateBackupBeforeSign.Value = profile.SignSettings.CreateBackupBeforeSign;
    }

    /// <summary>
    /// Uložit do profilu svá nastavení ze svého WPF formuláře
    /// Tohle se potom provede při ukládání formuláře
    /// </summary>
    /// <param name="profile"></param>
    public void Set_ToProfile(ProfileCAdESVO profile)
    {
        //nastavit save
        SignSettingsVO	settings = profile.SignSettings;
        settings.CreateBackupBeforeSign = FormCreateBackupBeforeSign.Value;
        // Maps back from the selected item's key; the selection must be non-null here, since its
        // Key is read directly.
        settings.HashAlgorithm = HashAlgorithmMap.get_MapByValue(FormeHashAlgorithm_SelectedItem.Value.Key);
        settings.CreateBackupBeforeSign = FormCreateBackupBeforeSign.Value;

        // The extension name is stored as typed, with no check in this method.
        settings.CadesNameExtension = FormExtensionName.Value;
    }
}
