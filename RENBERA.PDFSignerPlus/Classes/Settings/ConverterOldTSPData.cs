/*
 * Moves the timestamp-server settings stored inside each old-format profile into the shared TSP
 * settings store, and links each profile to a TSP entry by id. CheckAndConvert runs RunConversion,
 * which walks the profiles listed by the old manipulator. Profiles with TSP disabled are only
 * flagged as converted. The others reuse a matching TSP entry found by DetectExistingTSP, or get a
 * new entry from InsertNewTsp. Both managers are saved once, after the whole loop; if anything
 * throws, both reload their settings and the exception is rethrown.
 */
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileManipulators;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileVOs;
using RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings;
using RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings.TSPVOs;
using RENBERA.Shared.Helpers;
using System;

namespace RENBERA.PDFSignerPlus.Classes.Settings
{
    internal class ConverterOldTSPData
    {
        /// <summary>
        /// Both managers come from their Current instances in the constructor, so every converter
        /// instance works on the same shared settings.
        /// </summary>
        private TSPSettings.TSPSettings _tspSettingsManager;
        private ProfileSettings.ProfileSettings _profileSettingsManager;

        /// <summary>
        /// Keys are the TSP value-object enums and values are the profile enums, so MapByValue
        /// translates a profile enum into its TSP counterpart.
        /// </summary>
        private static TypeMapper<TSPDataVO.eHashAlgorithm, ProfileSettings.ProfileVOs.TSP_Settings.eHashAlgorithm> _TSPHashAlgorithmMap;
        private static TypeMapper<TSPDataVO.eTSPLoginType, ProfileSettings.ProfileVOs.TSP_Settings.eTSPLoginType> _TSPLoginTypeMap;

        /// <summary>
        /// Runs once, before first use of the class, so both maps are filled before any conversion
        /// looks them up.
        /// </summary>
        static ConverterOldTSPData()
        {
            _TSPHashAlgorithmMap = new TypeMapper<TSPDataVO.eHashAlgorithm, ProfileSettings.ProfileVOs.TSP_Settings.eHashAlgorithm>();
            _TSPLoginTypeMap = new TypeMapper<TSPDataVO.eTSPLoginType, ProfileSettings.ProfileVOs.TSP_Settings.eTSPLoginType>();
            Init_MapHashAlgorithm();
            Init_LoginType();

        }

        private static void Init_MapHashAlgorithm()
        {
            _TSPHashAlgorithmMap.Add(TSPDataVO.eHashAlgorithm.SHA1, ProfileSettings.ProfileVOs.TSP_Settings.eHashAlgorithm.SHA1);
            _TSPHashAlgorithmMap.Add(TSPDataVO.eHashAlgorithm.SHA256, ProfileSettings.ProfileVOs.TSP_Settings.eHashAlgorithm.SHA256);
            _TSPHashAlgorithmMap.Add(TSPDataVO.eHashAlgorithm.SHA384, ProfileSettings.ProfileVOs.TSP_Settings.eHashAlgorithm.SHA384);
            _TSPHashAlgorithmMap.Add(TSPDataVO.eHashAlgorithm.SHA512, ProfileSettings.ProfileVOs.TSP_Settings.eHashAlgorithm.SHA512);
        }
        private static void Init_LoginType()
        {
            _TSPLoginTypeMap.Add(TSPDataVO.eTSPLoginType.Certificate    , ProfileSettings.ProfileVOs.TSP_Settings.eTSPLoginType.Certificate);
            _TSPLoginTypeMap.Add(TSPDataVO.eTSPLoginType.LoginPass      , ProfileSettings.ProfileVOs.TSP_Settings.eTSPLoginType.LoginPass);
            // None is mapped as well, so a profile that uses no login still translates to a valid
            // TSP login type.
            _TSPLoginTypeMap.Add(TSPDataVO.eTSPLoginType.None           , ProfileSettings.ProfileVOs.TSP_Settings.eTSPLoginType.None);
        }

        public ConverterOldTSPData()
        {
            _tspSettingsManager = TSPSettings.TSPSettings.Current;
            _profileSettingsManager = ProfileSettings.ProfileSettings.Current;
        }

        public void CheckAndConvert()
        {
            try
            {
                RunConversion();

            }
            catch (Exception)
            {
                // Reloading discards the in-memory edits made by the failed run, so the managers
                // go back to the stored state before the exception propagates.
                _tspSettingsManager.LoadSettings();
                _profileSettingsManager.LoadSettings();
                throw;
            }
        }

