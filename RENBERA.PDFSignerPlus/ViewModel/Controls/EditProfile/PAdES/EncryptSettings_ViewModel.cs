/*
 * Binds the encryption switch and password of a PAdES profile's sign settings to the form.
 * Set_FromProfile copies the profile's EncryptFile values into the two properties, and
 * Set_ToProfile writes them back into that same EncryptFile object. Each setter raises a change
 * notification so bound controls update.
 */
using CommunityToolkit.Mvvm.Input;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES;
using RENBERA.PDFSignerPlus.ViewModel.New;

namespace RENBERA.PDFSignerPlus.ViewModel.Controls.EditProfile.PAdES
{
    public class EncryptSettings_ViewModel : CustomBaseViewModel
    {
        bool _formEncryptEnabled;
        public bool FormEncryptEnabled
        {
            get { return _formEncryptEnabled; }
            set { _formEncryptEnabled = value; OnPropertyChanged("FormEncryptEnabled"); }
        }
        string _formEncryptPass;
        public string FormEncryptPass
        {
            get { return _formEncryptPass; }
            set { _formEncryptPass = value; OnPropertyChanged("FormEncryptPass"); }
        }
        public EncryptSettings_ViewModel()
        {

        }
        public void Set_FromProfile(ProfilePAdESVO profile)
        {
            var pp = profile.SignSettings.EncryptFile;
            FormEncryptEnabled = pp.Enable;
            FormEncryptPass = pp.Password;
        }
        public void Set_ToProfile(ProfilePAdESVO profile)
        {
            // Assigns into the existing EncryptFile object instead of replacing it, so a profile
            // with null SignSettings or EncryptFile throws here.
            var pp = profile.SignSettings.EncryptFile;
            pp.Enable = FormEncryptEnabled;
            pp.Password = FormEncryptPass;
        }
    }
}
