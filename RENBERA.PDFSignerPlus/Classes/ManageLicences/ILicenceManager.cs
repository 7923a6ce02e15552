using System;
using System.IO;

namespace RENBERA.PDFSignerPlus.Classes.ManageLicences
{
    /// <summary>
    /// None means no usable licence type. LicenceManager also returns it for a certificate whose OU
    /// names no known product.
    /// </summary>
    public enum eLicenceType
    {
        None,
        PdfSignerPlus,
        PDFSignerPlusPro,
        DebugAll,
        Unknown
    }

    /// <summary>
    /// Implemented by LicenceManager and by LicenceManagerFake, which keeps fixed state.
    /// </summary>
    public interface ILicenceManager
    {
        SBX509.TElX509Certificate CurrentLicCert { get; }
        DateTime Cert_ValidFrom { get; }
        DateTime Cert_ValidTo { get; }

        void Set_DateTrialExpire(DateTime dateInstallUtc);
        void LoadLicence();
        void LoadLicence(string filePath);
        void LoadLicence(Stream fileStream);
        void ClearLicence();
        void SaveLicence();
        LicenceValidityInfo Get_ValidityInfo();
        void GenExpireDate();
        void ValidateLicence();
    }
}
