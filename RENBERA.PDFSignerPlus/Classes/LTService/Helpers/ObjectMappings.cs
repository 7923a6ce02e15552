/*
 * Converts time stamp provider data held by the application into the signing library's
 * TSP_Settings. Two one-way lookup tables, filled in the static constructor, translate the hash
 * algorithm and login type enums. Map copies the remaining fields and, for certificate login,
 * loads the login certificate from the certificate store or from a file.
 */
using RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings.TSPVOs;
using RENBERA.Shared.Helpers;
using RENBERA.Signing;
using RENBERA.Signing.PDF.Settings;
using RENBERA.Signing.Tools;
using System.Security.Cryptography.X509Certificates;

namespace RENBERA.PDFSignerPlus.Classes.LTService.Helpers
{
    internal static class ObjectMappings
    {
        /// <summary>
        /// Covers SHA1, SHA256, SHA384 and SHA512, each mapped to the value of the same name.
        /// </summary>
        public static TypeMapperOneWay<TSPDataVO.eHashAlgorithm, TSP_Settings.eHashAlgorithm> SQLite_Sign_TSPHashAlgorithmMap = new TypeMapperOneWay<TSPDataVO.eHashAlgorithm, TSP_Settings.eHashAlgorithm>();
        public static TypeMapperOneWay<TSPDataVO.eTSPLoginType, TSP_Settings.eTSPLoginType> SQLite_Sign_LoginTypeMap = new TypeMapperOneWay<TSPDataVO.eTSPLoginType, TSP_Settings.eTSPLoginType>();

        static ObjectMappings()
        {
            Init_SQLite_Sign_TSPHashAlgorithmMap();
            Init_SQLite_Sign_LoginTypeMap();
        }

        private static void Init_SQLite_Sign_TSPHashAlgorithmMap()
        {
            SQLite_Sign_TSPHashAlgorithmMap.Add(TSPDataVO.eHashAlgorithm.SHA1, TSP_Settings.eHashAlgorithm.SHA1);
            SQLite_Sign_TSPHashAlgorithmMap.Add(TSPDataVO.eHashAlgorithm.SHA256, TSP_Settings.eHashAlgorithm.SHA256);
            SQLite_Sign_TSPHashAlgorithmMap.Add(TSPDataVO.eHashAlgorithm.SHA384, TSP_Settings.eHashAlgorithm.SHA384);
            SQLite_Sign_TSPHashAlgorithmMap.Add(TSPDataVO.eHashAlgorithm.SHA512, TSP_Settings.eHashAlgorithm.SHA512);
        }

        private static void Init_SQLite_Sign_LoginTypeMap()
        {
            SQLite_Sign_LoginTypeMap.Add(TSPDataVO.eTSPLoginType.Certificate, TSP_Settings.eTSPLoginType.Certificate);
            SQLite_Sign_LoginTypeMap.Add(TSPDataVO.eTSPLoginType.LoginPass, TSP_Settings.eTSPLoginType.LoginPass);
            SQLite_Sign_LoginTypeMap.Add(TSPDataVO.eTSPLoginType.None, TSP_Settings.eTSPLoginType.None);
        }

        public static void Map(TSPDataVO source, TSP_Settings dest)
        {
            dest.LoginType = SQLite_Sign_LoginTypeMap.MapByKey(source.LoginType);
            dest.TSP_HashAlgorithm = SQLite_Sign_TSPHashAlgorithmMap.MapByKey(source.TSP_HashAlgorithm);
            dest.TSP_Login = source.TSP_Login;
            dest.TSP_OIDPolicy = source.TSP_OIDPolicy;
            dest.TSP_Pass = source.TSP_Pass;
            // Only certificate login loads a certificate; for the other login types TSP_LoginCert
            // is left as it was.
            if (source.LoginType == TSPDataVO.eTSPLoginType.Certificate)
            {
                // The store lookup by SHA-256 fingerprint wins when both flags are set; with
                // neither flag set, no certificate is loaded.
                if (source.TSP_CertFromStore)
                {
                    dest.TSP_LoginCert = CertificateStorageReader.GetCert_BySHA256(source.TSP_Store_CertFingerPrint_SHA256).Cert;
                }
                else if (source.TSP_CertByPath)
                {
                    // Loads the certificate from the file path with its password; any error from
                    // loading propagates out of Map, since nothing here catches it.
                    dest.TSP_LoginCert = CertHelper.LoadCert(source.TSP_CertificatePath, source.TSP_CertificatePassword).Cert;
                }
            }
            dest.TSP_Url = source.TSP_Url;
        }
    }
}
