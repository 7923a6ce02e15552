/*
 * Pairs a certificate fingerprint string with a free-text note for JSON storage through
 * Newtonsoft.Json. The fingerprint is read and written under the key CertTimepstampSHA256, not its
 * field name, so stored files must keep that key.
 */
using Newtonsoft.Json;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileVOs
{
    public class CertAdditionalData
    {
        /// <summary>
        /// Hash otisku certifikátu v hexadecimálním formátu
        /// </summary>
        [JsonProperty(PropertyName = "CertTimepstampSHA256")]
        public string CertSHA256Fingerprint;

        /// <summary>
        /// Poznámka
        /// </summary>
        [JsonProperty(PropertyName = "Note")]
        public string Note;

        public CertAdditionalData()
        {
        }

        public CertAdditionalData(string certSHA256Fingerprint, string note)
        {
            CertSHA256Fingerprint = certSHA256Fingerprint;
            Note = note;
        }

        /// <summary>
        /// Copies both string references from data. A null data throws NullReferenceException.
        /// </summary>
        public CertAdditionalData(CertAdditionalData data)
        {
            Note = data.Note;
            CertSHA256Fingerprint = data.CertSHA256Fingerprint;
        }
    }
}
