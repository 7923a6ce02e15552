using System;
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using RENBERA.PDFSignerPlus.Helpers.FileFolder;
using RENBERA.PDFSignerPlus.UtilsMvvm;
using RENBERA.PDFSignerPlus.ViewModel;
using RENBERA.PDFSignerPlus.Views;

namespace RENBERA.PDFSignerPlus
{
    /// <summary>
    /// Hlavní okno: přetažené soubory posílá view modelu (Message_DragAndDrop_Files), po načtení spustí OnLoadCommand
    /// </summary>
    public partial class MainWindow : CustomBaseMainWindow
    {
        readonly MainViewModel _viewModel;

        public Guid VMTokenId => _viewModel.MessageTokenId;

        public MainWindow(MainViewModel viewModel) : base()
        {
            _viewModel = viewModel;
            DataContext = viewModel;
            viewModel.OwnerWindow = this;
            InitializeComponent();
        }

        private void Window_Drop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
                return;

            var files = Helper_Paths.GetAllFullFilePaths((string[])e.Data.GetData(DataFormats.FileDrop, false));
            if (files.Length == 0)
                return;

            var message = new MainViewModel.Message_DragAndDrop_Files() { Files = files };
            WeakReferenceMessenger.Default.Send(new TokenMessage<MainViewModel.Message_DragAndDrop_Files>(VMTokenId, message));
        }
    }
}
