using Newtonsoft.Json;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileVOs
{
    public class CertAdditionalData
    {
        /// <summary>
        /// Hash otisku certifikátu v hexadecimálním formátu
        /// </summary>
        [JsonProperty(PropertyName = "CertTimepstampSHA256")]
        public string CertTimepstampSHA256;

        /// <summary>
        /// Poznámka
        /// </summary>
        [JsonProperty(PropertyName = "Note")]
        public string Note;

        public CertAdditionalData()
        {
        }

        public CertAdditionalData(string certTimestampSHA256, string note)
        {
            CertTimepstampSHA256 = certTimestampSHA256;
            Note = note;
        }

        public CertAdditionalData(CertAdditionalData data)
        {
            Note = data.Note;
            CertTimepstampSHA256 = data.CertTimepstampSHA256;
        }
    }
}
