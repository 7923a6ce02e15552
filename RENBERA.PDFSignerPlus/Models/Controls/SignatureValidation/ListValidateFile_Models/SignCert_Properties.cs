namespace RENBERA.PDFSignerPlus.Models.Controls.SignatureValidation.ListValidateFile_Models
{
    /// <summary>
    /// Vlastnosti podpisového certifikátu (kvalifikace, zaručený podpis / pečeť)
    /// </summary>
    public class SignCert_Properties
    {
        /// <summary>
        /// All flags start false, so a new instance claims no qualification until validation sets
        /// them.
        /// </summary>
        public bool Has_EUQualifyStatus { get; set; }
        public bool Was_DetectByCZAuthority { get; set; }
        public bool Has_PublicKeyOnQualifyDevice { get; set; }
        public bool Has_QualifySeal { get; set; }
        public bool Has_QualifySignature { get; set; }
        public bool Has_ZarucenaSeal { get; set; }
        public bool Has_ZarucenaSignature { get; set; }
    }
}
