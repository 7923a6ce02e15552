/*
 * Code-behind for the signing result window. It binds to the supplied DataContext and keeps column
 * 1 of its GridView list stretched to fill the width the other columns leave.
 */
using RENBERA.PDFSignerPlus.ViewModel.Windows;
using System.Windows;
using System.Windows.Controls;

namespace RENBERA.PDFSignerPlus.Views
{
    /// <summary>
    /// Interaction logic for SignResultWindow.xaml
    /// </summary>
    public partial class SignResultWindow : WindowBase
    {
        public SignResultWindow() : this(null)
        {

        }
        public SignResultWindow(object dataContext) : base()
        {
            this.DataContext = dataContext;
            this.InitializeComponent();
        }
        #region ListViewColumns
        /// <summary>
        /// Sizes the column at index 1 to the list's width minus a vertical scrollbar's width and
        /// the other columns' actual widths. For example, a 600-wide list with a 17-wide scrollbar
        /// and other columns of 100 and 150 gives column 1 a width of 333.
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

            // Clamped to 1 so a narrow list never gives the column a zero or negative width.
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
