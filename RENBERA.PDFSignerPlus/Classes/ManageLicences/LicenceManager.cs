/*
 * Manages the application's licence, which is an X.509 certificate that must be issued and signed
 * by a CA certificate embedded in the resources, and reports whether the app runs as a trial or a
 * licensed version. The constructor loads that CA first, because every signature check depends on
 * it. LoadLicence either reads the saved PEM file next to the assembly or imports a Base64-encoded
 * certificate from a path or stream, and SaveLicence writes the current certificate back as PEM.
 * The compatibility flag comes from Helper_ValidateLicence, which runs during the file load or
 * later through ValidateLicence after an import. Get_ValidityInfo combines the certificate, that
 * flag and the trial expiry date into a LicenceValidityInfo snapshot.
 */
using CommunityToolkit.Mvvm.Messaging;
using RENBERA.Shared.Helpers;
using log4net;
using nsoftware.SecureBlackbox;
using SimpleInjector.Diagnostics;
using System;
using System.IO;
using System.Text;

namespace RENBERA.PDFSignerPlus.Classes.ManageLicences {
    public class LicenceManager : ILicenceManager {
        public SBX509.TElX509Certificate CurrentLicCert => _CurrentLicCert;

        /// <summary>
        /// Both date properties return default(DateTime) while no licence is loaded.
        /// </summary>
        public DateTime Cert_ValidFrom => _CurrentLicCert != null ? _CurrentLicCert.ValidFrom : default(DateTime);
        public DateTime Cert_ValidTo => _CurrentLicCert != null ? _CurrentLicCert.ValidTo : default(DateTime);

        SBX509.TElX509Certificate _CurrentLicCert;
        SBX509.TElX509Certificate _LicCACert;
        /// <summary>
        /// True only after the current certificate passed Helper_ValidateLicence; each method that
        /// replaces or clears the certificate resets or recomputes it.
        /// </summary>
        bool _licIsCompatibleWithApp;

        /// <summary>
        /// Stays default(DateTime) until Set_DateTrialExpire or GenExpireDate sets it.
        /// </summary>
        DateTime _dateTrialExpire;
        /// <summary>
        /// Load and save both use this value, so changing it makes an existing licence.dat fail to
        /// load.
        /// </summary>
        const string CONST_FilePass = "lsdjf sdflk"; //Bez hesla, ale apko neumí nahrát soubor bez hesla

        /// <summary>
        /// Matched case-insensitively against the certificate's subject OU in ExtractTypeLic.
        /// </summary>
        string CONST_Cert_OU_PDFSigner = "PDF Signer Plus";
        string CONST_Cert_OU_PDFSignerPro = "PDF Signer Pro";
        
        public LicenceManager() {
            LoadRenberaLicCA();
        }

        public void Set_DateTrialExpire(DateTime dateInstallUtc) {
            // The UTC install time is converted to local time before the 30 days are added, so the
            // result compares correctly with the local DateTime.Now used elsewhere.
            _dateTrialExpire = dateInstallUtc.ToLocalTime().AddDays(30);
        }

        public void LoadLicence() {
            string filePath = GetDefaultFilePath();
            // A missing file leaves the current state untouched, so the app keeps reporting a
            // trial.
            if(File.Exists(filePath)) {
                using(FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read)) {
                    SBX509.TElX509Certificate cert = new SBX509.TElX509Certificate();
                    int result_load = cert.LoadFromStreamPEM(fs, CONST_FilePass, 0);
                    // A failed PEM load returns silently and keeps any previous certificate,
                    // whereas the stream overload throws.
                    if(result_load != 0) {
                        return;
                    }
                    _CurrentLicCert = cert;
                    // The saved licence is checked against the CA immediately, but an imported one
                    // has to wait for ValidateLicence.
                    _licIsCompatibleWithApp = Helper_ValidateLicence(cert);
                }
            }
        }

