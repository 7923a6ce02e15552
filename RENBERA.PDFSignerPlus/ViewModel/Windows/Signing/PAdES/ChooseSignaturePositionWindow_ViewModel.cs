/*
 * Lets the user pick a page and a rectangle for a PAdES signature on page previews. When the
 * window loads, a background task opens the PDF and reads its page count. If the document has many
 * pages, the user is asked whether to load all of them. The task then renders JPEG previews and
 * adds one canvas view model per page to Form_Pages on the UI thread. Canvas events keep the frame
 * on a single page and switch auto-size on or off. The document path, and the auto-size dimensions
 * if used, must be set before the window loads, because loading reads _documentFullFileName.
 */
using CommunityToolkit.Mvvm.Collections;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using RENBERA.PDFSignerPlus.Classes.GemBox.PDF;
using RENBERA.PDFSignerPlus.Classes.WPF;
using RENBERA.PDFSignerPlus.Helpers;
using RENBERA.PDFSignerPlus.Utils.Mvvm;
using RENBERA.PDFSignerPlus.ViewModel.Controls.Signing.PAdES;
using RENBERA.PDFSignerPlus.ViewModel.New;
using GemBox.Pdf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using RENBERA.PDFSignerPlus.Utils;


namespace RENBERA.PDFSignerPlus.ViewModel.Windows.Signing.PAdES
{
    using Tools = RENBERA.Signing.PDF.Tools;

    /// <summary>
    /// Closing and cancelling share _loadTaskCancel. The loading loop reads this flag only after
    /// each finished page.
    /// </summary>
    class ChooseSignaturePositionWindow_ViewModel : CustomBaseWindowViewModel
    {
        //      Počet prvních a posledních stránek, které se načtou při omezeném načítání
        private const int CONST_CountPagesFromUpDown = 5;
        //      Když stránek bude ve skupině žrdi více než Threshold, bude vyvolán dialog
        private const int CONST_CountPagesThreshold = 10;


        /// <summary>
        /// Page is 1-based (PDF page info Number + 1); Get_SelectedSignature converts it back to a
        /// 0-based index.
        /// </summary>
        public class PageViewData
        {
            public int Page { get; set; }
            public SignaturePositionCanvasControl_ViewModel SPCC { get; set; }
            public PageViewData(int page, SignaturePositionCanvasControl_ViewModel spcc)
            {
                this.Page = page;
                this.SPCC = spcc;
            }
        }

        /// <summary>
        /// Drives a two-phase progress bar. While CountningPages is true, the PDF is being opened
        /// and Step is a percentage of MaxStep 100. Once it is false, pages are being rendered and
        /// MaxStep is the number of pages to load.
        /// </summary>
        public class LoadingProgressViewData : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
        {
            public PropertyModelView<bool> CountningPages { get; set; } = new PropertyModelView<bool>();
            public PropertyModelView<bool> CancelPending { get; set; } = new PropertyModelView<bool>();
            public PropertyModelView<bool> Visibility { get; set; } = new PropertyModelView<bool>();
            public PropertyModelView<int > MaxStep { get; set; } = new PropertyModelView<int>();
            public PropertyModelView<int > Step { get; set; } = new PropertyModelView<int>();
        }
        //      true, pokud okno nebylo zavřeno tlačítkem "Choose"
        public bool WasClosedManualy { get; private set; }

        private IMessenger _messenger = WeakReferenceMessenger.Default;
        //      Nementí se od načtení View do close --> MO nemusim dělat jako property, publikuje se jen z VM -> View
        public ICommand Command_OnLoadWindow { get; private set; }

        //      Nementí se od načtení View do close --> MO nemusim dělat jako property, publikuje se jen z VM -> View
        public ICommand Command_UnloadWindow { get; private set; }
        //      Stránky dokumentu (číslo stránky : model plátna)
        public ObservableCollection<PageViewData> Form_Pages { get; set; } = new ObservableCollection<PageViewData>();

        /// <summary>
        /// When true, a chosen frame is resized to _autosizeSignDimension while keeping its corner
        /// and relative position. Canvas events switch it on (frame ended too small) or off (user
        /// changed width or height).
        /// </summary>
        public PropertyModelView<bool> Form_SignatureAutoSize { get; set; } = new PropertyModelView<bool>();
        public ICommand Command_SignatureAutoSizeChange { get; private set; }

        public ICommand Command_WindowClose { get; private set; }
        public ICommand Command_Choose { get; private set; }
        public ICommand Command_ProgressCancel { get; private set; }

