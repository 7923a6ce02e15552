/*
 * Carries one profile of any format as an untyped object together with its format tag, id and
 * name, so that callers can unwrap it after checking Type.
 */
using System;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings
{
    public class ProfileWrapper
    {


        private object _profileData;

        public Guid ProfileId { get; private set; }

        public string ProfileName { get; private set; }

        public ProfileType Type { get; private set; }



        public ProfileWrapper(object data, ProfileType dataType, Guid profileId, string profileName)
        {
            _profileData = data;
            Type = dataType;

            ProfileId = profileId;
            ProfileName = profileName;
        }

        /// <summary>
        /// Uses as, so asking for a type other than the stored profile's class returns null instead
        /// of throwing.
        /// </summary>
        public T GetData<T>() where T : class
        {

            return _profileData as T;

        }

        public enum ProfileType { PAdES, CAdES, XAdES, ASIC, ABOK, ZPMZ }
    }
} 
