using Newtonsoft.Json;
using System.Runtime;
using System.Runtime.Serialization;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ABOK
{
    /// <summary>
    /// Sign options of an ABOK profile. Both the enum numbers and their EnumMember texts are part
    /// of the saved format, so changing either changes how stored profiles read back.
    /// </summary>
    public class SignSettingsVO
    {
        /// <summary>
        /// Хэш алгоритм по умолчанию
        /// </summary>
        [JsonProperty(PropertyName = "HashAlgorithm")]
        public eHashAlgorithm HashAlgorithm { get; set; }

        /// <summary>
        /// Расширение создаваемого файла
        /// </summary>
        [JsonProperty(PropertyName = "DestExtension")]
        public eDestExtension DestExtension { get; set; }

        /// <summary>
        /// Доступные Хэш-алгоритмы
        /// </summary>
        public enum eHashAlgorithm
        {
            [EnumMember(Value = "SHA1")]
            SHA1 = 0,

            [EnumMember(Value = "SHA256")]
            SHA256 = 1,

            [EnumMember(Value = "SHA384")]
            SHA384 = 2,

            [EnumMember(Value = "SHA512")]
            SHA512 = 3,
        }

        /// <summary>
        /// Расширения создаваемых файлов ep1, либо ep2
        /// </summary>
        public enum eDestExtension
        {
            /// <summary>
            /// This is the zero value, so a new instance or JSON without DestExtension gets
            /// Automatic, because the constructor leaves it unset.
            /// </summary>
            [EnumMember(Value = "Automatic")]
            Automatic = 0,
            
            [EnumMember(Value = "ep1")]
            ep1 = 1,

            [EnumMember(Value = "ep2")]
            ep2 = 2,
        }

        public SignSettingsVO()
        {
            // Without this a new instance would get SHA1, the zero value.
            HashAlgorithm = eHashAlgorithm.SHA256;
        }


        /// <summary>
        /// клонирование, чтобы не ссылаться на один объект
        /// </summary>
        /// <returns></returns>
        public SignSettingsVO Clone() => new SignSettingsVO()
        {
            HashAlgorithm = HashAlgorithm,
            DestExtension = DestExtension,
        };


        /// <summary>
        /// Перенос параметров в текущий экземпляр 
        /// не заполняем название профиля
        /// </summary>
        /// <param name="data"></param>
        public void Fill_From(SignSettingsVO data) {
            HashAlgorithm = data.HashAlgorithm;
            DestExtension = data.DestExtension;
        }
    } // end class SignSettingsVO
} // end namespace
