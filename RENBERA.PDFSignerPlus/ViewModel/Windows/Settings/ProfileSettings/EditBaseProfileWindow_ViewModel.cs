/*
 * Adds a DisableSaving flag that profile edit windows can bind to and that callers set through
 * PublicAPI_Set_DisableSaving.
 */
using RENBERA.PDFSignerPlus.ViewModel.New;

namespace RENBERA.PDFSignerPlus.ViewModel.Windows.Settings.ProfileSettings
{
    class EditBaseProfileWindow_ViewModel : CustomBaseWindowViewModel
    {

        public PropertyModelViewMvvM<bool> DisableSaving { get; set; } = new PropertyModelViewMvvM<bool>();

        public void PublicAPI_Set_DisableSaving(bool disableSaving)
        {
            DisableSaving.Value = disableSaving;
        }
    }
}
