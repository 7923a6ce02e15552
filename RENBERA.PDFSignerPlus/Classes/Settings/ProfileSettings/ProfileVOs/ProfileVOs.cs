/*
 * Profile classes for a stored settings layout whose inline timestamp connection members are
 * marked obsolete, plus SignLook_Text and EncryptFile, which the PAdES classes also use. Each
 * class pairs Clone, which builds a new object graph, with Fill_From, which copies values into the
 * current instance and fills nested Pages and Position in place. Compared with the PAdES
 * namespace, SignLook here lacks text wrapping and image position, SignLook_Pages starts with
 * FirstPage set, and positions are whole millimetres. Json.NET runs the parameterless constructor
 * first, so constructor defaults survive any key missing from the JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Linq;
using System.Runtime.Serialization;


namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileVOs
{
    /// <summary>
    /// Verze kompatibilni s 1.x.x, prepinani typu podpisu nebylo tehdy implementovano
    /// </summary>
    public class TSP_Settings
    {
        /// <summary>
        /// Enables the timestamp server.
        /// </summary>
        [JsonProperty(PropertyName = "IncludeTSP", Required = Required.Always)]
        public bool IncludeTSP;
        /// <summary>
        /// GUID of timestamp server profile from settings file.
        /// </summary>
        [JsonProperty(PropertyName = "TSPId")]
        public Guid? TSPId;
        /// <summary>
        /// Zda se podarilo konvertovat starsi TSP nastaveni
        /// </summary>
        [Obsolete("kvuli kompatibilite a prevodu starsich dat")]
        [JsonProperty(PropertyName = "DataConverted")]
        public bool DataConverted;

        #region kompatibilita s ver. ≤ 2.0.0.0

        /// <summary>
        /// The members in this region are marked obsolete. Clone and Fill_From still read and copy
        /// them, but the PAdES TSP_Settings has no counterpart for them.
        /// </summary>
        [Obsolete("kvuli kompatibilite a prevodu starsich dat")]
        [JsonProperty(PropertyName = "LoginType")]
        public eTSPLoginType LoginType;
        /// <summary>
        /// Kept as raw text; nothing in this class checks its form.
        /// </summary>
        [Obsolete("kvuli kompatibilite a prevodu starsich dat")]
        [JsonProperty(PropertyName = "TSP_Url")]
        public string TSP_Url;
        [Obsolete("kvuli kompatibilite a prevodu starsich dat")]
        [JsonProperty(PropertyName = "TSP_Login")]
        public string TSP_Login;
        [Obsolete("kvuli kompatibilite a prevodu starsich dat")]
        [JsonProperty(PropertyName = "TSP_Pass")]
        public string TSP_Pass;
        [Obsolete("kvuli kompatibilite a prevodu starsich dat")]
        [JsonProperty(PropertyName = "TSP_CertByPath")]
        public bool TSP_CertByPath;
        [Obsolete("kvuli kompatibilite a prevodu starsich dat")]
        [JsonProperty(PropertyName = "TSP_CertFromStore")]
        public bool TSP_CertFromStore;
        [Obsolete("kvuli kompatibilite a prevodu starsich dat")]
        [JsonProperty(PropertyName = "TSP_CertificatePath")]
        public string TSP_CertificatePath;
        /// <summary>
        /// A plain string; this class does not check its length or format.
        /// </summary>
        [Obsolete("kvuli kompatibilite a prevodu starsich dat")]
        [JsonProperty(PropertyName = "TSP_Store_CertFingerPrint_SHA256")]
        public string TSP_Store_CertFingerPrint_SHA256;
        [Obsolete("kvuli kompatibilite a prevodu starsich dat")]
        [JsonProperty(PropertyName = "TSP_CertificatePassword")]
        public string TSP_CertificatePassword;
        /// <summary>
        /// Selected hash algorithm.
        /// </summary>
        [Obsolete("kvuli kompatibilite a prevodu starsich dat")]
        [JsonProperty(PropertyName = "TSP_HashAlgorithm")]
        public eHashAlgorithm TSP_HashAlgorithm { get; set; }
        [Obsolete("kvuli kompatibilite a prevodu starsich dat")]
        [JsonProperty(PropertyName = "TSP_OIDPolicy")]
        public string TSP_OIDPolicy { get; set; }

        #endregion


        public TSP_Settings()
        {
            // This is the same value as the default of 0, so the line only makes the starting
            // state explicit.
            LoginType = TSP_Settings.eTSPLoginType.None;
        }

        /// <summary>
        /// Copies all fourteen members, obsolete ones included. The strings are shared references,
        /// and since strings are immutable, neither object can change them under the other.
        /// </summary>
        public TSP_Settings Clone()
        {
            return new TSP_Settings()
            {
                TSPId = this.TSPId,

                LoginType = this.LoginType,
                TSP_CertificatePassword = this.TSP_CertificatePassword,
                TSP_CertificatePath = this.TSP_CertificatePath,
                TSP_Login = this.TSP_Login,
                TSP_Pass = this.TSP_Pass,
                TSP_Url = this.TSP_Url,
                TSP_HashAlgorithm = this.TSP_HashAlgorithm,
                IncludeTSP = this.IncludeTSP,
                TSP_CertByPath = this.TSP_CertByPath,
                TSP_CertFromStore = this.TSP_CertFromStore,
                TSP_Store_CertFingerPrint_SHA256 = this.TSP_Store_CertFingerPrint_SHA256,
                TSP_OIDPolicy = this.TSP_OIDPolicy,

                DataConverted = DataConverted,
            };
        }

        /// <summary>
        /// Copies the same fourteen members as Clone onto this instance. A null data throws
        /// NullReferenceException.
        /// </summary>
        public void Fill_From(TSP_Settings data)
        {
            this.IncludeTSP = data.IncludeTSP;
            this.TSPId = data.TSPId;
            this.LoginType = data.LoginType;
            this.TSP_HashAlgorithm = data.TSP_HashAlgorithm;
            this.TSP_CertificatePassword = data.TSP_CertificatePassword;
            this.TSP_CertificatePath = data.TSP_CertificatePath;
            this.TSP_Login = data.TSP_Login;
            this.TSP_Pass = data.TSP_Pass;
            this.TSP_Url = data.TSP_Url;
            this.TSP_CertByPath = data.TSP_CertByPath;
            this.TSP_CertFromStore = data.TSP_CertFromStore;
            this.TSP_Store_CertFingerPrint_SHA256 = data.TSP_Store_CertFingerPrint_SHA256;
            this.TSP_OIDPolicy = data.TSP_OIDPolicy;

            this.DataConverted = data.DataConverted;
        }

        #region Enumeration

        /// <summary>
        /// This enum has no converter attribute, so unless serializer settings add one, the
        /// EnumMember names go unused and values are stored as 0 to 3. A missing TSP_HashAlgorithm
        /// key leaves SHA1 (0), whereas SignSettingsVO sets SHA256 in its constructor.
        /// </summary>
        public enum eHashAlgorithm
        {
            /// <summary>
            /// SHA-1 hash algoritmus.
            /// </summary>
            [EnumMember(Value = "SHA1")]
            SHA1,

            /// <summary>
            /// SHA-256 hash algoritmus.
            /// </summary>
            [EnumMember(Value = "SHA256")]
            SHA256,

            /// <summary>
            /// SHA-384 hash algoritmus.
            /// </summary>
            [EnumMember(Value = "SHA384")]
            SHA384,

            /// <summary>
            /// SHA-512 hash algoritmus.
            /// </summary>
            [EnumMember(Value = "SHA512")]
            SHA512,
        }

        /// <summary>
        /// StringEnumConverter on the type makes Json.NET write the EnumMember texts "None",
        /// "LoginPass" or "Certificate" instead of numbers. Reordering or renaming members
        /// therefore leaves stored values readable, but changing an EnumMember value does not.
        /// </summary>
        [Obsolete("kvuli kompatibilite a prevodu starsich dat")]
        [JsonConverter(typeof(StringEnumConverter))]
        public enum eTSPLoginType
        {
            /// <summary>
            /// Authentication disabled.
            /// </summary>
            [EnumMember(Value = "None")]
            None,

            /// <summary>
            /// Login With Pass Authentication as Basic.
            /// </summary>
            [EnumMember(Value = "LoginPass")]
            LoginPass,

            /// <summary>
            /// Certificate TLS authentication.
            /// </summary>
            [EnumMember(Value = "Certificate")]
            Certificate
        }

        #endregion
    }


    /// <summary>
    /// This layout has no text wrapping and no image position. Clone and Fill_From copy Texts
    /// element by element, so a null entry throws.
    /// </summary>
    public class SignLook
    {
        [JsonProperty(PropertyName = "Visibility")]
        public bool Visibility;
        [JsonProperty(PropertyName = "Pages")]
        public SignLook_Pages Pages { get; set; }
        [JsonProperty(PropertyName = "Position")]
        public SignLook_Position Position { get; set; }
        [JsonProperty(PropertyName = "Texts")]
        public SignLook_Text[] Texts;
        [JsonProperty(PropertyName = "BackgroundImageFile")]
        public string BackgroundImageFile;

        /// <summary>
        /// Texts starts as an empty array, so the queries in Clone and Fill_From never enumerate
        /// null.
        /// </summary>
        public SignLook()
        {
            this.Pages = new SignLook_Pages();
            this.Position = new SignLook_Position();
            this.Texts = new SignLook_Text[0];
        }

        public SignLook Clone()
        {
            return new SignLook()
            {
                Visibility = this.Visibility,
                Pages = this.Pages.Clone(),
                Position = this.Position.Clone(),
                Texts = (from item in this.Texts select item.Clone()).ToArray(),
                BackgroundImageFile = this.BackgroundImageFile,
            };
        }

        public void Fill_From(SignLook data)
        {
            this.Visibility = data.Visibility;
            this.Pages.Fill_From(data.Pages);
            this.Position.Fill_From(data.Position);
            // Replaces the array with clones instead of sharing data's elements, while Pages and
            // Position above are updated in place.
            this.Texts = (from item in data.Texts select item.Clone()).ToArray();
            this.BackgroundImageFile = data.BackgroundImageFile;
        }
    }

    public class SignLook_Pages
    {
        [JsonProperty(PropertyName = "FirstPage")]
        public bool FirstPage;
        [JsonProperty(PropertyName = "LastPage")]
        public bool LastPage;
        [JsonProperty(PropertyName = "CustomPages")]
        public bool CustomPages;
        [JsonProperty(PropertyName = "CustomPagesValues")]
        public string CustomPagesValues;

        public SignLook_Pages()
        {
            // FirstPage starts true, so JSON without FirstPage keeps it true. The PAdES
            // SignLook_Pages leaves it false.
            this.FirstPage = true;
        }

        public SignLook_Pages Clone()
        {
            return new SignLook_Pages()
            {
                FirstPage = this.FirstPage,
                LastPage = this.LastPage,
                CustomPages = this.CustomPages,
                CustomPagesValues = this.CustomPagesValues,
            };
        }

        public void Fill_From(SignLook_Pages data)
        {
            this.FirstPage = data.FirstPage;
            this.LastPage = data.LastPage;
            this.CustomPages = data.CustomPages;
            this.CustomPagesValues = data.CustomPagesValues;
        }
    }

    /// <summary>
    /// Has the same members as the PAdES SignLook_Position, but the size and offsets are int here,
    /// not double.
    /// </summary>
    public class SignLook_Position
    {
        [JsonProperty(PropertyName = "DocumentDimensionWidthMM")]
        public int DocumentDimension_WidthMM;
        [JsonProperty(PropertyName = "DocumentDimensionHeightMM")]
        public int DocumentDimension_HeightMM;
        [JsonProperty(PropertyName = "PositionRelativeTo")]
        public RelativeCorner PositionRelativeTo;
        [JsonProperty(PropertyName = "WidthMM")]
        public int WidthMM;
        [JsonProperty(PropertyName = "HeightMM")]
        public int HeightMM;
        [JsonProperty(PropertyName = "RelativePositionXMM")]
        public int RelativePositionXMM;
        [JsonProperty(PropertyName = "RelativePositionYMM")]
        public int RelativePositionYMM;
        [JsonProperty(PropertyName = "AutomaticHeight")]
        public bool AutomaticHeight;
        [JsonProperty(PropertyName = "AutomaticWidth")]
        public bool AutomaticWidth;

        public SignLook_Position()
        {
            this.PositionRelativeTo = SignLook_Position.RelativeCorner.LeftBottom;
            this.AutomaticHeight = true;
            this.AutomaticWidth = true;
        }

        /// <summary>
        /// Every member is a value type, so the copy is independent of this object.
        /// </summary>
        public SignLook_Position Clone()
        {
            return new SignLook_Position()
            {
                AutomaticHeight = this.AutomaticHeight,
                AutomaticWidth = this.AutomaticWidth,
                HeightMM = this.HeightMM,
                PositionRelativeTo = this.PositionRelativeTo,
                RelativePositionXMM = this.RelativePositionXMM,
                RelativePositionYMM = this.RelativePositionYMM,
                WidthMM = this.WidthMM,
                DocumentDimension_WidthMM = this.DocumentDimension_WidthMM,
                DocumentDimension_HeightMM = this.DocumentDimension_HeightMM,
            };
        }

        public void Fill_From(SignLook_Position data)
        {
            this.AutomaticHeight = data.AutomaticHeight;
            this.AutomaticWidth = data.AutomaticWidth;
            this.HeightMM = data.HeightMM;
            this.PositionRelativeTo = data.PositionRelativeTo;
            this.RelativePositionXMM = data.RelativePositionXMM;
            this.RelativePositionYMM = data.RelativePositionYMM;
            this.WidthMM = data.WidthMM;
            this.DocumentDimension_HeightMM = data.DocumentDimension_HeightMM;
            this.DocumentDimension_WidthMM = data.DocumentDimension_WidthMM;
        }

        /// <summary>
        /// Stored by number unless a string enum converter is configured: LeftTop = 0, RightTop =
        /// 1, LeftBottom = 2, RightBottom = 3. A stored 2 therefore reads back as the constructor
        /// default LeftBottom.
        /// </summary>
        public enum RelativeCorner
        {
            LeftTop,
            RightTop,
            LeftBottom,
            RightBottom
        }
    }

    /// <summary>
    /// One configurable text row of a signature appearance. The PAdES SignLook holds an array of
    /// these and clones each one.
    /// </summary>
    public class SignLook_Text
    {
        [JsonProperty(PropertyName = "Key")]
        public eKey Key;
        /// <summary>
        /// enum to list of strings
        /// </summary>
        [JsonProperty(PropertyName = "EnumVal")]
        public int EnumVal;
        /// <summary>
        /// Left at 0 unless set; nothing here enforces a minimum size.
        /// </summary>
        [JsonProperty(PropertyName = "FontSize")]
        public int FontSize;
        [JsonProperty(PropertyName = "CustomText")]
        public string CustomText;
        /// <summary>
        /// The field initializer runs whenever an instance is constructed, Json.NET's construction
        /// included, so a row read without IsEnabled comes out enabled.
        /// </summary>
        [JsonProperty(PropertyName = "IsEnabled")]
        public bool IsEnabled = true;

        public SignLook_Text()
        {
            // Any and 0 equal the type defaults, so these assignments only make the starting state
            // explicit.
            this.Key = SignLook_Text.eKey.Any;
            EnumVal = 0;
        }

        public SignLook_Text Clone()
        {
            return new SignLook_Text()
            {
                CustomText = this.CustomText,
                FontSize = this.FontSize,
                Key = this.Key,
                EnumVal = this.EnumVal,
                IsEnabled = this.IsEnabled
            };
        }

        /// <summary>
        /// Copies the five fields onto an existing row. Unlike SignLook.Fill_From, there is no
        /// nested object to fill.
        /// </summary>
        public void Fill_From(SignLook_Text data)
        {
            this.CustomText = data.CustomText;
            this.FontSize = data.FontSize;
            this.Key = data.Key;
            this.EnumVal = data.EnumVal;
            this.IsEnabled = data.IsEnabled;
        }

        /// <summary>
        /// Stored by number unless a string enum converter is configured: Any = 0 through Algorithm
        /// = 5. Inserting a member before Algorithm would shift what stored keys mean.
        /// </summary>
        public enum eKey
        {
            Any,
            Title,
            CN,
            Organization,
            Time,
            Algorithm
        }


        public enum eTimeFormatLanguage
        {
            CZ,
            En_GB
        }
    }

    /// <summary>
    /// With no explicit constructor, Enable starts false and Password starts null. Clone and
    /// Fill_From carry the password as a plain string.
    /// </summary>
    public class EncryptFile
    {
        [JsonProperty(PropertyName = "Enable")]
        public bool Enable;
        [JsonProperty(PropertyName = "Password")]
        public string Password;

        /// <summary>
        /// One member is a bool and the other an immutable string, so the clone is independent of
        /// this object.
        /// </summary>
        public EncryptFile Clone()
        {
            return new EncryptFile()
            {
                Enable = Enable,
                Password = Password
            };
        }

        /// <summary>
        /// A null data throws NullReferenceException; both members are overwritten, null Password
        /// included.
        /// </summary>
        public void Fill_From(EncryptFile data)
        {
            this.Enable = data.Enable;
            this.Password = data.Password;
        }
    }
}
