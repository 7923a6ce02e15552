/*
 * Result window of the split tool. It binds to the given view model and, on every resize, makes
 * the second grid column fill the width the other columns leave.
 */
using System.Windows;
using System.Windows.Controls;

namespace RENBERA.PDFSignerPlus.Views.Windows.Tools
{
    /// <summary>
    /// Interaktionslogik für ToolSplit_ResultWindow.xaml
    /// </summary>
    public partial class ToolSplit_ResultWindow : WindowBase
    {
        public ToolSplit_ResultWindow()
            : this(null)
        {

        }

        public ToolSplit_ResultWindow(object dataContext)
        {
            this.DataContext = dataContext;
            InitializeComponent();
        }

        private void ListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var listView = sender as ListView;
            listView.BeginInit();

            var gridView = listView.View as GridView;
            // The scrollbar width is reserved so the columns fit even when the bar is shown.
            double width = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth;

            // Index 1 is the stretching column. Example: a 600-wide list, a 17-wide scrollbar and
            // other columns of 100 and 150 leave 333 for it.
            int starColumnNumber = 1;
            for (int i = 0; i < gridView.Columns.Count; i++)
            {
                if (i != starColumnNumber)
                    width -= gridView.Columns[i].ActualWidth;
            }

            // Clamped so the column width never drops to zero or below.
            if (width < 1)
                width = 1;

            gridView.Columns[starColumnNumber].Width = width;

            listView.EndInit();
        }

    }
}
