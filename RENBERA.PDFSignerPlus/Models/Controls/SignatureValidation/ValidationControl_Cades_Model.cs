namespace RENBERA.PDFSignerPlus.Models.Controls.SignatureValidation
{
    /// <summary>
    /// Výsledek ověření CAdES podpisu pro záložku CAdES (ValidationControl_Cades_ViewModel.SetData)
    /// </summary>
    public class ValidationControl_Cades_Model
    {
        /// <summary>
        /// No initializer, so Items is null until set. Readers must handle null as well as an empty
        /// array.
        /// </summary>
        public ValidationControl_Cades_Model_SignItem[] Items { get; set; }
    }

    /// <summary>
    /// Jeden podpis souboru
    /// </summary>
    public class ValidationControl_Cades_Model_SignItem
    {
        public bool Valid { get; set; }
        public string Title { get; set; }
        public string Subject { get; set; }
        public string CertType { get; set; }
        public string DetailValidation { get; set; }
        public string ValidState { get; set; }
        public string ValidReason { get; set; }
        public string Qualified { get; set; }
        public bool SubjectHasPseudonym { get; set; }
    }
}
