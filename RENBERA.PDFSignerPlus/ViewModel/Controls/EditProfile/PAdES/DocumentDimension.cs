using CommunityToolkit.Mvvm.ComponentModel;

namespace RENBERA.PDFSignerPlus.ViewModel.Controls.EditProfile.PAdES;

/// <summary>
/// Dimenze dokumentu
/// </summary>
public class DocumentDimension : ObservableObject
{
    /// <summary>
    /// Orientace na šířku ?
    /// </summary>
    public bool Landscape
    {
        get
        {
            // A square page counts as portrait. For example, 210 by 210 gives false.
            return Width > Height;
        }
        set
        {
            // The dimensions are swapped only when the orientation actually changes. For example,
            // 210 by 289 set to true becomes 289 by 210. The notification is raised either way.
            if (Landscape != value)
            {
                int orWidth = Width;
                Width = Height;
                Height = orWidth;
            }

            OnPropertyChanged(nameof(Landscape));
        }
    }

    /// <summary>
    /// Šířka v mm
    /// </summary>
    public int Width { get; set; }

    /// <summary>
    /// Výška v mm
    /// </summary>
    public int Height { get; set; }

    /// <summary>
    /// Parametry se opravují při ukládání v TryGetDimension
    /// </summary>
    public void Repair_WidthHeight()
    {
        // Only applies when both values are zero; a single zero is left as it is.
        if (Width == 0 && Height == 0)
        {
            Width = 210;
            Height = 289;
        }
    }

    /// <summary>
    /// Není příliš sympatické vztahy přes několik vazeb musím nějak aktualizovat hodntu
    /// </summary>
    public void Refresh_DocumentDimension()
    {
        // Width and Height are plain properties that raise no notification, so bindings see
        // changes to them only through this call.
        OnPropertyChanged(nameof(Landscape));
        OnPropertyChanged(nameof(Width));
        OnPropertyChanged(nameof(Height));
    }
}
