/*
 * Builds a PDF report of signature validation results with GemBox.Document. Each
 * ValidateSignature_Model item gets its own section holding a bordered two-column table of Czech
 * label/value rows. The whole document is then saved as PDF into the caller's stream. The
 * MapToText overloads and MapToSignCertValidity turn enums, flags, certificate properties and
 * dates into display text. AddRowWithCell and AddCell build each row. An empty list still saves a
 * document, just one with no sections.
 */
using RENBERA.PDFSignerPlus.Models.Controls.SignatureValidation.ListValidateFile_Models;
using GemBox.Document;
using GemBox.Document.Tables;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace RENBERA.PDFSignerPlus.Classes.GemBox.PDF
{
    /// <summary>
    /// Stateless helper: every member is static, so nothing is shared between calls to Generate.
    /// </summary>
    class GeneratePDF
    {

        /// <summary>
        /// Rows are added in a fixed order for every item, so each signature's table has the same
        /// eleven labels in the same places.
        /// </summary>
        public static void Generate(List<ValidateSignature_Model> data, Stream output)
        {
            DocumentModel document = new DocumentModel();

            foreach (var item in data)
            {
                Section section = new Section(document);
                document.Sections.Add(section);

                // The table starts with zero rows and two columns. AddRowWithCell appends each
                // row, always with exactly two cells to match.
                Table table = new Table(document, 0, 2);
                table.TableFormat.Borders.SetBorders(MultipleBorderTypes.All, BorderStyle.Single, Color.Black, 1D);
                // The table stretches to the full width of the section instead of sizing to its
                // content.
                table.TableFormat.PreferredWidth = new TableWidth(100D, TableWidthUnit.Percentage);
                section.Blocks.Add(table);

                // The MapToText overload is chosen at compile time by the property's type:
                // SignCert_Properties, the eSignatureType enum, or whichever of the other
                // overloads the property matches.
                AddRowWithCell(document, table, "Typ el. podpisu/ el. pečetě", MapToText(item.SignCert_Properties));
                AddRowWithCell(document, table, "Formát podpisu", MapToText(item.SignatureType));
                AddRowWithCell(document, table, "PSEUDONYM", MapToText(item.Pseudonym));

                AddRowWithCell(document, table, "Certifikát", item.SignCertSubject);
                AddRowWithCell(document, table, "Platnost kvalifikovaného certifikátu", MapToSignCertValidity(item));

                // The signature time is converted to local time and printed as a culture-dependent
                // short date, so the time of day is dropped.
                AddRowWithCell(document, table, "Datum podpisu", item.SignatureTime.ToLocalTime().ToShortDateString());

                // A null, empty or whitespace-only timestamp authority name is shown as "Není"
                // rather than as a blank cell.
                string tsaName = string.IsNullOrWhiteSpace(item.TSPCN) ? "Není" : item.TSPCN;
                AddRowWithCell(document, table, "Časové razítko", tsaName);


                AddRowWithCell(document, table, "HASH dokumentu", item.TypeHashDocument);
                // For example, KeyType "RSA" with KeyTypeSize 2048 gives "RSA (2048bit)".
                AddRowWithCell(document, table, "Klíč", string.Format("{0} ({1}bit)", item.KeyType, item.KeyTypeSize));

                AddRowWithCell(document, table, "Výsledek ověření", MapToText(item.ValidationResult));
            }

            // Default save options are used. The PDF is written into the given stream.
            PdfSaveOptions sOptions = new PdfSaveOptions();
            document.Save(output, sOptions);
        }

        /// <summary>
        /// Appends a new row at the end of the table, with the label in the first cell and the
        /// value in the second.
        /// </summary>
        private static void AddRowWithCell(DocumentModel doc, Table tb, string text, string text2)
        {
            TableRow row = new TableRow(doc);
            tb.Rows.Add(row);

            AddCell(doc, row, text);
            AddCell(doc, row, text2);
        }

        /// <summary>
        /// Each cell holds one paragraph containing the whole text.
        /// </summary>
        private static void AddCell(DocumentModel doc, TableRow tr, string text)
        {
            TableCell cell = new TableCell(doc);
            tr.Cells.Add(cell);
            Paragraph paragraph = new Paragraph(doc, text);
            cell.Blocks.Add(paragraph);
        }




        /// <summary>
        /// Any signature type not listed falls to the default and yields an empty string, so the
        /// row's value cell is blank.
        /// </summary>
        private static string MapToText(ValidateSignature_Model.eSignatureType eSigType)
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
        /// As with the signature type, an unlisted validation result produces an empty value cell.
        /// </summary>
        private static string MapToText(ValidateSignature_Model.eValidationResult eRes)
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

        /// <summary>
        /// Maps true to "Ano" and false to "Ne".
        /// </summary>
        private static string MapToText(bool eRes)
        {
            if (eRes)
                return "Ano";

            return "Ne";

        }

        /// <summary>
        /// Picks one base phrase by precedence. When the certificate was detected by the CZ
        /// authority, the order is qualified signature, qualified seal, zaručený signature,
        /// zaručená seal, then a generic signature. Otherwise only the EU qualify status decides.
        /// For example, CZ-detected with Has_QualifySeal and Has_PublicKeyOnQualifyDevice set gives
        /// "Kvalifikovaná elektronická pečeť, vydaný na kvalifikovaném prostředku". A null
        /// certProps throws.
        /// </summary>
        private static string MapToText(SignCert_Properties certProps)
        {
            string basicPart = "";
            string extendPart = "";

            if (certProps.Was_DetectByCZAuthority)
            {
                if (certProps.Has_QualifySignature)
                    basicPart = "Kvalifikovaný elektronický podpis";
                else if (certProps.Has_QualifySeal)
                    basicPart = "Kvalifikovaná elektronická pečeť";
                else if (certProps.Has_ZarucenaSignature)
                    basicPart = "Zaručený elektronický podpis";
                else if (certProps.Has_ZarucenaSeal)
                    basicPart = "Zaručená elektronická pečeť";
                else
                    basicPart = "Elektronický podpis";
            }
            else
            {
                if (certProps.Has_EUQualifyStatus)
                    basicPart = "Kvalifikovaný elektronicý podpis";
                else
                    basicPart = "Elektronicý podpis";
            }

            if (certProps.Has_PublicKeyOnQualifyDevice)
                extendPart = "vydaný na kvalifikovaném prostředku";

            // extendPart is non-empty only when the key-on-qualified-device flag is set, so the
            // comma separator appears only then.
            if (!string.IsNullOrEmpty(extendPart))
                basicPart += ", " + extendPart;

            return basicPart;
        }

        /// <summary>
        /// Formats the certificate validity as "from - to", both as local short dates, for example
        /// "1.1.2024 - 1.1.2026" under a Czech culture.
        /// </summary>
        private static string MapToSignCertValidity(ValidateSignature_Model data)
        {
            return string.Format("{0} - {1}", data.SigValidFrom.ToLocalTime().ToShortDateString(), data.SigValidTo.ToLocalTime().ToShortDateString());
        }
    }
}
