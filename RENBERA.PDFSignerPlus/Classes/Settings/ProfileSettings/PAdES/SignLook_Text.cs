/*
 * Holds the settings of one text item under fixed JSON property names, with nested enums for its
 * key and time-format language. The constructor sets Key to Any and stores CZ in EnumVal as an
 * int, after the field initializer has already set IsEnabled to true. Clone and Fill_From copy the
 * same six fields, so a field added here must be added to both.
 */
using Newtonsoft.Json;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES
{
    /// <summary>
    /// Popisek
    /// </summary>
    public class SignLook_Text
    {
        [JsonProperty("Key")]
        public eKey           Key;

        /// <summary>
        /// Who sign visible
        /// </summary>
        [JsonProperty("IsEnabled")]
        public bool           IsEnabled = true;

        [JsonProperty("FontSize")]
        public int            FontSize;

        [JsonProperty("CustomText")]
        public string         CustomText;

        /// <summary>
        /// Holds an eTimeFormatLanguage as its int value, e.g. 1 for En_GB; no range check is made
        /// on values read from JSON.
        /// </summary>
        [JsonProperty("EnumVal")]
        public int            EnumVal;

        [JsonProperty("ValShowTimeZone")]
        public bool           ValShowTimeZone;


        public SignLook_Text()
        {
            Key     = eKey.Any;
            EnumVal = (int)eTimeFormatLanguage.CZ;
        }

        public SignLook_Text Clone()
        {
            return new SignLook_Text()  
            {  CustomText = CustomText,
               FontSize = FontSize,
               Key = Key,
               EnumVal = EnumVal,               
               IsEnabled = IsEnabled,
               ValShowTimeZone = ValShowTimeZone
            };
        }
        public void Fill_From(SignLook_Text data)
        {
            CustomText  = data.CustomText;
            FontSize    = data.FontSize;
            Key         = data.Key;
            EnumVal     = data.EnumVal;
            IsEnabled   = data.IsEnabled;
            ValShowTimeZone = data.ValShowTimeZone;
        }

        /// <summary>
        /// Newtonsoft writes enum values as numbers by default, so renumbering these members
        /// changes how saved settings read back.
        /// </summary>
        public enum eKey
        {
            Any = 0,

            Title = 1,

            CN = 2,

            Organization = 3,

            Time = 4,

            Algorithm = 5
        }

        public enum eTimeFormatLanguage
        {
            /// <summary>
            /// Česky
            /// </summary>
            CZ = 0,

            En_GB = 1,
        }


    }
}
