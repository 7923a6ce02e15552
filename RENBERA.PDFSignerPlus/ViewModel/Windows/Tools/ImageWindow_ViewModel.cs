/*
 * Holds a single BitmapImage for an image-viewing window to bind to.
 */
using RENBERA.PDFSignerPlus.ViewModel.New;
using System.Windows.Media.Imaging;

namespace RENBERA.PDFSignerPlus.ViewModel.Windows.Tools
{
    internal class ImageWindow_ViewModel : CustomBaseWindowViewModel
    {
        #region Properties

        private BitmapImage _form_selectedFileImage;
        public BitmapImage Form_SelectedFileImage
        {
            get { return _form_selectedFileImage; }
            set { _form_selectedFileImage = value; OnPropertyChanged(nameof(Form_SelectedFileImage)); }
        }

        #endregion

        public ImageWindow_ViewModel()
        {
            SharedCommandsInit();
        }

        /// <summary>
        /// Assigns through the property rather than the field, so the change notification fires and
        /// the bound view updates.
        /// </summary>
        public void Set_Image(BitmapImage bmpImage)
        {
            Form_SelectedFileImage = bmpImage;
        }
    }
}
