using System;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;

namespace RENBERA.PDFSignerPlus.ViewModel.New
{
    /// <summary>
    /// Base všech view modelů. Sama nedědí z typů WPF: podpis bez okna (sign) načítá vnořené typy view modelů.
    /// </summary>
    public class CustomBaseViewModel : ObservableObject
    {
        /// <summary>
        /// Token zpráv messengeru určených tomuto view modelu
        /// </summary>
        public Guid MessageTokenId { get; set; } = Guid.NewGuid();

        /// <summary>
        /// Okno view modelu (vlastník dialogů), nastavuje WindowHelpers.SetOwners
        /// </summary>
        public Window OwnerWindow { get; set; }
    }
}
