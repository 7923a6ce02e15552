/*
 * Signs one file from the console. A certificate is resolved either from the store by fingerprint
 * (falling back to the fingerprint saved in profile settings) or from a certificate file with
 * password, and a signing profile is chosen by name or as the active one. A SignFilesWorker then
 * runs on the file. The call blocks until the worker finishes and turns a worker exception or an
 * error entry for the file into a thrown exception.
 */
using RENBERA.PDFSignerPlus.Classes.Settings;
using RENBERA.PDFSignerPlus.Classes.SignFiles;
using RENBERA.PDFSignerPlus.Classes.Settings;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings;
using RENBERA.Shared.Helpers;
using RENBERA.Signing;
using RENBERA.Signing.PDF.Settings;
using nsoftware.SecureBlackbox;
using SBX509;
using System;
using System.Linq;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES;

namespace RENBERA.PDFSignerPlus.Console {
    public class SignFile {

        public static void Sign(string fileName, string certFingerprint, bool isConsoleMode, string profileName) {
            SignFile sf = new SignFile();

            SignFilesWorker_Certificate cert = GetCertByFingerprint(certFingerprint);
            sf.InternalSign(fileName, cert, isConsoleMode, profileName);
        }

        public static void Sign(string fileName, string certFileName, string certPass, bool isConsoleMode, string profileName) {

            SignFile sf = new SignFile();

            SignFilesWorker_Certificate cert = GetCert_FromFile(certFileName, certPass);
            sf.InternalSign(fileName, cert, isConsoleMode, profileName);
        }

        /// <summary>
        /// The profile is resolved before the worker starts, so a missing profile fails before any
        /// signing work.
        /// </summary>
        private void InternalSign(string fileName, SignFilesWorker_Certificate cert, bool isConsoleMode, string profileName) {
            var profile = GetProfile(profileName);

            Exception threadException = null;

            SignFilesWorker sfw = new SignFilesWorker(isConsoleMode);
            sfw.SignProfile = profile;
            // The handler only records the exception; it is rethrown once the worker has
            // completed.
            sfw.EventRunException += (sender, e) => { threadException = e.Ex; };
            sfw.Run(new string[] { fileName }, cert);

            // Blocks until the worker completes; only then are threadException and FileProtokol
            // read.
            AsyncHelper.RunSync(() => sfw.WaitToCompleteAsync());

            if (threadException != null) {
                throw threadException;
            }

            var fps = sfw.FileProtokol;
            // Only the first protocol entry is checked, matching the single file passed to Run.
            if (fps.Length > 0) {
                var fp = fps[0];
                if (fp.State == FileProtokol.eState.Error) {
                    throw new Exception(fp.Message, fp.Exception);
                }
            }
        }

        private static SignFilesWorker_Certificate GetCertByFingerprint(string certFingerPrint) {

            // With no fingerprint given, the SHA-256 fingerprint stored in profile settings is
            // used instead.
            if (string.IsNullOrEmpty(certFingerPrint)) {
                certFingerPrint = ProfileSettings.Current.SelectedCertSHA256Fingerprint;
                if (string.IsNullOrEmpty(certFingerPrint)) {
                    throw new SignFileException("Cert for sign not selected");
                }

                var oldCert = CertificateStorageReader.GetCert_BySHA256(certFingerPrint);
                var newCert = CertificateStorageReader_NewAPI.GetCert_BySHA256(certFingerPrint);

                // Both the old and the new certificate API objects must be found; if either is
                // missing, the certificate is rejected.
                if (oldCert == OldAPI_Certificate.Null || newCert == NewAPI_Certificate.Null) {
                    throw new SignFileException("Cert not found in store");
                }

                return new SignFilesWorker_Certificate(oldCert, newCert);
            }

            //hledání certu podle fintgerprint
            var fingerPrintBin = Other.FromHexToByteArray(certFingerPrint);
            var dummyStore = new CertificateStorageReader();

            // Here the fingerprint is treated as SHA-1: the old API receives the decoded bytes,
            // and the new API receives the hex string itself.
            var oldAPI_cert = CertificateStorageReader.GetCert_BySHA1(fingerPrintBin);
            var newAPI_cert = CertificateStorageReader_NewAPI.GetCert_BySHA1(certFingerPrint);
            if (oldAPI_cert == OldAPI_Certificate.Null || newAPI_cert == NewAPI_Certificate.Null) {
                throw new SignFileException($"Certificate with fingerprint \"{certFingerPrint}\" not found in store.");
            }

            return new SignFilesWorker_Certificate(oldAPI_cert, newAPI_cert);
        }

        private static SignFilesWorker_Certificate GetCert_FromFile(string certFileName, string certPass) {
            var oldAPI_cert = new TElX509Certificate();
            int result = oldAPI_cert.LoadFromFileAuto(certFileName, certPass);
            // LoadFromFileAuto signals failure with a nonzero result rather than an exception.
            if (result != 0) {
                throw new SignFileException("Fail load cert from file");
            }

            // The same file and password are loaded a second time for the new API object.
            var newAPI_cert = new nsoftware.SecureBlackbox.Certificate(certFileName, certPass);
            return new SignFilesWorker_Certificate(new OldAPI_Certificate(oldAPI_cert), new NewAPI_Certificate(newAPI_cert, null));
        }

        private ProfileWrapper GetProfile(string profileName) {

            
            ProfileWrapper profile = null;
            // An empty or null name selects the active profile; a null result from either lookup
            // ends in SignFileException.
            if (string.IsNullOrEmpty(profileName)) {
                profile = ProfileSettings.Current.GetActiveProfile();
            }
            else {

                profile = ProfileSettings.Current.GetProfile(profileName);
            }

            if (profile == null) {
                throw new SignFileException("Profile not exist");
            }

            return profile;
        }

        private SignSettings GetSignSettings(ProfilePAdESVO profile) {
            return SettingsManager.GetSignSettings_FromProfile(profile);
        }

    }
}
