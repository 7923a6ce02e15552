using CommunityToolkit.Mvvm.ComponentModel;

namespace RENBERA.PDFSignerPlus.ViewModel.Controls.EditProfile.PAdES;

public class Pages : ObservableObject
{
    /// <summary>
    /// Ukazovat na první stránce
    /// </summary>
    public PropertyModelViewMvvM<bool> ShowOnFirst { get; set; } = new PropertyModelViewMvvM<bool>();

    /// <summary>
    /// Ukazovat na poslední stránce
    /// </summary>
    public PropertyModelViewMvvM<bool> ShowOnLast { get; set; } = new PropertyModelViewMvvM<bool>();

    /// <summary>
    /// Ukazovat na určitých stránkách
    /// </summary>
    public PropertyModelViewMvvM<bool> ShowCustom { get; set; } = new PropertyModelViewMvvM<bool>();

    /// <summary>
    /// Unlike the three flags, this is a plain string with no change notification.
    /// </summary>
    public string CustomPages { get; set; }
}
