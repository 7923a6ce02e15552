using Newtonsoft.Json;
using System;
namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.CAdES
{
    /// <summary>
    /// Time-stamp options for CAdES. Unlike the ASiC variant, they also carry AddValidationData,
    /// which is false when absent from the JSON. IncludeTSP is Required.Always.
    /// </summary>
    public class TSP_Settings
    {
        /// <summary>
        /// Включить метку времени
        /// </summary>
        [JsonProperty(PropertyName = "IncludeTSP", Required = Required.Always)]
        public bool IncludeTSP;

        /// <summary>
        /// Ид выбранного TSP сервера
        /// </summary>
        [JsonProperty(PropertyName = "TSPId")]
        public Guid? TSPId;

        /// <summary>
        /// Добавлять данные для проверки
        /// </summary>
        [JsonProperty(PropertyName = "AddValidationData")]
        public bool AddValidationData;


        /// <summary>
        /// клонирование, чтобы не ссылаться на один объект
        /// </summary>
        /// <returns></returns>
        public TSP_Settings Clone() => new TSP_Settings()
        {
            TSPId = TSPId,
            AddValidationData = AddValidationData,
            IncludeTSP = IncludeTSP,
        };


        /// <summary>
        /// Перенос параметров в текущий экземпляр 
        /// не заполняем название профиля
        /// </summary>
        /// <param name="data"></param>
        public void Fill_From( TSP_Settings data ) {
            // All three fields are value types, so nothing is shared with data after the copy.
            IncludeTSP = data.IncludeTSP;
            TSPId = data.TSPId;
            AddValidationData = data.AddValidationData;
        }
    }
}
