/*
 * Code-behind for the PDF merge tool window. Files dropped on it are expanded into full paths,
 * filtered to .pdf and sent through the weak-reference messenger as a token-tagged message for the
 * window's view model. The token is read from the DataContext, so only a receiver registered under
 * that same MessageTokenId gets the files. The list's column 1 is also resized to fill the
 * remaining width.
 */
using CommunityToolkit.Mvvm.Messaging;
using RENBERA.PDFSignerPlus.UtilsMvvm;
using RENBERA.PDFSignerPlus.ViewModel.New;
using RENBERA.PDFSignerPlus.ViewModel.Windows;
using RENBERA.PDFSignerPlus.ViewModel.Windows.Tools;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace RENBERA.PDFSignerPlus.Views.Windows.Tools
{
    /// <summary>
    /// Interaction logic for ToolMergeWindow.xaml
    /// </summary>
    public partial class ToolMergeWindow : WindowBase
    {
        public ToolMergeWindow() : this(null)
        {

        }

        /// <summary>
        /// The shared default messenger holds receivers weakly, so the window and the view model
        /// need no direct reference to each other.
        /// </summary>
        private IMessenger _messenger = WeakReferenceMessenger.Default;
        public ToolMergeWindow(object dataContext) : base()
        {
            this.DataContext = dataContext;

            this.InitializeComponent();
        }

        /// <summary>
        /// Throws InvalidCastException if DataContext is not a CustomBaseWindowViewModel, and
        /// NullReferenceException if it is null.
        /// </summary>
        private Guid Get_ViewDataTokenId()
        {
            return ((CustomBaseWindowViewModel)DataContext).MessageTokenId;
        }

        private void Window_Drop(object sender, DragEventArgs e)
        {
            // A drop whose source does not allow the Link effect is ignored entirely.
            if (!e.AllowedEffects.HasFlag(DragDropEffects.Link))
            {
                return;
            }

            var files = (String[])e.Data.GetData(DataFormats.FileDrop, false);
            files = RENBERA.PDFSignerPlus.Helpers.FileFolder.Helper_Paths.GetAllFullFilePaths(files);

            // More than 10000 paths after expansion aborts the drop with an exception, before any
            // filtering or message is sent.
            if (files.Length > 10000)
            {
                throw new Exception("You select too much files for merge");
            }


            // Keeps only paths whose extension is .pdf, compared case-insensitively, so report.PDF
            // is kept and notes.txt is dropped.
            files = files.Where(x => String.Equals(System.IO.Path.GetExtension(x), ".pdf", StringComparison.OrdinalIgnoreCase)).ToArray();

            // If no PDF remains, no message is sent.
            if (files.Length != 0)
            {
                var message = new ToolMergeWindow_ViewModel.Message_SelectedFiles();

                message.Files = files;
                _messenger.Send(new TokenMessage<ToolMergeWindow_ViewModel.Message_SelectedFiles>(Get_ViewDataTokenId(), message));
            }
        }


        #region ListViewColumns
        /// <summary>
        /// Same fill rule as in the result window: column 1 gets the list width minus the scrollbar
        /// width and the other columns' widths, never less than 1. For example, a 500-wide list, a
        /// 17-wide scrollbar and other columns totalling 200 give 283.
        /// </summary>
        private void ListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ListView listView = sender as ListView;
            listView.BeginInit();

            GridView gridView = listView.View as GridView;

            double width = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth;
            int resizableColumnIndex = 1;
            for (int i = 0; i < gridView.Columns.Count; i++)
            {
                if (i != resizableColumnIndex)
                {
                    width -= gridView.Columns[i].ActualWidth;
                }
            }

            if (width < 1)
            {
                width = 1;
            }

            gridView.Columns[resizableColumnIndex].Width = width;

            listView.EndInit();
        }
        #endregion
    }
}
