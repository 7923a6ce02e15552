/*
 * Shows the signatures found in one validated file, along with details for the selected signature.
 * API_SetSignatures copies the signature models into an array, adds one list entry per model
 * carrying the same Id, creates the commands, selects the first entry and fills the detail panel.
 * The left and right commands move Form_SignIndex within the list. The selection-changed command
 * rebuilds the detail panel by finding the model whose Id matches the selected entry. The
 * remaining commands write the selected certificate, the selected validation log, or a PDF report
 * of all signatures to a temp file and open it, passing any failure to MethodCaller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using RENBERA.PDFSignerPlus.Classes.GemBox.PDF;
using RENBERA.PDFSignerPlus.Classes.WPF;
using RENBERA.PDFSignerPlus.Helpers;
using RENBERA.PDFSignerPlus.Models.Controls.SignatureValidation.ListValidateFile_Models;
using RENBERA.PDFSignerPlus.ViewModel.New;
using CommunityToolkit.Mvvm.Input;
using RENBERA.Shared.Helpers;

namespace RENBERA.PDFSignerPlus.ViewModel.Windows.SignatureValidation
{
    public class ValidatedFileDetailWindow_VM : CustomBaseWindowViewModel
    {
        /// <summary>
        /// One row of the signature list: a validity flag, a display name and an Id that links back
        /// to the source model.
        /// </summary>
        public class Form_SignatureItem
        {
            /// <summary>
            /// A new Guid by default; UpdateFromModel replaces it with the Id of the source model.
            /// </summary>
            public Guid Id { get; set; } = Guid.NewGuid();
            public PropertyModelViewMvvM<bool> IsValid { get; set; } = new PropertyModelViewMvvM<bool>();
            public PropertyModelViewMvvM<string> SignatureName { get; set; } = new PropertyModelViewMvvM<string>();

            public Form_SignatureItem()
            {
                
            }

            public Form_SignatureItem(bool isValid, string sigName)
            {
                IsValid.Value = isValid;
                SignatureName.Value = sigName;
            }
        }

        /// <summary>
        /// Text shown in the detail panel for the selected signature, one string per field.
        /// </summary>
        public class Form_SignatureDetail
        {
            public PropertyModelViewMvvM<string> ELSignatureType { get; set; } = new PropertyModelViewMvvM<string>();
            public PropertyModelViewMvvM<string> SignatureFormat { get; set; } = new PropertyModelViewMvvM<string>();
            public PropertyModelViewMvvM<string> Pseudonym { get; set; } = new PropertyModelViewMvvM<string>();
            public PropertyModelViewMvvM<string> SignCertificate { get; set; } = new PropertyModelViewMvvM<string>();
            public PropertyModelViewMvvM<string> SignCertificateValidity { get; set; } = new PropertyModelViewMvvM<string>();
            public PropertyModelViewMvvM<string> CRLOcspRevocation { get; set; } = new PropertyModelViewMvvM<string>();
            public PropertyModelViewMvvM<string> SignDateTime { get; set; } = new PropertyModelViewMvvM<string>();
            public PropertyModelViewMvvM<string> TSP { get; set; } = new PropertyModelViewMvvM<string>();
            public PropertyModelViewMvvM<string> HashType { get; set; } = new PropertyModelViewMvvM<string>();
            public PropertyModelViewMvvM<string> KeyType { get; set; } = new PropertyModelViewMvvM<string>();
            public PropertyModelViewMvvM<string> ValidationResult { get; set; } = new PropertyModelViewMvvM<string>();

            /// <summary>
            /// Called before every mapping so that no value from the previously selected signature
            /// stays visible when nothing is mapped.
            /// </summary>
            public void Clear()
            {
                CRLOcspRevocation.Value = string.Empty;
                ELSignatureType.Value = string.Empty;
                HashType.Value = string.Empty;
                KeyType.Value = string.Empty;
                Pseudonym.Value = string.Empty;
                SignatureFormat.Value = string.Empty;
                SignCertificate.Value = string.Empty;
                SignCertificateValidity.Value = string.Empty;
                SignDateTime.Value = string.Empty;
                TSP.Value = string.Empty;
                ValidationResult.Value = string.Empty;
            }
        }

        /// <summary>
        /// Kept in the same order as Form_Signatures; the show and export commands index it
        /// directly with Form_SignIndex.
        /// </summary>
        ValidateSignature_Model[] _sourceData;

        public ObservableCollection<Form_SignatureItem> Form_Signatures { get; set; } = new ObservableCollection<Form_SignatureItem>();
        /// <summary>
        /// -1 means no signature is selected; otherwise it is a position in Form_Signatures and
        /// _sourceData.
        /// </summary>
        public PropertyModelViewMvvM<int> Form_SignIndex { get; set; } = new PropertyModelViewMvvM<int>();
        public Form_SignatureDetail Form_SigDetail { get; set; } = new Form_SignatureDetail();
        public PropertyModelViewMvvM<string> Form_FileName { get; set; } = new PropertyModelViewMvvM<string>();



        public ValidatedFileDetailWindow_VM()
        {
            SharedCommandsInit();
        }

        public void API_SetFileName(string fileName)
        {
            Form_FileName.Value = fileName;
        }

        public void API_SetSignatures(IEnumerable<ValidateSignature_Model> signatures)
        {
            // ToArray reads the sequence once, so later indexing works on a fixed snapshot.
            _sourceData = signatures.ToArray();
            // UpdateFromModel appends to Form_Signatures without clearing it first.
            UpdateFromModel();

            // The commands are created only here, so they remain null until signatures have been
            // set.
            InitCommands();
            
            // For example, 3 signatures select index 0; an empty sequence gives -1, and
            // UpdateSelectedSign then only clears the detail panel.
            Form_SignIndex.Value = _sourceData.Length > 0 ? 0 : -1;
            UpdateSelectedSign();
        }

        public System.Windows.Input.ICommand Command_SignRight_Click { get; private set; }
        public System.Windows.Input.ICommand Command_SignLeft_Click { get; private set; }
        public System.Windows.Input.ICommand Command_SignSelectChanged_Click { get; private set; }
        public System.Windows.Input.ICommand Command_ShowValidationLog_Click { get; private set; }
        public System.Windows.Input.ICommand Command_ShowCertificate_Click { get; private set; }
        public System.Windows.Input.ICommand Command_ExportToPdf_Click { get; private set; }

        private void InitCommands()
        {
            Command_SignRight_Click = new RelayCommand(Command_SignRight_Click_Action);
            Command_SignLeft_Click = new RelayCommand(Command_SignLeft_Click_Action);
            Command_SignSelectChanged_Click = new RelayCommand(Command_SignSelectChanged_Click_Action);
            Command_ShowValidationLog_Click = new RelayCommand(Command_ShowValidationLog_Click_Action);
            Command_ExportToPdf_Click = new RelayCommand(Command_ExportToPdf_Click_Action);
            Command_ShowCertificate_Click = new RelayCommand(Command_ShowCertificate_Click_Action);
        }

        /// <summary>
        /// Does nothing when no signature is selected; otherwise it writes the raw certificate
        /// bytes to a temp file derived from the name "cert.cer" and opens that file.
        /// </summary>
        private void Command_ShowCertificate_Click_Action()
        {

            var index = Form_SignIndex.Value;
            if (index < 0)
                return;

            MethodCaller.Call_WithCatchExeption(() =>
            {
                var cert = _sourceData[index].SignCertRawPem;

                var p = FileHelper.FindNotExist_FileName(Path.Combine(FileHelper.GetTempFolder(), "cert.cer"));
                File.WriteAllBytes(p, cert);

                OpenUrl.Open(p);

            }, true, "Akce selhala");
        }


        /// <summary>
        /// Writes the selected signature's validation log as text to a temp file and opens it;
        /// errors go to MethodCaller together with the dialog text.
        /// </summary>
        private void Command_ShowValidationLog_Click_Action()
        {
            var index = Form_SignIndex.Value;
            if (index < 0)
                return;

            MethodCaller.Call_WithCatchExeption(() =>
            {
                var data = _sourceData[index].ValidationLog;

                var p = FileHelper.FindNotExist_FileName(Path.Combine(FileHelper.GetTempFolder(), "validationLog.txt"));
                File.WriteAllText(p, data);

                OpenUrl.Open(p);
            }, true, "Akce selhala");
        }

        /// <summary>
        /// The selected index only checks that a selection exists; the generated PDF covers every
        /// signature in _sourceData.
        /// </summary>
        private void Command_ExportToPdf_Click_Action()
        {
            var index = Form_SignIndex.Value;
            if (index < 0)
                return;

            MethodCaller.Call_WithCatchExeption(() =>
            {
                var data = _sourceData[index].ValidationLog;

                var p = FileHelper.FindNotExist_FileName(Path.Combine(FileHelper.GetTempFolder(), "pdfExport.pdf"));
                // The stream is disposed before OpenUrl.Open runs, so all written bytes are
                // flushed to the file before it is opened.
                using (Stream stream = File.OpenWrite(p))
                {
                    GeneratePDF.Generate(_sourceData.ToList(), stream);
                }

                OpenUrl.Open(p);
            }, true, "Akce selhala");
        }

        /// <summary>
        /// With 3 signatures and index 2, newIndex 3 exceeds 2, so the index stays put. This only
        /// changes Form_SignIndex and does not call UpdateSelectedSign itself.
        /// </summary>
        private void Command_SignRight_Click_Action()
        {
            var newIndex = Form_SignIndex.Value + 1;
            if (newIndex > Form_Signatures.Count - 1)
                return;

            Form_SignIndex.Value = newIndex;
        }

        /// <summary>
        /// At index 0, newIndex becomes -1 and is rejected, so the index never goes below the first
        /// entry.
        /// </summary>
        private void Command_SignLeft_Click_Action()
        {
            var newIndex = Form_SignIndex.Value - 1;
            if (newIndex < 0)
                return;

            Form_SignIndex.Value = newIndex;
        }

        private void Command_SignSelectChanged_Click_Action()
        {
            UpdateSelectedSign();
        }

        /// <summary>
        /// Looks the model up by the Id of the selected list entry rather than by position; if no
        /// model matches, the panel stays cleared.
        /// </summary>
        private void UpdateSelectedSign()
        {
            Form_SigDetail.Clear();

            var index = Form_SignIndex.Value;
            if (index < 0)
                return;

            var id = Form_Signatures[index].Id;
            var data = _sourceData.FirstOrDefault(x => x.Id == id);
            if (data == null)
                return;

            MapToSigDetail(data);
        }


        /// <summary>
        /// Fills every detail field from one model. The TSP field shows "Není" when there is no TSP
        /// name, and the dates are converted to local time and shown as short dates without the
        /// time of day.
        /// </summary>
        private void MapToSigDetail(ValidateSignature_Model data)
        {
            Form_SigDetail.ELSignatureType.Value = MapToText(data.SignCert_Properties);
            Form_SigDetail.ValidationResult.Value = MapToText(data.ValidationResult);
            Form_SigDetail.Pseudonym.Value = MapToText(data.Pseudonym);

            Form_SigDetail.SignCertificateValidity.Value = MapToSignCertValidity(data);

            Form_SigDetail.TSP.Value = string.IsNullOrWhiteSpace(data.TSPCN) ? "Není" : data.TSPCN;

            Form_SigDetail.SignDateTime.Value = data.SignatureTime.ToLocalTime().ToShortDateString();
            // Appends a marker when SignatureTimeIsfromPC is set, so that such a time is shown
            // differently from one taken from elsewhere.
            if (data.SignatureTimeIsfromPC)
                Form_SigDetail.SignDateTime.Value += " (z počítače)";

            Form_SigDetail.SignCertificate.Value = data.SignatureName;
            Form_SigDetail.SignatureFormat.Value = MapToText(data.SignatureType);

            Form_SigDetail.HashType.Value = data.TypeHashDocument;
            // The field is either "Ano" or left empty; "Ne" is never shown here.
            if (data.ClrOrOcspWasRewoked)
                Form_SigDetail.CRLOcspRevocation.Value = "Ano";
            else
                Form_SigDetail.CRLOcspRevocation.Value = "";

            // For example, a KeyType of "RSA" with KeyTypeSize 2048 gives "RSA (2048bit)".
            Form_SigDetail.KeyType.Value = data.KeyType + string.Format(" ({0}bit)", data.KeyTypeSize);
        }

        /// <summary>
        /// Values not listed in the switch map to an empty string.
        /// </summary>
        private string MapToText(ValidateSignature_Model.eValidationResult eRes)
        {
            switch (eRes)
            {
                case ValidateSignature_Model.eValidationResult.Valid:
                    return "Platný";
                case ValidateSignature_Model.eValidationResult.Invalid:
                    return "Neplatný";
                case ValidateSignature_Model.eValidationResult.CantDeternine:
                    return "Nerozhodnuto";
                default:
                    return "";
            }
        }

        private string MapToText(ValidateSignature_Model.eSignatureType eSigType)
        {
            switch (eSigType)
            {
                case ValidateSignature_Model.eSignatureType.PadesLegacy:
                    return "PAdES (legacy)";
                case ValidateSignature_Model.eSignatureType.Pades:
                    return "PAdES";
                case ValidateSignature_Model.eSignatureType.PadesT:
                    return "PAdES-T";
                case ValidateSignature_Model.eSignatureType.PadesLT:
                    return "PAdES-LT";
                case ValidateSignature_Model.eSignatureType.DocumentTimestamp:
                    return "Document Timestamp";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Used here for Pseudonym: true gives "Ano" and false gives "Ne".
        /// </summary>
        private string MapToText(bool eRes)
        {
            if (eRes)
                return "Ano";
            else
                return "Ne";
        }

        /// <summary>
        /// Detection by the CZ authority takes precedence, and within it the first true flag wins,
        /// in the order: qualified signature, qualified seal, Zaručená signature, Zaručená seal.
        /// Without that detection, EU qualified status gives the qualified-signature text, and
        /// anything else gives the generic one.
        /// </summary>
        private string MapToText(SignCert_Properties certProps)
        {
            string baseText = "";
            string certDescText = "";

            //If certificate was detected by the CZ authority
            if (certProps.Was_DetectByCZAuthority)
            {
                //Has inside qualify signature
                if (certProps.Has_QualifySignature)
                    baseText = "Kvalifikovaný elektronický podpis";

                //Has inside qualify seal
                else if (certProps.Has_QualifySeal)
                    baseText = "Kvalifikovaná elektronicá pečeť";

                //Has inside Zaručená signature
                else if (certProps.Has_ZarucenaSignature)
                    baseText = "Zaručený elektronický podpis";

                //Has inside Zaručená seal
                else if (certProps.Has_ZarucenaSeal)
                    baseText = "Zaručená elektronická pečeť";

                else
                    baseText = "Elektronicý podpis";
            }
            //Has qualifystatus for EU
            else if (certProps.Has_EUQualifyStatus)
                baseText = "Kvalifikovaný elektronický podpis";
            else
                baseText = "Elektronický podpis";

            // When the public key is on a qualified device, the extra text is appended after a
            // comma, for example "Elektronický podpis, vydaný na kvalifikovaném prostředku".
            if (certProps.Has_PublicKeyOnQualifyDevice)
                certDescText = "vydaný na kvalifikovaném prostředku";


            if (!string.IsNullOrEmpty(certDescText))
                baseText += ", " + certDescText;

            return baseText;
        }

        /// <summary>
        /// Gives "from - to" using local short dates, for example "1.2.2023 - 1.2.2025" under a
        /// Czech culture.
        /// </summary>
        private string MapToSignCertValidity(ValidateSignature_Model data)
        {
            return string.Format("{0} - {1}", data.SigValidFrom.ToLocalTime().ToShortDateString(),
                data.SigValidTo.ToLocalTime().ToShortDateString());
        }

        /// <summary>
        /// Keeps the source order and copies each model's Id, so that UpdateSelectedSign can find
        /// the model for a list entry; an entry is marked valid only when its result is exactly
        /// Valid.
        /// </summary>
        private void UpdateFromModel()
        {
            foreach (var item in _sourceData)
            {
                var newModel =
                    new Form_SignatureItem(item.ValidationResult == ValidateSignature_Model.eValidationResult.Valid,
                        item.SignatureName);
                newModel.Id = item.Id;

                Form_Signatures.Add(newModel);
            }
        }
    }
}