        private void RunConversion()
        {
            foreach (var tupleProfile in _profileSettingsManager.OldManipulator.Get_Profiles())
            {
                var profile = _profileSettingsManager.OldManipulator.Get(tupleProfile.profileId);

                // Profiles already flagged as converted are skipped, so a second run does not
                // create duplicate TSP entries.
                if (profile.SignSettings.TSP_Settings.DataConverted != true)
                {
                    if(profile.SignSettings.TSP_Settings.IncludeTSP == false)
                    {
                        profile.SignSettings.TSP_Settings.DataConverted = true;
                    }
                    else
                    {
                        // Profiles with identical TSP settings end up sharing one TSP entry
                        // instead of each getting a copy.
                        var tspId = DetectExistingTSP(profile.SignSettings.TSP_Settings);
                        if (tspId != null)
                        {
                            profile.SignSettings.TSP_Settings.TSPId = tspId;
                        }
                        else
                        {
                            // The new TSP entry takes the profile's name.
                            var newTspId = InsertNewTsp(profile.SignSettings.TSP_Settings, profile.Name);
                            profile.SignSettings.TSP_Settings.TSPId = newTspId;
                        }

                        profile.SignSettings.TSP_Settings.DataConverted = true;
                    }
                }
            }

            // Nothing is written until every profile has been processed, so a failure part-way
            // through leaves the stored settings as they were.
            _profileSettingsManager.SaveSettings();
            _tspSettingsManager.SaveSettings();

        }

        /// <summary>
        /// Returns the id of the first TSP entry whose URL and every other compared field match the
        /// profile data, or null if none matches.
        /// </summary>
        private Guid? DetectExistingTSP(TSP_Settings data)
        {
            foreach (var tuple in _tspSettingsManager.Get_TSPs())
            {
                var tsp = _tspSettingsManager.GetTSP(tuple.tspId);

                if (string.CompareOrdinal(tsp.TSPData.TSP_Url, data.TSP_Url) == 0)
                {
                    // Login types are compared as explicit pairs rather than through the map, so
                    // only Certificate, LoginPass and None can match. object.Equals treats two
                    // nulls as equal, so a field that is unset on both sides still matches.
                    if (((tsp.TSPData.LoginType == TSPDataVO.eTSPLoginType.Certificate && data.LoginType == ProfileSettings.ProfileVOs.TSP_Settings.eTSPLoginType.Certificate) ||
                        (tsp.TSPData.LoginType == TSPDataVO.eTSPLoginType.LoginPass && data.LoginType == ProfileSettings.ProfileVOs.TSP_Settings.eTSPLoginType.LoginPass) ||
                        (tsp.TSPData.LoginType == TSPDataVO.eTSPLoginType.None && data.LoginType == ProfileSettings.ProfileVOs.TSP_Settings.eTSPLoginType.None)) &&
                        object.Equals(tsp.TSPData.TSP_Login, data.TSP_Login) &&
                        object.Equals(tsp.TSPData.TSP_Pass, data.TSP_Pass) &&
                        object.Equals(tsp.TSPData.TSP_OIDPolicy, data.TSP_OIDPolicy) &&
                        object.Equals(tsp.TSPData.TSP_Store_CertFingerPrint_SHA256, data.TSP_Store_CertFingerPrint_SHA256) &&
                        object.Equals(tsp.TSPData.TSP_CertificatePath, data.TSP_CertificatePath) &&
                        object.Equals(tsp.TSPData.TSP_CertificatePassword, data.TSP_CertificatePassword) &&
                        tsp.TSPData.TSP_CertFromStore == data.TSP_CertFromStore &&
                        tsp.TSPData.TSP_CertByPath == data.TSP_CertByPath &&
                        tsp.TSPData.TSP_HashAlgorithm == _TSPHashAlgorithmMap.MapByValue(data.TSP_HashAlgorithm))

                        return tuple.tspId;
                }
            }

            return null;
        }

        private Guid InsertNewTsp(TSP_Settings data, string name)
        {
            // Add_NewTSP creates the named entry first, and its value object is then fetched so
            // the profile's fields can be copied into it.
            var newTspId = _tspSettingsManager.Add_NewTSP(name);

            var tspVO = _tspSettingsManager.GetTSP(newTspId);
            tspVO.TSPData.TSP_Url = data.TSP_Url;
            tspVO.TSPData.TSP_Store_CertFingerPrint_SHA256 = data.TSP_Store_CertFingerPrint_SHA256;
            tspVO.TSPData.TSP_Pass = data.TSP_Pass;
            tspVO.TSPData.TSP_OIDPolicy = data.TSP_OIDPolicy;
            tspVO.TSPData.TSP_Login = data.TSP_Login;

               // The enum is translated rather than assigned directly, for example profile SHA256
               // becomes TSPDataVO SHA256.
               tspVO.TSPData.TSP_HashAlgorithm = _TSPHashAlgorithmMap.MapByValue(data.TSP_HashAlgorithm);

            tspVO.TSPData.TSP_CertificatePath = data.TSP_CertificatePath;
            tspVO.TSPData.TSP_CertificatePassword = data.TSP_CertificatePassword;
            tspVO.TSPData.TSP_CertFromStore = data.TSP_CertFromStore;
            tspVO.TSPData.TSP_CertByPath = data.TSP_CertByPath;
            // The login type goes through the map just like the hash algorithm, since the two enum
            // types are distinct.
            tspVO.TSPData.LoginType = _TSPLoginTypeMap.MapByValue(data.LoginType);

            return newTspId;
        }
    }
}
