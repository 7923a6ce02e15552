using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using RENBERA.PDFSignerPlus.Classes;
using RENBERA.PDFSignerPlus.Classes.Tools.AppLogProxies;
using RENBERA.PDFSignerPlus.Classes.WPF;
using RENBERA.PDFSignerPlus.ViewModel.New;
using RENBERA.PDFSignerPlus.WPFHelpers.DataSources;
using RENBERA.Signing;
using RENBERA.Signing.Enums;

namespace RENBERA.PDFSignerPlus.ViewModel
{
    /// <summary>
    /// Výběr certifikátu z úložiště Windows: jen certifikáty s privátním klíčem (podpisové), podle úložiště a textu
    /// </summary>
    public class SelectCertWindowViewModel : CustomBaseWindowViewModel
    {
        /// <summary>
        /// Starts empty so that filtering and the refresh work before loading, or after loading
        /// fails.
        /// </summary>
        List<CustomCertInfo> _allCerts = new List<CustomCertInfo>();

        /// <summary>
        /// Otisk SHA-256 certifikátu, který se má po načtení vybrat
        /// </summary>
        public string CertSHA256Fingerprint_startSelect { get; set; }

        public ObservableCollection<WpfComboSourceItem<CustomCertInfo.SystemStore>> StoreTypes_SourceData { get; } = new ObservableCollection<WpfComboSourceItem<CustomCertInfo.SystemStore>>()
        {
            new WpfComboSourceItem<CustomCertInfo.SystemStore>(CustomCertInfo.SystemStore.My, "Osobní"),
            new WpfComboSourceItem<CustomCertInfo.SystemStore>(CustomCertInfo.SystemStore.None, "Všechna úložiště")
        };
        public PropertyModelViewMvvM<WpfComboSourceItem<CustomCertInfo.SystemStore>> StoreTypes_SelectedItem { get; } = new PropertyModelViewMvvM<WpfComboSourceItem<CustomCertInfo.SystemStore>>();
        public PropertyModelViewMvvM<string> Form_Filter { get; } = new PropertyModelViewMvvM<string>();

        /// <summary>
        /// Certifikáty k výběru: Key = otisk SHA-256, Name = text řádku
        /// </summary>
        public ObservableCollection<WpfComboSourceItem<string>> Certs_SourceData { get; } = new ObservableCollection<WpfComboSourceItem<string>>();
        public PropertyModelViewMvvM<WpfComboSourceItem<string>> Certs_SelectedItem { get; } = new PropertyModelViewMvvM<WpfComboSourceItem<string>>();

        public ICommand Command_WindowLoaded { get; private set; }
        public ICommand Command_Choose { get; private set; }

        public SelectCertWindowViewModel() : base()
        {
            SharedCommandsInit();
            Command_WindowLoaded = new RelayCommand(Command_WindowLoaded_Action);
            Command_Choose = new RelayCommand<Window>(Command_Choose_Action);
            // The default store is set before `Action_WasSet` is attached, so construction does
            // not trigger a refresh against the still-empty certificate list.
            StoreTypes_SelectedItem.Value = StoreTypes_SourceData[0];
            StoreTypes_SelectedItem.Action_WasSet = Helper_Refresh;
            Form_Filter.Action_WasSet = Helper_Refresh;
        }

        public string GetSelectedCerFingerprint()
        {
            // Null when no row is selected.
            return Certs_SelectedItem.Value?.Key;
        }

        private void Command_WindowLoaded_Action()
        {
            MethodCaller.Call_WithCatchExeption(() =>
            {
                QCAManager qca = QCAManager.Get_Default();
                // If reading the store throws, `_allCerts` keeps its previous contents, which is
                // an empty list on first load.
                _allCerts = new CertificateStorageReader(qca.Get_FingerPrintsSHA256(), qca.Get_Subjects(), new AppGlobal("SelectCert")).GetAll();
            }, true, "Načtení certifikátů z úložiště selhalo");
            // The list is rebuilt even after a failed load, so the window still opens with an
            // empty list.
            Helper_Refresh();
            // The fingerprint is matched ignoring case. If `CertSHA256Fingerprint_startSelect` is
            // unset or not found, nothing is selected.
            Certs_SelectedItem.Value = Certs_SourceData.FirstOrDefault(x => string.Equals(x.Key, CertSHA256Fingerprint_startSelect, StringComparison.OrdinalIgnoreCase));
        }

        private void Command_Choose_Action(Window window)
        {
            // Without a selection the dialog stays open. Setting `DialogResult` closes a window
            // shown with `ShowDialog`.
            if (Certs_SelectedItem.Value == null)
                return;
            window.DialogResult = true;
        }

        private void Helper_Refresh()
        {
            Certs_SourceData.Clear();
            // A missing store selection is treated as "all stores".
            foreach (CustomCertInfo cert in Filter(_allCerts, StoreTypes_SelectedItem.Value?.Key ?? CustomCertInfo.SystemStore.None, Form_Filter.Value))
            {
                // Only `Yes` is marked as qualified; `No` and unknown show nothing.
                string qualified = cert.IsQCert == YesNowUnkownType.Yes ? ", kvalifikovaný" : "";
                // The row text is "subject CN (issuer CN[, kvalifikovaný], platný do dd.MM.yyyy)".
                // The expiry is converted from UTC to local time before it is formatted.
                Certs_SourceData.Add(new WpfComboSourceItem<string>(cert.CertSHA256Fingerprint,
                    $"{cert.Subject.CommonName} ({cert.Issuer.CommonName}{qualified}, platný do {cert.ValidToUtc.ToLocalTime():dd.MM.yyyy})"));
            }
        }

        /// <summary>
        /// Podpisové certifikáty (s privátním klíčem) z úložiště (None = všechna), jejichž subjekt nebo vydavatel obsahuje text
        /// </summary>
        public static IEnumerable<CustomCertInfo> Filter(IEnumerable<CustomCertInfo> certs, CustomCertInfo.SystemStore store, string text)
        {
            // A null or whitespace-only text matches every certificate.
            text = (text ?? string.Empty).Trim();
            // The query is lazy and runs again on each enumeration. Null common names count as
            // empty text, matching ignores case using the current culture, and results are sorted
            // by subject common name.
            return certs.Where(x => x.HasPrivateKey)
                .Where(x => store == CustomCertInfo.SystemStore.None || x.StoreLocation == store)
                .Where(x => text.Length == 0
                    || (x.Subject.CommonName ?? "").Contains(text, StringComparison.CurrentCultureIgnoreCase)
                    || (x.Issuer.CommonName ?? "").Contains(text, StringComparison.CurrentCultureIgnoreCase))
                .OrderBy(x => x.Subject.CommonName);
        }
    }
}
