namespace RENBERA.Signing.PDF.Settings
{
    /// <summary>
    /// Nastavení podpisu PDF (PAdES) pro PDFSign.
    /// </summary>
    public class SignSettings
    {
        /// <summary>
        /// sha256 has the same value as Sha256. Both names compare equal and map to the same
        /// algorithm.
        /// </summary>
        public enum eHashAlgorithm
        {
            Sha1,
            Sha256,
            Sha384,
            Sha512,
            sha256 = Sha256,
        }

        /// <summary>
        /// Verze RSA podpisu: PKCS#1 v1.5 nebo RSASSA-PSS (PKCS#1 v2.1).
        /// </summary>
        public enum RSASignatureVersion
        {
            PKCS_PSS15,
            PKCS_PSS21,
        }

        public TSP_Settings TSP_Settings = new TSP_Settings();
        public SignLook SignLook = new SignLook();
        public EncryptFileSettings EncryptFile = new EncryptFileSettings();
        public OcspCrlSettings OcspCrlSettings = new OcspCrlSettings();
        public ProxySettings ProxySettings = new ProxySettings();

        public bool CreateBackupBeforeSign;
        public bool LockFormFields;
        public bool LockDocument;
        public bool CompatibleWithPDFA;
        public bool EnableConversionDocToPdf_BeforeSign;

        public string SignReason;
        public string SignLocation;

        public eHashAlgorithm HashAlgorithm = eHashAlgorithm.Sha256;
        /// <summary>
        /// The default is PKCS#1 v1.5, per the enum's summary.
        /// </summary>
        public RSASignatureVersion SignatureVersion = RSASignatureVersion.PKCS_PSS15;

        public SignSettings()
        {
        }

        /// <summary>
        /// Copy constructor. Nested settings are shallow-copied, so the copy never shares those
        /// setting objects with the source. EncryptFile is rebuilt field by field, and SignLook
        /// uses its own copy constructor. Reference fields inside the clones are still shared, such
        /// as TSP_LoginCert.
        /// </summary>
        public SignSettings(SignSettings data)
        {
            TSP_Settings = (TSP_Settings)data.TSP_Settings.MemberwiseCopy();
            SignLook = new SignLook(data.SignLook);
            EncryptFile = new EncryptFileSettings { Enable = data.EncryptFile.Enable, Password = data.EncryptFile.Password };
            OcspCrlSettings = (OcspCrlSettings)data.OcspCrlSettings.MemberwiseCopy();
            ProxySettings = (ProxySettings)data.ProxySettings.MemberwiseCopy();
            CreateBackupBeforeSign = data.CreateBackupBeforeSign;
            LockFormFields = data.LockFormFields;
            LockDocument = data.LockDocument;
            CompatibleWithPDFA = data.CompatibleWithPDFA;
            EnableConversionDocToPdf_BeforeSign = data.EnableConversionDocToPdf_BeforeSign;
            SignReason = data.SignReason;
            SignLocation = data.SignLocation;
            HashAlgorithm = data.HashAlgorithm;
            SignatureVersion = data.SignatureVersion;
        }
    }

    public class EncryptFileSettings
    {
        public bool Enable;
        public string Password;
    }

    /// <summary>
    /// Které revokační informace (OCSP/CRL) se mají vkládat do DSS.
    /// </summary>
    public class OcspCrlSettings
    {
        public bool Check_OCSP;
        public bool Check_CRL;
        public bool Mandatory_RevocationCheck;

        /// <summary>
        /// Preset: OCSP only, and the revocation check is mandatory.
        /// </summary>
        public void Init_MandatoryOCSPOnly()
        {
            Check_OCSP = true;
            Check_CRL = false;
            Mandatory_RevocationCheck = true;
        }

        /// <summary>
        /// Turns off every revocation option, including the mandatory flag.
        /// </summary>
        public void Clear()
        {
            Check_OCSP = false;
            Check_CRL = false;
            Mandatory_RevocationCheck = false;
        }

        internal object MemberwiseCopy()
        {
            return MemberwiseClone();
        }
    }

    public class ProxySettings
    {
        public enum eAuthMode
        {
            NoAuth,
            BasicAuth
        }

        public bool Enable;
        public string Host;
        public int Port;
        public string UserName;
        public string Password;
        public eAuthMode AuthMode;

        internal object MemberwiseCopy()
        {
            return MemberwiseClone();
        }
    }

    public class TSP_Settings
    {
        /// <summary>
        /// This enum is separate from SignSettings.eHashAlgorithm, so the timestamp hash is chosen
        /// independently of the signature hash.
        /// </summary>
        public enum eHashAlgorithm
        {
            SHA1,
            SHA256,
            SHA384,
            SHA512,
        }
        public enum eTSPLoginType
        {
            None,
            LoginPass,
            Certificate,
        }

        public bool IncludeTSP;
        public string TSP_Url;
        public string TSP_Login;
        public string TSP_Pass;
        public string TSP_OIDPolicy;
        public eHashAlgorithm TSP_HashAlgorithm = eHashAlgorithm.SHA256;
        public eTSPLoginType LoginType = eTSPLoginType.None;
        /// <summary>
        /// Shared by reference between a TSP_Settings instance and its MemberwiseCopy.
        /// </summary>
        public SBX509.TElX509Certificate TSP_LoginCert;

        internal object MemberwiseCopy()
        {
            return MemberwiseClone();
        }
    }
}
