/*
 * Reads and replaces the list of per-certificate records in the settings, keyed by a SHA-256
 * fingerprint string.
 */
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ABOK;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ASIC;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.CAdES;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileVOs;
using RENBERA.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileManipulators
{
    public struct CertAdditionalData_Manipulator
    {
        private ProfileSettingsWraper _settings;

        public int Count => _settings.Data.CertsAdditionalData.Count;

        public CertAdditionalData_Manipulator(ProfileSettingsWraper settings)
        {
            _settings = settings;
        }

        public List<CertAdditionalData> GetALL()
        {
            // Each record is wrapped in a new CertAdditionalData built from it, unlike Get, which
            // returns the stored object.
            return _settings.Data.CertsAdditionalData.Select(x => new CertAdditionalData(x)).ToList();
        }

        public CertAdditionalData Get(string hash)
        {
            // This is a case-sensitive culture comparison, so fingerprints differing only in
            // letter case do not match; returns null when none matches.
            return _settings.Data.CertsAdditionalData.FirstOrDefault(x => string.Compare(x.CertSHA256Fingerprint, hash) == 0);
        }

        public void Set(List<CertAdditionalData> data)
        {
            // Clearing comes first, so a null data throws after the old records are gone.
            _settings.Data.CertsAdditionalData.Clear();
            HashSet<string> list = new HashSet<string>();
            foreach (var item in data)
            {
                // The first record per fingerprint wins; e.g. fingerprints X, Y, X store two
                // records.
                if (list.Contains(item.CertSHA256Fingerprint) == false)
                {
                    _settings.Data.CertsAdditionalData.Add(new CertAdditionalData(item));
                    list.Add(item.CertSHA256Fingerprint);
                }
            }

        }
    }
}