        public PropertyModelView<bool> Form_PagesLoading { get; set; } = new PropertyModelView<bool>();
        public LoadingProgressViewData Form_LoadingProgress { get; set; } = new LoadingProgressViewData();

        //      Spuštěna task přes Task.Run - synchronizace
        private Task _loadTask;
        //      Jestli se má zastavit task načítání PDF page, na začátku tasku se resetuje na false
        private bool _loadTaskCancel;

        private string _documentFullFileName;
        private (int Width, int Height) _autosizeSignDimension;

        /// <summary>
        /// WasClosedManualy starts as true, so every close except Command_Choose counts as manual.
        /// </summary>
        public ChooseSignaturePositionWindow_ViewModel()
        {
            SharedCommandsInit();
            InitCommands();
            this.WasClosedManualy = true;
        }

        /// <summary>
        /// Only stores the size. It is applied later, when auto-size is on and
        /// Command_SignatureAutoSizeChange_Action runs.
        /// </summary>
        public void Set_SignatureAutoSize(int width, int height)
        {
            _autosizeSignDimension = (width, height);
        }

        /// <summary>
        /// Applies the flag at once. Before pages are loaded, Form_Pages is empty and only the flag
        /// is stored.
        /// </summary>
        public void Set_AutoSizePosition(bool data)
        {
            this.Form_SignatureAutoSize.Value = data;
            this.Command_SignatureAutoSizeChange_Action();
        }

        /// <summary>
        /// Vrací trojici
        /// 0 - index stránky (-1, pokud není pozice zvolena)
        /// 1 - zda je zapnuta automatická velikost
        /// 2 - pozice podpisu
        /// </summary>
        /// <returns></returns>
        public (int, bool, SignaturePositionCanvasControl_ViewModel.SignPositionVO) Get_SelectedSignature()
        {
            // Returns the first page whose position is not empty. Model_Event_CurrentFrameChange
            // clears the other pages, so this is normally the only one. A frame on page 3 gives
            // index 2. If no page has a frame, the result is (-1, false, empty position).
            foreach (PageViewData i in this.Form_Pages)
            {
                SignaturePositionCanvasControl_ViewModel.SignPositionVO signPositionData = i.SPCC.Get_SignPosition();
                if (signPositionData.IsNotEmpty)
                {
                    return (i.Page - 1, this.Form_SignatureAutoSize.Value, signPositionData);
                }
            }

            return (-1, false, new SignaturePositionCanvasControl_ViewModel.SignPositionVO());
        }

        private void InitCommands()
        {
            this.Command_OnLoadWindow = new RelayCommand<System.Windows.Window>(Command_OnLoadWindow_Action);
            this.Command_SignatureAutoSizeChange = new RelayCommand(Command_SignatureAutoSizeChange_Action);
            this.Command_WindowClose = new RelayCommand<System.Windows.Window>(Command_WindowClose_Action);
            this.Command_Choose = new RelayCommand<System.Windows.Window>(Command_Choose_Action);
            this.Command_ProgressCancel = new RelayCommand(Command_ProgressCancel_Action);
            this.Command_UnloadWindow = new RelayCommand(Command_UnloadWindow_Action);
        }

        /// <summary>
        /// Only raises the flag. The page currently being rendered still finishes and is added
        /// before the loop breaks.
        /// </summary>
        private void Command_ProgressCancel_Action()
        {
            this.Form_LoadingProgress.CancelPending.Value = true;
            _loadTaskCancel = true;
        }
        private void Command_OnLoadWindow_Action(System.Windows.Window window)
        {
            this.LoadPages(window);
        }

        /// <summary>
        /// Detaches the view model's handlers and unloads each canvas before clearing, so the
        /// discarded canvases no longer call back into this object.
        /// </summary>
        private void Command_UnloadWindow_Action()
        {
            foreach (var i in this.Form_Pages)
            {
                i.SPCC.Public_Unload();
                i.SPCC.Event_CurrentFrameChange -= this.Model_Event_CurrentFrameChange;
                i.SPCC.Event_EndMoving_FrameTooSmall -= this.Model_Event_EndMoving_FrameTooSmall;
            }
            this.Form_Pages.Clear();
        }

