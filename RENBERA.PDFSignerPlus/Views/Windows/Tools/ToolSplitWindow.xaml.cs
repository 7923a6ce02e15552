/*
 * Split-tool window that accepts a PDF dropped onto it. A drop is filtered down to PDF paths, and
 * the first one is sent as a token-scoped message through the shared messenger to the view model,
 * which picks the file up. The mouse wheel is remapped so that a scroll viewer moves by the raw
 * wheel delta.
 */
using CommunityToolkit.Mvvm.Messaging;
using RENBERA.PDFSignerPlus.Helpers.FileFolder;
using RENBERA.PDFSignerPlus.UtilsMvvm;
using RENBERA.PDFSignerPlus.ViewModel.New;
using RENBERA.PDFSignerPlus.ViewModel.Windows.Tools;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RENBERA.PDFSignerPlus.Views.Windows.Tools
{
    /// <summary>
    /// Interaktionslogik für ToolSplitWindow.xaml
    /// </summary>
    public partial class ToolSplitWindow : WindowBase
    {
        /// <summary>
        /// Default WeakReferenceMessenger instance, which holds its recipients through weak
        /// references.
        /// </summary>
        private IMessenger _messenger = WeakReferenceMessenger.Default;

        public ToolSplitWindow()
            : this(null)
        {

        }

        public ToolSplitWindow(object dataContext)
        {
            this.DataContext = dataContext;
            InitializeComponent();
        }

        /// <summary>
        /// Get ID of MessengerToken
        /// </summary>
        /// <returns>Messenger die id</returns>
        private Guid Get_ViewDataTokenId()
        {
            // The token ties each message to this window's view model, so other windows listening
            // for the same message type do not react. The cast requires a
            // CustomBaseWindowViewModel.
            return ((CustomBaseWindowViewModel)this.DataContext).MessageTokenId;
        }

        /// <summary>
        /// Drop of files onto the drop area
        /// </summary>
        /// <param name="sender">UIElement</param>
        /// <param name="e">DragEventArgs</param>
        private void Window_Drop(object sender, DragEventArgs e)
        {
            // Only drops whose source permits a Link effect are handled.
            if ((e.AllowedEffects & DragDropEffects.Link) == DragDropEffects.Link)
            {
                string[] paths = (string[])e.Data.GetData(DataFormats.FileDrop, false);
                paths = Helper_Paths.GetAllFullFilePaths(paths);
                // Keeps .pdf files in any letter case: "a.PDF" passes, "a.pdfx" does not.
                paths = paths.Where(x => string.Equals(Path.GetExtension(x), ".pdf", StringComparison.OrdinalIgnoreCase)).ToArray();
                if (paths.Length != 0)
                {
                    ToolSplitWindow_ViewModel.Message_SelectedFile Message_SelectedFile = new ToolSplitWindow_ViewModel.Message_SelectedFile();
                    // Only the first matching PDF is sent; any others are ignored.
                    Message_SelectedFile.File = paths[0];
                    _messenger.Send(new TokenMessage<ToolSplitWindow_ViewModel.Message_SelectedFile>(Get_ViewDataTokenId(), Message_SelectedFile));
                }
            }
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollViewer = (ScrollViewer)sender;
            // Delta is positive when the wheel rolls away from the user, so subtracting it scrolls
            // up; a delta of 120 moves the offset by 120.
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
            // Marked handled so the viewer's own wheel scrolling does not also apply.
            e.Handled = true;
        }
    }
}
