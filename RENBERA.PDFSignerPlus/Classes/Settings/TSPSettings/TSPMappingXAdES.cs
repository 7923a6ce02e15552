/*
 * Copies a TSP profile from this application's settings into the TSP section of XAdES signing
 * settings. The static constructor fills two enum mappers, one for login type and one for hash
 * algorithm. MapProfileTo_SignSettings uses those mappers to translate enum fields and copies the
 * remaining values as they are. When the login type is Certificate, it also picks an authorization
 * certificate from a file path or from the certificate store.
 */
using RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings.TSPVOs;
using RENBERA.Shared.Helpers;
using RENBERA.Signing;
using RENBERA.Signing.Sign.Xades.Settings;

namespace RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings
{
    internal static class TSPMappingXAdES
    {
        /// <summary>
        /// Filled once by the static constructor and read by MapProfileTo_SignSettings to translate
        /// the profile's login type.
        /// </summary>
        public static TypeMapper<TSPVOs.TSPDataVO.eTSPLoginType, RENBERA.Signing.Sign.Common.Settings.TSP_Settings.eTSPLoginType> mapTSPLoginType;
        public static TypeMapper<TSPVOs.TSPDataVO.eHashAlgorithm, RENBERA.Signing.Sign.Common.Settings.TSP_Settings.eHashAlgorithm> mapHashAlgorithm;

        /// <summary>
        /// Runs before the first use of the class, so both mappers are populated before any mapping
        /// call.
        /// </summary>
        static TSPMappingXAdES()
        {
            mapTSPLoginType = new TypeMapper<TSPDataVO.eTSPLoginType, Signing.Sign.Common.Settings.TSP_Settings.eTSPLoginType>();
            mapHashAlgorithm = new TypeMapper<TSPVOs.TSPDataVO.eHashAlgorithm, Signing.Sign.Common.Settings.TSP_Settings.eHashAlgorithm>();

            Init_TSPHashAlgorithm();
            Init_TSPLoginType();
        }

        private static void Init_TSPHashAlgorithm()
        {
            mapHashAlgorithm.Add(TSPDataVO.eHashAlgorithm.SHA1, Signing.Sign.Common.Settings.TSP_Settings.eHashAlgorithm.SHA1);
            mapHashAlgorithm.Add(TSPDataVO.eHashAlgorithm.SHA256, Signing.Sign.Common.Settings.TSP_Settings.eHashAlgorithm.SHA256);
            mapHashAlgorithm.Add(TSPDataVO.eHashAlgorithm.SHA384, Signing.Sign.Common.Settings.TSP_Settings.eHashAlgorithm.SHA384);
            mapHashAlgorithm.Add(TSPDataVO.eHashAlgorithm.SHA512, Signing.Sign.Common.Settings.TSP_Settings.eHashAlgorithm.SHA512);
        }

        private static void Init_TSPLoginType()
        {
            mapTSPLoginType.Add(TSPDataVO.eTSPLoginType.Certificate, Signing.Sign.Common.Settings.TSP_Settings.eTSPLoginType.Certificate);
            // The two enums use different names here: LoginPass pairs with NamePass.
            mapTSPLoginType.Add(TSPDataVO.eTSPLoginType.LoginPass, Signing.Sign.Common.Settings.TSP_Settings.eTSPLoginType.NamePass);
            mapTSPLoginType.Add(TSPDataVO.eTSPLoginType.None, Signing.Sign.Common.Settings.TSP_Settings.eTSPLoginType.None);
        }

        /// <summary>
        /// Changes the passed settings object in place and returns that same instance.
        /// </summary>
        public static XAdESSettings MapProfileTo_SignSettings(TSPVO tspVO, XAdESSettings settings)
        {
            // A null profile leaves the settings untouched.
            if (tspVO == null)
            {
                return settings;
            }

            settings.TSP_Settings.LoginType = mapTSPLoginType.MapByKey(tspVO.TSPData.LoginType);
            settings.TSP_Settings.TSP_Login = tspVO.TSPData.TSP_Login;
            settings.TSP_Settings.TSP_Pass = tspVO.TSPData.TSP_Pass;
            settings.TSP_Settings.TSP_Url = tspVO.TSPData.TSP_Url;
            settings.TSP_Settings.TSP_HashAlgorithm = mapHashAlgorithm.MapByKey(tspVO.TSPData.TSP_HashAlgorithm);
            settings.TSP_Settings.TSP_OIDPolicy = tspVO.TSPData.TSP_OIDPolicy;

            // Checks the already mapped value, so a profile set to Certificate maps to Certificate
            // and reaches this branch.
            if (settings.TSP_Settings.LoginType == RENBERA.Signing.Sign.Common.Settings.TSP_Settings.eTSPLoginType.Certificate)
            {
                if (tspVO.TSPData.TSP_CertByPath)
                {
                    settings.TSP_Settings.TSP_AuthorizeCertificate = new NewAPI_Certificate(new nsoftware.SecureBlackbox.Certificate(tspVO.TSPData.TSP_CertificatePath, tspVO.TSPData.TSP_CertificatePassword));
                }
                // Checked after the path flag, so if both flags are set, the store certificate
                // replaces the file one. If neither flag is set, the previous certificate stays.
                if (tspVO.TSPData.TSP_CertFromStore)
                {
                    settings.TSP_Settings.TSP_AuthorizeCertificate = CertificateStorageReader_NewAPI.GetCert_BySHA256(tspVO.TSPData.TSP_Store_CertFingerPrint_SHA256);
                }
            }

            return settings;
        }
    }
}