        /// <summary>
        /// Does nothing when auto-size is off, so switching it off leaves current sizes as they
        /// are. Only the page that holds a frame gets width and height replaced; its corner and
        /// relative X/Y are kept.
        /// </summary>
        private void Command_SignatureAutoSizeChange_Action()
        {
            if (this.Form_SignatureAutoSize.Value)
            {
                foreach (PageViewData i in this.Form_Pages)
                {
                    var dataSP = i.SPCC.Get_SignPosition();
                    if (dataSP.IsNotEmpty)
                    {
                        i.SPCC.Set_SignPosition(dataSP.RelativeCorner, dataSP.RelativeX, dataSP.RelativeY, _autosizeSignDimension.Width, _autosizeSignDimension.Height);
                    }
                }
            }
        }

        /// <summary>
        /// Always raises the cancel flag. While pages are still loading, it returns without
        /// closing, so this close request is dropped and the window stays open until the user
        /// closes it again.
        /// </summary>
        protected override void Command_WindowCloseClick(System.Windows.Window window)
        {
            //      K zavření okna může dojít leda kvůli ručnímu zavření nebo tlačítku OK && Bylo window.Close();
            //      Ani tlačítkem se nenačítají stránky -> OK

            this.Form_LoadingProgress.CancelPending.Value = true;
            _loadTaskCancel = true;
            //      Task načítání PDF page by měl skončit
            if (!this.Form_PagesLoading.Value)
            {
                //      Pokud už se navíc nenačítají PDF page --> zavřeme.
                base.Command_WindowCloseClick(window);
            }
        }

        private void Command_WindowClose_Action(System.Windows.Window window)
        {
        }

        /// <summary>
        /// Clears WasClosedManualy before closing, so the caller can tell a confirmed choice from a
        /// manual close. A null window is ignored and the flag is left unchanged.
        /// </summary>
        private void Command_Choose_Action(System.Windows.Window window)
        {
            if (window != null)
            {
                this.WasClosedManualy = false;
                window.Close();
            }
        }
        

        public void Set_DocumentFullPath(string documentFullFileName)
        {
            _documentFullFileName = documentFullFileName;
        }

