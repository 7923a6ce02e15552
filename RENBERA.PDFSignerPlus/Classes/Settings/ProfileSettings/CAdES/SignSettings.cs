using Newtonsoft.Json;
using System.Runtime;
using System.Runtime.Serialization;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.CAdES
{
    /// <summary>
    /// Sign options of a CAdES profile. TSP_Settings and CreateBackupBeforeSign are
    /// Required.Always, so a missing key fails deserialization. Hash enum numbers and EnumMember
    /// texts are part of the saved format.
    /// </summary>
    public class SignSettingsVO
    {
        /// <summary>
        /// Параметры метки времени
        /// </summary>
        [JsonProperty(PropertyName = "TSP_Settings", Required = Required.Always)]
        public TSP_Settings TSP_Settings { get; set; }

        /// <summary>
        /// Создавать резервную копию перед подписью
        /// </summary>
        [JsonProperty(PropertyName = "CreateBackupBeforeSign", Required = Required.Always)]
        public bool CreateBackupBeforeSign { get; set; }

        /// <summary>
        /// Хэш алгоритм по умолчанию
        /// </summary>
        [JsonProperty(PropertyName = "HashAlgorithm")]
        public eHashAlgorithm HashAlgorithm { get; set; }

        /// <summary>
        /// Расширение создаваемого файла
        /// </summary>
        [JsonProperty(PropertyName = "CadesNameExtension")]
        public string CadesNameExtension { get; set; }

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

        public SignSettingsVO()
        {
            // TSP_Settings must never be null, because Clone and Fill_From use it directly.
            TSP_Settings = new TSP_Settings();

            // This overrides the zero value, which is SHA1.
            HashAlgorithm = eHashAlgorithm.SHA256;
            // The value includes the leading dot. It also stays in place when the JSON omits
            // CadesNameExtension.
            CadesNameExtension = ".CADES";
        }


        /// <summary>
        /// клонирование, чтобы не ссылаться на один объект
        /// </summary>
        /// <returns></returns>
        public SignSettingsVO Clone() => new SignSettingsVO()
        {
            CreateBackupBeforeSign = CreateBackupBeforeSign,
            TSP_Settings = TSP_Settings.Clone(),
            HashAlgorithm = HashAlgorithm,
            CadesNameExtension = CadesNameExtension,
        };


        /// <summary>
        /// Перенос параметров в текущий экземпляр
        /// не заполняем название профиля
        /// </summary>
        /// <param name="data"></param>
        public void Fill_From(SignSettingsVO data) {
            CreateBackupBeforeSign = data.CreateBackupBeforeSign;
            // Fills the existing nested object so the two instances stay independent. A null
            // data.TSP_Settings throws here.
            TSP_Settings.Fill_From( data.TSP_Settings );
            HashAlgorithm = data.HashAlgorithm;
            CadesNameExtension = data.CadesNameExtension;
        }
    } // end class SignSettingsVO
} // end namespace
