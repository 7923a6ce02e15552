using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Xps.Packaging;
using CommunityToolkit.Mvvm.Input;
using RENBERA.PDFSignerPlus.Helpers;
using RENBERA.PDFSignerPlus.Properties;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.PDFSignerPlus.Utils.Mvvm;
using RENBERA.PDFSignerPlus.ViewModel.New;
using GemBox.Document;
using nsoftware.SecureBlackbox;

namespace RENBERA.PDFSignerPlus.ViewModel.Windows
{
    /// <summary>
    /// ViewModel Change log okna
    /// </summary>
    class ChangeLogWindow_ViewModel : CustomBaseWindowViewModel
    {
        #region Commands

        /// <summary>
        /// Nacteni okna
        /// </summary>
        public ICommand Command_OnLoadWindow { get; private set; }

        #endregion

        #region Properties

        /// <summary>
        /// Prznak: pokud je loaded true zacne se loadovat
        /// </summary>
        public PropertyModelViewMvvM<bool> LoadingDocument { get; set; } = new PropertyModelViewMvvM<bool>();
      
        #endregion

        #region Consutructor

        /// <summary>
        /// Costruktor
        /// </summary>
        public ChangeLogWindow_ViewModel() : base()
        {
            SharedCommandsInit();
            InitCommands();
        }
        #endregion

        #region Privates

        /// <summary>
        /// Nacteny XPS dokument changelogu
        /// </summary>
        private XpsDocument _xpsDocument;
        #endregion

        #region Public API

        /// <summary>
        /// Poupuziti commandu
        /// </summary>
        private void InitCommands()
        {
            this.Command_OnLoadWindow = new RelayCommand<DocumentViewer>(Command_OnLoadWindow_Action);
        }

        /// <summary>
        /// Reakce na loaded window
        /// </summary>
        /// <param name="dv"></param>
        private void Command_OnLoadWindow_Action(DocumentViewer dv)
        {
            LoadingDocument.Value = true;
            // Loading and conversion run on a worker thread so the window stays responsive.
            // LoadingDocument stays true until the document is handed to the viewer.
            Task.Run(() =>
            {
                this.Get_LoadedChangelog(dv);
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    // The DocumentViewer belongs to the UI thread, so the finished document is
                    // assigned through the dispatcher.
                    dv.Document = _xpsDocument.GetFixedDocumentSequence();
                    LoadingDocument.Value = false;
                });
            });
        }

        /// <summary>
        /// Pri zavreni okna je treba zavrit document
        /// </summary>
        /// <param name="window"></param>
        protected override void Command_WindowCloseClick(Window window)
        {
            // The XPS document is closed before the window is closed by the base class, so the
            // underlying package is released.
            _xpsDocument?.Close();
            base.Command_WindowCloseClick(window);
        }

        /// <summary>
        /// Logika loadingu obsahu
        /// </summary>
        private void Get_LoadedChangelog(DocumentViewer dv)
        {
            // The list holds only the latest version's file. The loop appends every listed file to
            // the end of one merged document, in list order.
            List<string> fileNames = new List<string>();
            fileNames.Add(ChangeLogService.Default.lastVersion.FileName);
            DocumentModel dm = new DocumentModel();
            foreach (string fileName in fileNames)
            {
                // Load a document.
                DocumentModel documentSource = DocumentModel.Load(fileName);

                // We want to merge the whole document.
                dm.Content.End.InsertRange(documentSource.Content);
            }

            // The converted document is kept in a field so it can be closed when the window
            // closes.
            this._xpsDocument = dm.ConvertToXpsDocument(SaveOptions.XpsDefault);
        }
        #endregion

    }
}