        public void LoadLicence(string filePath) {
            using(FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read)) {
                LoadLicence(fs);
            }
        }

        public void LoadLicence(Stream fileStream) {
            // The stream must hold ASCII Base64 text; Convert.FromBase64String throws
            // FormatException on anything else.
            byte[] certData = GetLicenceCert(fileStream);

            SBX509.TElX509Certificate cert = new SBX509.TElX509Certificate();
            int result_load = cert.LoadFromBufferAuto(certData, 0, certData.Length, "");
            if(result_load != 0) {
                throw new Exception("Fail load licence file");
            }

            _CurrentLicCert = cert;
            // The imported certificate is kept unverified, so ValidateLicence must run before
            // Get_ValidityInfo can report it as compatible, and SaveLicence must run to persist
            // it.
            _licIsCompatibleWithApp = false;
        }

        public void ClearLicence() {
            _CurrentLicCert = null;
            _licIsCompatibleWithApp = false;
        }

        public void SaveLicence() {
            if(_CurrentLicCert == null)
                return;

            string filePath = GetDefaultFilePath();
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            // FileMode.Create replaces any existing licence file.
            using(FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write)) {
                _CurrentLicCert.SaveToStreamPEM(fs, CONST_FilePass);
            }
        }

        public LicenceValidityInfo Get_ValidityInfo() {
            LicenceValidityInfo info = new LicenceValidityInfo();
            //Není zadaná licence, takže je to trial, tam jsou možnosti podepisování.
            if(_CurrentLicCert == null) {
                info.IsTrial = true;
                info.IsValid = false;
                info.LicenceType = eLicenceType.None;
                info.IsCompatibleWithApp = false;
                info.TrialDateExpire = _dateTrialExpire;
            }
            //Zadaná licence
            else {
                info.IsTrial = false;
                // The comparisons are strict and use local time, so the exact ValidFrom and
                // ValidTo instants count as invalid.
                info.IsValid = _CurrentLicCert.ValidFrom < DateTime.Now && DateTime.Now < _CurrentLicCert.ValidTo;
                info.IsCompatibleWithApp = _licIsCompatibleWithApp;
                info.TrialDateExpire = _dateTrialExpire;
                info.LicenceDateExpire = _CurrentLicCert.ValidTo;
                info.LicenceType = ExtractTypeLic(_CurrentLicCert);
                // An unknown OU overrides both dates and the CA check, so the licence is reported
                // neither valid nor compatible.
                if(info.LicenceType == eLicenceType.None) {
                    info.IsValid = false;
                    info.IsCompatibleWithApp = false;
                }
            }
            return info;
        }
        
        public void GenExpireDate() {
            // Next(-3, 11) returns a value from -3 through 10. For example, -3 puts the expiry
            // three days in the past, so the trial is already expired, while 10 gives ten more
            // days.
            int addDays = new Random(Environment.TickCount).Next(-3, 11);
            _dateTrialExpire = DateTime.Now.AddDays(addDays);
        }

        public void ValidateLicence() {
            bool isValidSig = Helper_ValidateLicence(_CurrentLicCert);
            _licIsCompatibleWithApp = isValidSig;
        }

        bool Helper_ValidateLicence(SBX509.TElX509Certificate licCert) {
            if(licCert == null)
                return false;

            SBCustomCertStorage.TElMemoryCertStorage memoryCA = new SBCustomCertStorage.TElMemoryCertStorage();
            // The CA goes into an in-memory storage so GetIssuerCertificate can check that it is
            // this licence's issuer. A negative index means it is not the issuer.
            memoryCA.Add(_LicCACert, true);
            int result_searchForCA = memoryCA.GetIssuerCertificate(licCert);
            if(result_searchForCA < 0) return false;
            // Being the named issuer is not enough, so the certificate's signature is also
            // verified with the CA.
            if(!licCert.ValidateWithCA(_LicCACert)) return false;

            eLicenceType licType = ExtractTypeLic(licCert);
            if(licType == eLicenceType.None)
                return false;

            return true;
        }

        eLicenceType ExtractTypeLic(SBX509.TElX509Certificate licCert) {
            string csOU = licCert.SubjectName.OrganizationUnit;

            if(string.Compare(csOU, CONST_Cert_OU_PDFSigner, true) == 0)
                return eLicenceType.PdfSignerPlus;
            if(string.Compare(csOU, CONST_Cert_OU_PDFSignerPro, true) == 0)
                return eLicenceType.PDFSignerPlusPro;

            return eLicenceType.None;
        }

        byte[] GetLicenceCert(Stream fileStream) {
            byte[] fileAll = StreamHelper.ArrayFromStream(fileStream);
            return Convert.FromBase64String(Encoding.ASCII.GetString(fileAll));
        }

        void LoadRenberaLicCA() {
            byte[] cert_data = Properties.Resources.RenberaLicCA;
            SBX509.TElX509Certificate cert = new SBX509.TElX509Certificate();
            int result_load = cert.LoadFromBufferAuto(cert_data, 0, cert_data.Length, "");
            if(result_load != 0) {
                throw new Exception(string.Format("Fail load file \"{0}\"", cert_data));
            }
            _LicCACert = cert;
        }
        
        string GetDefaultFilePath() {
            // The folder is created on every call, so both load and save can rely on it existing.
            string folder = Path.Combine(Shared.Helpers.FileHelper.GetAssemblyPath(), "Licence");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, "licence.dat");
        }
    }
}
