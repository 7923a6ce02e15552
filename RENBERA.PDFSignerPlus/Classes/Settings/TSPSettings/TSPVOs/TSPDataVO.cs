/*
 * Describes how to reach one timestamp server: URL, login method, name and password or certificate
 * details, hash algorithm and an optional policy OID. Newtonsoft.Json writes each member under a
 * fixed property name. Clone builds a separate copy, and Fill_From overwrites this object in place
 * from another one.
 */
using RENBERA.PDFSignerPlus.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System.Runtime.Serialization;

namespace RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings.TSPVOs
{
    /// <summary>
    /// Data TSP serveru
    /// </summary>
    public class TSPDataVO
    {
        /// <summary>
        /// Typ hlašky časového razítka (SHA1, SHA256, SHA384 nebo SHA512)
        /// </summary>
        public enum eHashAlgorithm
        {
            /// <summary>
            /// Only eTSPLoginType carries StringEnumConverter, so whether TSP_HashAlgorithm is
            /// written as these EnumMember names or as numbers depends on JsonHelper's serializer
            /// settings.
            /// </summary>
            [EnumMember(Value = "SHA1")]
            SHA1 = 0,
            [EnumMember(Value = "SHA256")]
            SHA256,
            [EnumMember(Value = "SHA384")]
            SHA384,
            [EnumMember(Value = "SHA512")]
            SHA512
        };


        [JsonProperty(PropertyName = "LoginType")]
        public eTSPLoginType LoginType;

        /// <summary>
        /// With StringEnumConverter on the enum type, any member of this type is serialized as its
        /// EnumMember text rather than its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum eTSPLoginType
        {
            [EnumMember(Value = "None")]
            None = 0,
            [EnumMember(Value = "LoginPass")]
            LoginPass,
            [EnumMember(Value = "Certificate")]
            Certificate
        };

        [JsonProperty(PropertyName = "TSP_Url")]
        public string TSP_Url;

        [JsonProperty(PropertyName = "TSP_Login")]
        public string TSP_Login;

        [JsonProperty(PropertyName = "TSP_Pass")]
        public string TSP_Pass;

        [JsonProperty(PropertyName = "TSP_CertByPath")]
        public bool TSP_CertByPath;

        [JsonProperty(PropertyName = "TSP_CertFromStore")]
        public bool TSP_CertFromStore;

        [JsonProperty(PropertyName = "TSP_CertificatePath")]
        public string TSP_CertificatePath;

        [JsonProperty(PropertyName = "TSP_Store_CertFingerPrint_SHA256")]
        public string TSP_Store_CertFingerPrint_SHA256;

        [JsonProperty(PropertyName = "TSP_CertificatePassword")]
        public string TSP_CertificatePassword;

        [JsonProperty(PropertyName = "TSP_HashAlgorithm")]
        public eHashAlgorithm TSP_HashAlgorithm { get; set; }

        [JsonProperty(PropertyName = "TSP_OIDPolicy")]
        public string TSP_OIDPolicy { get; set; }

        /// <summary>
        /// During deserialization Newtonsoft.Json calls this constructor and then sets only the
        /// properties present in the JSON. An entry without LoginType or TSP_HashAlgorithm
        /// therefore keeps LoginPass and SHA256.
        /// </summary>
        public TSPDataVO()
        {
            LoginType = eTSPLoginType.LoginPass;
            TSP_HashAlgorithm = eHashAlgorithm.SHA256;
        }

        /// <summary>
        /// Klonování
        /// </summary>
        public TSPDataVO Clone()
        {
            // Copies all eleven serialized members, and sharing the strings does no harm because
            // strings are immutable. A member added to this class must also be added here and in
            // Fill_From, or clones and updates will drop it.
            TSPDataVO clTSP = new TSPDataVO();
            clTSP.LoginType = LoginType;
            clTSP.TSP_CertificatePassword = TSP_CertificatePassword;
            clTSP.TSP_CertificatePath = TSP_CertificatePath;
            clTSP.TSP_Login = TSP_Login;
            clTSP.TSP_Pass = TSP_Pass;
            clTSP.TSP_Url = TSP_Url;
            clTSP.TSP_HashAlgorithm = TSP_HashAlgorithm;

            clTSP.TSP_CertByPath = TSP_CertByPath;
            clTSP.TSP_CertFromStore = TSP_CertFromStore;
            clTSP.TSP_Store_CertFingerPrint_SHA256 = TSP_Store_CertFingerPrint_SHA256;

            clTSP.TSP_OIDPolicy = TSP_OIDPolicy;

            return clTSP;
        }

        /// <summary>
        /// Fill by values
        /// </summary>
        /// <param name="data"></param>
        public void Fill_From(TSPDataVO data)
        {
            // Covers the same eleven members as Clone, in a different order.
            LoginType = data.LoginType;
            TSP_HashAlgorithm = data.TSP_HashAlgorithm;
            TSP_CertificatePassword = data.TSP_CertificatePassword;
            TSP_CertificatePath = data.TSP_CertificatePath;
            TSP_Login = data.TSP_Login;
            TSP_Pass = data.TSP_Pass;
            TSP_Url = data.TSP_Url;

            TSP_CertByPath = data.TSP_CertByPath;

            TSP_CertFromStore = data.TSP_CertFromStore;
            TSP_Store_CertFingerPrint_SHA256 = data.TSP_Store_CertFingerPrint_SHA256;

            TSP_OIDPolicy = data.TSP_OIDPolicy;
        }
    }
}
