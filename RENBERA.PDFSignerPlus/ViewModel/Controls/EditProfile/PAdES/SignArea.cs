/*
 * Keeps the signature area as an offset from a chosen page corner plus its width and height, with
 * the corner offered through a combo box list. The constructor fills the four corner choices and
 * sets defaults; Set_Kind selects a corner by key, and Refresh re-announces the four numeric
 * properties, whose setters raise no change notification themselves.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RENBERA.PDFSignerPlus.WPFHelpers.DataSources;
using System.Collections.ObjectModel;
using System.Linq;

namespace RENBERA.PDFSignerPlus.ViewModel.Controls.EditProfile.PAdES;

/// <summary>
/// Objekt pro kóntrolu oblasti, kde bude stránka umístěna
/// Udržuje hodntu relativně od:
/// SignLookSettings_ViewModel.RelativeCorner
/// </summary>
public class SignArea : ObservableObject
{
    /// <summary>
    /// Combo items keyed by corner, with the Czech labels shown to the user.
    /// </summary>
    public ObservableCollection<WpfComboSourceItem<SignLookSettings_ViewModel.RelativeCorner>> KindRelativeCorner_SourceData { get; set; }

    /// <summary>
    /// Starts as an empty item and is replaced by the first list entry in the constructor.
    /// </summary>
    private WpfComboSourceItem<SignLookSettings_ViewModel.RelativeCorner> _KindRelativeCorner_SelectedItem = new WpfComboSourceItem<SignLookSettings_ViewModel.RelativeCorner>();

    public WpfComboSourceItem<SignLookSettings_ViewModel.RelativeCorner> KindRelativeCorner_SelectedItem
    {
        get
        {
            return _KindRelativeCorner_SelectedItem;
        }
        set
        {
            // Unlike the numeric properties, this setter notifies bindings at once.
            _KindRelativeCorner_SelectedItem = value;
            OnPropertyChanged(nameof(KindRelativeCorner_SelectedItem));
        }
    }

    /// <summary>
    /// Pozice v x vzhledem od rohu
    /// </summary>
    public double RelativeX { get; set; }

    /// <summary>
    /// Pozice v y vzhledem od rohu
    /// </summary>
    public double RelativeY { get; set; }

    public double Width { get; set; }

    public double Height { get; set; }

    public bool IsAllowed_SendMessage_ToLookupWindow = true;

    public SignArea()
    {
        //naplnění obecných property
        KindRelativeCorner_SourceData = new();
        KindRelativeCorner_SourceData.Add(new(SignLookSettings_ViewModel.RelativeCorner.LeftBottom, "Levý spodní"));
        KindRelativeCorner_SourceData.Add(new(SignLookSettings_ViewModel.RelativeCorner.LeftTop, "Levý horní"));
        KindRelativeCorner_SourceData.Add(new(SignLookSettings_ViewModel.RelativeCorner.RightBottom, "Pravý spodní"));
        KindRelativeCorner_SourceData.Add(new(SignLookSettings_ViewModel.RelativeCorner.RightTop, "Pravý horní"));

        // Defaults: left-bottom corner, offset 20 in X and in Y, 50 wide and 60 high.
        KindRelativeCorner_SelectedItem = KindRelativeCorner_SourceData[0];
        RelativeX = 20;
        RelativeY = 20;
        Width = 50;
        Height = 60;
    }

    public void Set_Kind(SignLookSettings_ViewModel.RelativeCorner kind)
    {
        // Leaves the selection null when the list has no item for kind.
        KindRelativeCorner_SelectedItem = KindRelativeCorner_SourceData.FirstOrDefault(x => x.Key == kind);
    }

    /// <summary>
    /// Call after writing RelativeX, RelativeY, Width or Height so bindings pick up the new values.
    /// </summary>
    public void Refresh()
    {
        OnPropertyChanged(nameof(RelativeX));
        OnPropertyChanged(nameof(RelativeY));
        OnPropertyChanged(nameof(Width));
        OnPropertyChanged(nameof(Height));
    }
}
