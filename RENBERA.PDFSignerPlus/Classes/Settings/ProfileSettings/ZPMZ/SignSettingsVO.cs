using Newtonsoft.Json;
using System.Net.Cache;
using System.Runtime.Serialization;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ZPMZ
{
    /// <summary>
    /// ZPMZ signing options. There is no backup-before-sign flag, but there are PDF to PDF/A
    /// conversion settings. TSP_Settings here is the ZPMZ type, without AddValidationData.
    /// </summary>
    public class SignSettingsVO
    {
        /// <summary>
        /// Nastavení TSP serveru
        /// </summary>
        [JsonProperty(PropertyName = "TSP_Settings", Required = Required.Always)]
        public TSP_Settings TSP_Settings { get; set; }
        /// <summary>
        /// Hash algoritmus pro vytvoření podpisu
        /// </summary>
        [JsonProperty(PropertyName = "HashAlgorithm")]
        public eHashAlgorithm HashAlgorithm { get; set; }
        /// <summary>
        /// Umožnuje potlačit konverzi formátu dokumentu PDF na formát PDF/A před podepsáním.
        /// </summary>
        [JsonProperty(PropertyName = "EnableConversionPdfToPdfa_BeforeSign")]
        public bool EnableConversionPdfToPdfa_BeforeSign { get; set; }
        /// <summary>
        /// Umožnuje definovat formát dokumnentu, na který se konvertuje dokument PDF.
        /// Toto nastavení je bráno v úvahu pouze pokud EnableConversionPdfToPdfa_BeforeSign = true
        /// </summary>
        [JsonProperty(PropertyName = "ConversionPdfToPdfaType")]
        public eConversionPdfToPdfaType ConversionPdfToPdfaType { get; set; }
        /// <summary>
        /// Zapne vytvoření zálohy dokumentu PDF před provedením jeho konverze. 
        /// Funkcionalita je bráno v úvahu pouze pkud EnableConversionPdfToPdfa_BeforeSign je true
        /// </summary>
        [JsonProperty(PropertyName = "EnablePdfToPdfa_BackupBeforeConversion")]
        public bool EnablePdfToPdfa_BackupBeforeConversion { get; set; }

        public SignSettingsVO()
        {
            // Required.Always on TSP_Settings makes deserialization throw if the key is missing,
            // regardless of this default.
            this.TSP_Settings = new TSP_Settings();
            // Conversion stays disabled with type None, and backup before conversion stays false.
            this.HashAlgorithm = eHashAlgorithm.SHA256;
        }

        public SignSettingsVO Clone()
        {
            // The unqualified names on the right refer to this instance, the same as this.X.
            return new SignSettingsVO()
            {
                TSP_Settings = this.TSP_Settings.Clone(),
                HashAlgorithm = this.HashAlgorithm,
                ConversionPdfToPdfaType = ConversionPdfToPdfaType,
                EnableConversionPdfToPdfa_BeforeSign = EnableConversionPdfToPdfa_BeforeSign,
                EnablePdfToPdfa_BackupBeforeConversion = EnablePdfToPdfa_BackupBeforeConversion
            };
        }

        /// <summary>
        /// Převezme obsah z parametru.
        /// </summary>
        /// <param name="data"></param>
        public void Fill_From(SignSettingsVO data)
        {
            // Fills the existing nested object in place. A null data or data.TSP_Settings throws
            // NullReferenceException.
            this.TSP_Settings.Fill_From(data.TSP_Settings);
            this.HashAlgorithm = data.HashAlgorithm;
            this.ConversionPdfToPdfaType = data.ConversionPdfToPdfaType;
            this.EnableConversionPdfToPdfa_BeforeSign = data.EnableConversionPdfToPdfa_BeforeSign;
            this.EnablePdfToPdfa_BackupBeforeConversion = data.EnablePdfToPdfa_BackupBeforeConversion;
        }

        public enum eHashAlgorithm
        {
            [EnumMember(Value = "SHA1")]
            SHA1,
            [EnumMember(Value = "SHA256")]
            SHA256,
            [EnumMember(Value = "SHA384")]
            SHA384,
            [EnumMember(Value = "SHA512")]
            SHA512
        }

        /// <summary>
        /// None is the default value 0. With numeric enum output, reordering members changes which
        /// PDF/A level a saved profile selects.
        /// </summary>
        public enum eConversionPdfToPdfaType
        {
            [EnumMember(Value = "None")]
            None,

            [EnumMember(Value = "PdfA1a")]
            PdfA1a,

            [EnumMember(Value = "PdfA1b")]
            PdfA1b,

            [EnumMember(Value = "PdfA2a")]
            PdfA2a,

            [EnumMember(Value = "PdfA2b")]
            PdfA2b,

            [EnumMember(Value = "PdfA2u")]
            PdfA2u,

            [EnumMember(Value = "PdfA3a")]
            PdfA3a,

            [EnumMember(Value = "PdfA3b")]
            PdfA3b,

            [EnumMember(Value = "PdfA3u")]
            PdfA3u
        }
    }
}