        /// <summary>
        /// Loading runs on a thread-pool task, and all UI changes go through DispatcherHelper. Only
        /// one of the two continuations runs. A fault logs the exception, shows an error and closes
        /// the window as manual. A normal finish clears Form_PagesLoading. A cancelled load exits
        /// its loop normally, so it also counts as a normal finish.
        /// </summary>
        private void LoadPages(System.Windows.Window window)
        {
            _loadTask = Task.Run(this.ThreadLoadPagesExec);
            //      Pokud Task spadl -> MessageBox a zavřít window
            _loadTask.ContinueWith(t =>
            {
                LogGlobal.Get().LogError(t.Exception);

                DispatcherHelper.CheckInvokeOnUI(() =>
                {
                    System.Windows.MessageBox.Show("Nastala chyba při načítání náhledů", "Varování", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    if (window != null)
                    {
                        this.WasClosedManualy = true;
                        window.Close();
                    }
                });
            }, TaskContinuationOptions.OnlyOnFaulted);
            //      Pokud Task nespadl --> zrušit globální mód načítání.
            _loadTask.ContinueWith(t =>
            {
                DispatcherHelper.CheckInvokeOnUI(() =>
                {
                    this.Form_PagesLoading.Value = false;
                });
            }, TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        /// <summary>
        /// Asynchronní načtení Bitmap jednotlivých stránek
        /// </summary>
        private void ThreadLoadPagesExec()
        {
            // Stays true unless the user answers No to the page-count prompt.
            bool readAllPages = true;
            int countPages = 0;
            // The cancel flag is reset at the start of every load run.
            _loadTaskCancel = false;
            // First phase: the progress bar is driven by PDfOpenDocument_OnProgress percentages
            // while the PDF reader opens the file.
            DispatcherHelper.CheckInvokeOnUI(() =>
            {
                this.Form_PagesLoading.Value = true;
                //      Progress
                this.Form_LoadingProgress.MaxStep.Value = 100;
                this.Form_LoadingProgress.Step.Value = 0;
                this.Form_LoadingProgress.Visibility.Value = true;
                this.Form_LoadingProgress.CountningPages.Value = true;
            });

            Tools.PageInfo[] pagesInfo = null;
            using (var pdfOpenDocument = this.Helper_GetPdfInfoReader())
            {
                countPages = pdfOpenDocument.Get_TotalPageCount();
                // Only documents with more than 10 pages prompt the user. For 30 pages, answering
                // No loads pages 0–4 and 25–29 instead of all 30.
                if (countPages > CONST_CountPagesThreshold)
                {
                    string message = $"Počet stránek dokumentu je příliš velký ({countPages}). Chcete opravdu načíst všechny stránky (Ano), nebo pouze prvních a posledních {CONST_CountPagesFromUpDown} (Ne)?";
                    DispatcherHelper.CheckInvokeOnUI(() =>
                    {
                        var res = System.Windows.MessageBox.Show(message, "Varování", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Information);
                        if (res == System.Windows.MessageBoxResult.No)
                        {
                            readAllPages = false;
                        }

                    });
                }
                //      Pokud readAllPages == true
                //              Načítáme všechny pages
                //      Pokud readAllPages == false
                //              Načítáme Subset list
                //              Pokud 5 + 5 <= countPages - Pak uděláme subset: first5 + last5
                //              Pokud 5 + 5 > countPages -> uděláme seq od 0 -> last
                pagesInfo = readAllPages ? pdfOpenDocument.Get_PageInfos() : this.Helper_GetSubsetPageInfos(CONST_CountPagesFromUpDown, pdfOpenDocument);
            }

            GC.Collect();

            // The app-starting cursor is shown for the whole rendering loop and the final progress
            // reset.
            using (new OverrideCursor(System.Windows.Input.Cursors.AppStarting))
            {
                // Second phase: progress now counts loaded pages instead of percent.
                DispatcherHelper.CheckInvokeOnUI(() =>
                {
                    //      Progress
                    this.Form_LoadingProgress.MaxStep.Value = pagesInfo.Length;
                    this.Form_LoadingProgress.Step.Value = 0;
                    this.Form_LoadingProgress.Visibility.Value = true;
                    this.Form_LoadingProgress.CountningPages.Value = false;
                });
                var bitmapGenerator = this.Helper_Get_ImageFromPDFGenerator();
                int index = 0;
                // pagesInfo holds 0-based Number values, while the generator is given 1-based page
                // numbers. index ties each yielded image back to pagesInfo, which assumes images
                // come back in the requested order.
                foreach (var i in bitmapGenerator.Get_PagesEnumerable(pagesInfo.Select(x => x.Number + 1).ToArray(), 128, ImageSaveFormat.Jpeg))
                {
                    var pageInfo = pagesInfo[index];
                    // Each page gets its own canvas scaled along X to a width of 760. The document
                    // size comes from page info, and the background image comes from the rendered
                    // tuple.
                    SignaturePositionCanvasControl_ViewModel childModel = new SignaturePositionCanvasControl_ViewModel();
                    childModel.ScaleByX = true;
                    childModel.ScaleFitTo.Width = 760;
                    childModel.Set_DocumentSize(pageInfo.Width, pageInfo.Height);
                    childModel.Set_EnableBorder(true);
                    childModel.Set_BGImage(i.Item2, i.Item3, pageInfo.Number + 1);
                    // These handlers are removed again in Command_UnloadWindow_Action.
                    childModel.Event_CurrentFrameChange += this.Model_Event_CurrentFrameChange;
                    childModel.Event_EndMoving_FrameTooSmall += this.Model_Event_EndMoving_FrameTooSmall;
                    DispatcherHelper.CheckInvokeOnUI(() =>
                    {
                        this.Form_Pages.Add(new PageViewData(pageInfo.Number + 1, childModel));
                        // Step is set to the number of pages added so far, for example 3 after the
                        // third page.
                        this.Form_LoadingProgress.Step.Value = index + 1;
                    });
                    index++;

                    // Checked only after a page has been added. A cancel therefore keeps every
                    // page loaded so far in Form_Pages.
                    if (_loadTaskCancel)
                    {
                        break;
                    }
                }

                // Hides the progress bar after both a full load and a cancelled one.
                DispatcherHelper.CheckInvokeOnUI(() =>
                {
                    //      Progress
                    this.Form_LoadingProgress.MaxStep.Value = pagesInfo.Length;
                    this.Form_LoadingProgress.Step.Value = 0;
                    this.Form_LoadingProgress.Visibility.Value = false;
                });
            }
        }


        /// <summary>
        /// Získání thumbs obrázků
        /// </summary>
        /// <param name="pages"></param>
        /// <returns></returns>
        private (PdfPageInfo, Stream)[] Get_ThumbImages(int[] pages)
        {
            // Renders the given 1-based pages with the same settings as the loading loop. Of each
            // rendered tuple, only the page info (Item2) and the image stream (Item3) are kept.
            Classes.GemBox.PDF.ImageFromPdfGenerator img2 = new Classes.GemBox.PDF.ImageFromPdfGenerator(_documentFullFileName);
            var a2 = img2.Get_Pages(pages, 128, ImageSaveFormat.Jpeg);

            var resList = new List<(PdfPageInfo, Stream)>();
            for (int i = 0; i < a2.Length; i++)
            {
                resList.Add((a2[i].Item2, a2[i].Item3));
            }
            return resList.ToArray();
        }


        private Classes.GemBox.PDF.ImageFromPdfGenerator Helper_Get_ImageFromPDFGenerator()
        {
            return new Classes.GemBox.PDF.ImageFromPdfGenerator(_documentFullFileName);
        }

        /// <summary>
        /// A frame left too small forces auto-size on and immediately resizes the current frame to
        /// the stored auto-size dimensions.
        /// </summary>
        private void Model_Event_EndMoving_FrameTooSmall(object sender, EventArgs e)
        {
            this.Form_SignatureAutoSize.Value = true;
            this.Command_SignatureAutoSizeChange_Action();
        }

        private void Model_Event_CurrentFrameChange(object sender, SignaturePositionCanvasControl_ViewModel.CurrentFrameChange_EventArgs e)
        {
            //      Při změně framu pro jeden page toho musím vypnout pro všechny page
            foreach (PageViewData i in this.Form_Pages)
            {
                // Every page except the sender loses its frame, so only one page holds a signature
                // position at a time.
                if (i.SPCC != sender)
                {
                    i.SPCC.Set_SignPosition_Clear();
                }
            }
            // A manual width or height change turns auto-size off without resizing anything. A
            // move that changes neither keeps the current setting.
            if (e.WasChanged_Width || e.WasChanged_Height)
            {
                this.Form_SignatureAutoSize.Value = false;
            }

        }

        /// <summary>
        /// Pokud jsou na vstupu pouze XX stránek, pak načteme vše
        /// Jinak: z pdf načteme first5 a last5
        /// </summary>
        /// <param name="firstLastCount"></param>
        /// <returns></returns>
        private Tools.PageInfo[] Helper_GetSubsetPageInfos(int firstLastCount, Tools.PDFInfoReader pdfInfoReader)
        {
            // A HashSet removes pages that fall in both the first and the last range. With 7 pages
            // and firstLastCount 5, the first loop adds 0–4 and the second adds 6 down to 2. The
            // result is all 7 pages, each once, in ascending order.
            HashSet<int> set = new HashSet<int>();
            List<Tools.PageInfo> infos = new List<Tools.PageInfo>(firstLastCount * 2);
            var pdfOpenDocument = pdfInfoReader;
            int countPages = pdfOpenDocument.Get_TotalPageCount();
            //      Prvních X stránek
            {
                var cc = Math.Min(firstLastCount, countPages);
                for (int i = 0; i < cc; i++)
                {
                    set.Add(i);
                }
            }
            //      Posledních X stránek
            {
                // Math.Max keeps the start index at zero or above when the document is shorter
                // than firstLastCount.
                int startAt = Math.Max(0, countPages - firstLastCount);
                for (int i = countPages - 1; i >= startAt; i--)
                {
                    set.Add(i);
                }
            }

            foreach (int i in set.OrderBy(x => x))
            {
                // Get_PageInfo takes a 0-based page index.
                infos.Add(pdfOpenDocument.Get_PageInfo(i));

            }
            return infos.ToArray();
        }

        private Tools.PDFInfoReader Helper_GetPdfInfoReader()
        {
            // Reports opening progress through PDfOpenDocument_OnProgress. The caller disposes the
            // returned reader with a using block.
            return Tools.PDFInfoReader.Create(_documentFullFileName, this.PDfOpenDocument_OnProgress);
        }

        /// <summary>
        /// Při progresu otevírání PDF dokumentu načítáme progressbar
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="Percent"></param>
        /// <param name="Cancel"></param>
        private void PDfOpenDocument_OnProgress(object Sender, int Percent, ref bool Cancel)
        {
            // Percent is written against MaxStep 100, which was set in the first phase. Cancel is
            // never set, so opening the PDF is not aborted through this callback.
            DispatcherHelper.CheckInvokeOnUI(() =>
            {
                this.Form_LoadingProgress.Step.Value = Percent;
            });
        }
    }
}
