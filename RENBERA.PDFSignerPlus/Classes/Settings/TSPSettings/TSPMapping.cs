using RENBERA.PDFSignerPlus.Classes.LTService.Helpers;
using RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings.TSPVOs;
using RENBERA.Signing;
using System.IO;
using CommonTSP = RENBERA.Signing.Sign.Common.Settings.TSP_Settings;
using PdfTSP = RENBERA.Signing.PDF.Settings.TSP_Settings;

namespace RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings
{
    /// <summary>
    /// Data TSP serveru do nastavení knihovny: společné TSP_Settings (CAdES, ASiC, ZPMZ, razítko zprávy) a PDF (PAdES).
    /// Vzor TSPMappingXAdES.
    /// </summary>
    internal static class TSPMapping
    {
        /// <summary>
        /// Writes TSP data into the common settings. A null tspVO leaves settings unchanged,
        /// keeping what the profile mapping set.
        /// </summary>
        public static void MapProfileTo_SignSettings(TSPVO tspVO, CommonTSP settings)
        {
            if (tspVO == null)
            {
                return;
            }

            settings.LoginType = TSPMappingXAdES.mapTSPLoginType.MapByKey(tspVO.TSPData.LoginType);
            settings.TSP_Login = tspVO.TSPData.TSP_Login;
            settings.TSP_Pass = tspVO.TSPData.TSP_Pass;
            settings.TSP_Url = tspVO.TSPData.TSP_Url;
            settings.TSP_HashAlgorithm = TSPMappingXAdES.mapHashAlgorithm.MapByKey(tspVO.TSPData.TSP_HashAlgorithm);
            settings.TSP_OIDPolicy = tspVO.TSPData.TSP_OIDPolicy;

            // A certificate is taken only for certificate login. If both CertByPath and
            // CertFromStore are set, the store certificate wins because it is assigned last.
            if (settings.LoginType == CommonTSP.eTSPLoginType.Certificate)
            {
                if (tspVO.TSPData.TSP_CertByPath)
                {
                    settings.TSP_AuthorizeCertificate = new NewAPI_Certificate(new nsoftware.SecureBlackbox.Certificate(tspVO.TSPData.TSP_CertificatePath, tspVO.TSPData.TSP_CertificatePassword));
                }
                if (tspVO.TSPData.TSP_CertFromStore)
                {
                    settings.TSP_AuthorizeCertificate = CertificateStorageReader_NewAPI.GetCert_BySHA256(tspVO.TSPData.TSP_Store_CertFingerPrint_SHA256);
                }
            }
        }

        /// <summary>
        /// PDF variant: the same steps, but with the ObjectMappings maps and the PDF enums.
        /// </summary>
        public static void MapProfileTo_SignSettings(TSPVO tspVO, PdfTSP settings)
        {
            if (tspVO == null)
            {
                return;
            }

            settings.LoginType = ObjectMappings.SQLite_Sign_LoginTypeMap.MapByKey(tspVO.TSPData.LoginType);
            settings.TSP_Login = tspVO.TSPData.TSP_Login;
            settings.TSP_Pass = tspVO.TSPData.TSP_Pass;
            settings.TSP_Url = tspVO.TSPData.TSP_Url;
            settings.TSP_HashAlgorithm = ObjectMappings.SQLite_Sign_TSPHashAlgorithmMap.MapByKey(tspVO.TSPData.TSP_HashAlgorithm);
            settings.TSP_OIDPolicy = tspVO.TSPData.TSP_OIDPolicy;

            if (settings.LoginType == PdfTSP.eTSPLoginType.Certificate)
            {
                if (tspVO.TSPData.TSP_CertByPath)
                {
                    // The whole file is read and loaded with the password; a missing file makes
                    // File.ReadAllBytes throw.
                    byte[] data = File.ReadAllBytes(tspVO.TSPData.TSP_CertificatePath);
                    settings.TSP_LoginCert = new SBX509.TElX509Certificate();
                    settings.TSP_LoginCert.LoadFromBufferAuto(data, 0, data.Length, tspVO.TSPData.TSP_CertificatePassword);
                }
                if (tspVO.TSPData.TSP_CertFromStore)
                {
                    settings.TSP_LoginCert = CertificateStorageReader.GetCert_BySHA256(tspVO.TSPData.TSP_Store_CertFingerPrint_SHA256).Cert;
                }
            }
        }
    }
}
