using CommunityToolkit.Mvvm.ComponentModel;

namespace RENBERA.PDFSignerPlus.ViewModel.Controls.EditProfile.PAdES;

/// <summary>
/// Jeden textový údaj nastavení.
/// Sem se ukládají stavy z WPF formuláře.
/// Později se z toho postaví skutečný formulář pro vykreslení do PDF
/// Něco jako universální model má být
/// </summary>
public class SignSettingsTextItem : ObservableObject
{
    /// <summary>
    /// Klíč - jednoznačný identifikátor
    /// </summary>
    public eKey Key { get; set; }

    /// <summary>
    /// Caption to textbox
    /// </summary>
    public string Caption { get; set; }

    /// <summary>
    /// Velikost fontu
    /// </summary>
    public int FontSize { get; set; }

    /// <summary>
    /// Zda je prvek zahrnut - není neprůhledný
    /// </summary>
    public bool IsChecked { get; set; } = true;

    /// <summary>
    /// Text
    /// </summary>
    public string Text { get; set; }

    /// <summary>
    /// The number is stored as given. Neither the setter nor the other auto properties here raise
    /// change notifications.
    /// </summary>
    private int _enumVal;

    /// <summary>
    /// Pomocná proměnná
    /// </summary>
    public int EnumVal
    {
        get
        {
            return _enumVal;
        }
        set
        {
            _enumVal = value;
        }
    }

    /// <summary>
    /// Zobrazit časové pásmo
    /// </summary>
    public bool ValShowTimeZone { get; set; }

    /// <summary>
    /// je možné text editovat ? někdy to není možné
    /// </summary>
    public bool AllowEditText { get; set; }

    /// <summary>
    /// Kvůli WPF ji není možné editovat
    /// </summary>
    public bool Show_TextBox
    {
        get
        {
            // These three flags depend only on Key. Time shows the combo box and the time zone
            // checkbox; every other key, including Any and Algorithm, shows the text box instead.
            // Key raises no notification, so changing it after binding does not update them.
            return Key != eKey.Time;
        }
    }

    /// <summary>
    /// Kvůli WPF ji není možné editovat
    /// </summary>
    public bool Show_ComboBox_Time
    {
        get
        {
            return Key == eKey.Time;
        }
    }

    /// <summary>
    /// Kvůli WPF ji není možné editovat
    /// </summary>
    public bool Show_CheckBox_TimeZone
    {
        get
        {
            return Key == eKey.Time;
        }
    }

    /// <summary>
    /// Konstruktor bez parametrů
    /// </summary>
    public SignSettingsTextItem()
    {
    }

    /// <summary>
    /// Konstruktor včetně parametru
    /// </summary>
    /// <param name="key"></param>
    /// <param name="caption"></param>
    /// <param name="fontSize"></param>
    /// <param name="text"></param>
    /// <param name="enumVal"></param>
    /// <param name="allowEditText"></param>
    public SignSettingsTextItem(eKey key, string caption, int fontSize, string text, int enumVal, bool allowEditText = true)
    {
        // IsChecked keeps its default of true here. AllowEditText defaults to true in this
        // constructor but is false after the parameterless one.
        Key = key;
        Caption = caption;
        FontSize = fontSize;
        Text = text;
        AllowEditText = allowEditText;
        EnumVal = enumVal;
    }

    /// <summary>
    /// Klíč
    /// </summary>
    public enum eKey
    {
        /// <summary>
        /// Nespecifikováno
        /// </summary>
        Any,

        Title,

        /// <summary>
        /// CN
        /// </summary>
        CN,

        /// <summary>
        /// Nová hodnota - Název organizace
        /// </summary>
        Organization,

        /// <summary>
        /// Čas a datum
        /// </summary>
        Time,

        Algorithm
    }
}
