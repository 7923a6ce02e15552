using RENBERA.Shared.Helpers;
using Newtonsoft.Json;
using System;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ABOK
{
    /// <summary>
    /// ABOK signing profile. ProfileId, Name and SignSettings are Required.Always, so a saved
    /// profile missing any of them fails to deserialize.
    /// </summary>
    public class ProfileABOKVO : IProfileVO
    {
        /// <summary>
        /// Уникальный ид профиля
        /// </summary>
        [JsonProperty(PropertyName = "ProfileId", Required = Required.Always)]
        public Guid ProfileId { get; set; }

        /// <summary>
        /// Имя профиля
        /// </summary>
        [JsonProperty(PropertyName = "Name", Required = Required.Always)]
        public string Name { get; set; }

        /// <summary>
        /// Примечание к профилю
        /// </summary>
        [JsonProperty(PropertyName = "Note")]
        public string Note { get; set; }

        /// <summary>
        /// Флаг по умолчанию
        /// </summary>
        [JsonProperty(PropertyName = "IsDefault")]
        public bool IsDefault { get; set; }

        /// <summary>
        /// Таймштамп обновления профиля
        /// </summary>
        [JsonProperty(PropertyName = "TimestampLastChange")]
        public DateTime TimestampLastChangeUtc { get; set; }

        /// <summary>
        /// Параметры подписи
        /// </summary>
        [JsonProperty(PropertyName = "SignSettings", Required = Required.Always)]
        public SignSettingsVO SignSettings { get; set; }

        public ProfileABOKVO()
        {
            // Created here so SignSettings is never null on a new instance, because Clone and
            // Fill_From use it without a check.
            SignSettings = new SignSettingsVO();
        }


        /// <summary>
        /// клонирование, чтобы не ссылаться на один объект
        /// </summary>
        /// <returns></returns>
        public ProfileABOKVO Clone() => new ProfileABOKVO()
        {
            Name = Name,
            ProfileId = ProfileId,
            SignSettings = SignSettings.Clone(),
            Note = Note,
            IsDefault = IsDefault,
            TimestampLastChangeUtc = TimestampLastChangeUtc,
        };


        /// <summary>
        /// Перенос параметров в текущий экземпляр
        /// не заполняем идентификатор профиля
        /// </summary>
        /// <param name="data"></param>
        public void Fill_From(ProfileABOKVO data) {
            // Only Name, Note and the sign settings are copied. ProfileId, IsDefault and
            // TimestampLastChangeUtc keep their current values. A null data throws.
            Name = data.Name;
            Note = data.Note;
          
            // Copies into the existing SignSettings rather than taking data's object, so the two
            // profiles never share it.
            SignSettings.Fill_From( data.SignSettings );
        }
    } // end class ProfileABOKVO
} // end namespace
