/*
 * Timestamp settings for a PAdES profile: whether to include a timestamp, which timestamp server
 * profile to use by Guid, and whether to add validation data. IncludeTSP is the only key the JSON
 * must contain.
 */
using Newtonsoft.Json;
using System;


namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES
{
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

        /// <summary>
        /// Optional in JSON and false when absent.
        /// </summary>
        [JsonProperty(PropertyName = "AddValidationData")]
        public bool AddValidationData;

        public TSP_Settings()
        {
        }

        /// <summary>
        /// All four members are value types, the nullable Guid included, so the copy shares nothing
        /// with this object.
        /// </summary>
        public TSP_Settings Clone()
        {
            return new TSP_Settings()
            {
                TSPId = this.TSPId,
                IncludeTSP = this.IncludeTSP,

                DataConverted = DataConverted,
                AddValidationData = this.AddValidationData
            };
        }

        /// <summary>
        /// Copies the same four members as Clone. A null data throws NullReferenceException.
        /// </summary>
        public void Fill_From(TSP_Settings data)
        {
            this.IncludeTSP = data.IncludeTSP;
            this.TSPId = data.TSPId;

            this.DataConverted = data.DataConverted;
            this.AddValidationData = data.AddValidationData;
        }
    }
}
