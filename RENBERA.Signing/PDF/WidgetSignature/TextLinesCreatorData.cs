using System.IO;
using System.Security.Cryptography.X509Certificates;
using RENBERA.Signing.PDF.Settings;
using SBX509;

namespace RENBERA.Signing.PDF.WidgetSignature
{
    /// <summary>
    /// Údaje certifikátu pro texty podpisu (bez certifikátu vzorové texty pro náhled).
    /// </summary>
    public class TextLinesCreator_CertData
    {
        public string Subject_CommonName = "Jméno Příjmení";
        public string Subject_Organization = "Organizace";
        public string Algorithm = "sha256RSA";

        /// <summary>
        /// Keeps the sample values so a preview can be drawn without a certificate.
        /// </summary>
        public TextLinesCreator_CertData()
        {
        }

        /// <summary>
        /// CN and organization come from the SecureBlackbox subject. The algorithm name comes from
        /// re-encoding the certificate and reading it with .NET's X509CertificateLoader.
        /// </summary>
        public TextLinesCreator_CertData(TElX509Certificate cert)
        {
            Subject_CommonName = cert.SubjectName.CommonName;
            Subject_Organization = cert.SubjectName.Organization;
            using (var ms = new MemoryStream())
            {
                cert.SaveToStream(ms);
                Algorithm = X509CertificateLoader.LoadCertificate(ms.ToArray()).SignatureAlgorithm.FriendlyName;
            }
        }
    }

    public class TextLinesCreator_TextData
    {
        /// <summary>
        /// Empty by default, so Create returns no lines.
        /// </summary>
        public SignLook_Text[] Texts = [];
        public bool Position_AutomaticHeight;
        public bool Position_AutomaticWidth;

        public TextLinesCreator_TextData()
        {
        }

        public TextLinesCreator_TextData(SignLook signLook)
        {
            Texts = signLook.Texts;
            Position_AutomaticHeight = signLook.Position.AutomaticHeight;
            Position_AutomaticWidth = signLook.Position.AutomaticWidth;
        }
    }
}
