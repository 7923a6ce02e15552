/*
 * Stands in for the licence manager with a fixed licence state, and can only be built through its
 * static factories because the constructor is private. Factory_Trial leaves the certificate null,
 * so Get_ValidityInfo reports a trial ending on the given date. Factory_Lic stores an empty
 * certificate object whose contents are never read; it only makes Get_ValidityInfo take the
 * licensed branch, using the caller's type, compatibility flag and dates. Every load, save,
 * validate and date-setting method does nothing, so the state chosen at construction never
 * changes.
 */
using nsoftware.SecureBlackbox;
using System;
using System.IO;

namespace RENBERA.PDFSignerPlus.Classes.ManageLicences
{
    class LicenceManagerFake : ILicenceManager
    {
        DateTime _dateTrialExpire;
        bool _licIsCompatibleWithApp;
        SBX509.TElX509Certificate _CurrentLicCert;
        eLicenceType _licType;
        DateTime _validFrom;
        DateTime _validTo;

        public SBX509.TElX509Certificate CurrentLicCert => _CurrentLicCert;
        public DateTime Cert_ValidFrom => _validFrom;
        public DateTime Cert_ValidTo => _validTo;

        private LicenceManagerFake() { 
            
        }

        public static
            LicenceManagerFake Factory_Trial(DateTime trialExpire) {
            return new LicenceManagerFake() {
                _dateTrialExpire = trialExpire,
                _licIsCompatibleWithApp = false,
                _CurrentLicCert = null,
                _licType = eLicenceType.None
            };
        }

        /// <summary>
        /// The trial expiry is left at default(DateTime); this does not matter because IsTrial is
        /// false on this path.
        /// </summary>
        public static
            LicenceManagerFake Factory_Lic(eLicenceType licType,
                                            bool licIsCompatible,
                                            DateTime licValidFrom,
                                            DateTime licValidTo) {
            return new LicenceManagerFake() {
                _licIsCompatibleWithApp = licIsCompatible,
                _CurrentLicCert = new SBX509.TElX509Certificate(), 
                _licType = licType,
                _validFrom = licValidFrom,
                _validTo = licValidTo
            };

        }
        public static
            LicenceManagerFake Factory_Lic_Valid(eLicenceType licType,
                                                 bool licIsCompatible) {
            // ValidFrom is the moment of creation, so IsValid holds once the clock passes it, and
            // stays true for one year.
            return Factory_Lic(licType, licIsCompatible, DateTime.Now, DateTime.Now.AddYears(1));
        }
        public void ClearLicence() {

        }

        public void GenExpireDate() {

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
                // This uses the same strict local-time rule as the real manager, but with the
                // supplied dates instead of a certificate.
                info.IsValid = _validFrom < DateTime.Now && DateTime.Now < _validTo;
                info.IsCompatibleWithApp = _licIsCompatibleWithApp;
                info.TrialDateExpire = _dateTrialExpire;
                info.LicenceDateExpire = _validTo;
                // The type is used exactly as given, so passing None makes the next check clear
                // both validity and compatibility.
                info.LicenceType = _licType;
                if(info.LicenceType == eLicenceType.None) {
                    info.IsValid = false;
                    info.IsCompatibleWithApp = false;
                }
            }
            return info;
        }

        public void LoadLicence() {
        }

        public void LoadLicence(Stream fileStream) {
        }

        public void LoadLicence(string filePath) {
        }

        public void SaveLicence() {
        }

        public void Set_DateTrialExpire(DateTime dateInstallUtc) {
        }

        public void ValidateLicence() {
        }
    }
}
