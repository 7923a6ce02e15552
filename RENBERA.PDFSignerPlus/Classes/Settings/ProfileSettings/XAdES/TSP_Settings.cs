using Newtonsoft.Json;
using System;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.XAdES
{
    /// <summary>
    /// Public fields, not properties, serialized through their JsonProperty attributes. IncludeTSP
    /// must be present in the JSON. A missing TSPId stays null.
    /// </summary>
    public class TSP_Settings
    {
        /// <summary>
        /// Podpis bude obsahovat časovou známku
        /// </summary>
        [JsonProperty(PropertyName = "IncludeTSP", Required = Required.Always)]
        public bool IncludeTSP;

        /// <summary>
        /// Pokud se má použítvat TSP server, musí být nastaveno ID TSP serveru, které se nachází v databázi serverů.
        /// </summary>
        [JsonProperty(PropertyName = "TSPId")]
        public Guid? TSPId;

        /// <summary>
        /// Podpis bude obsahovat informace o všech certifikátech případně revokáèních seznamech
        /// </summary>
        [JsonProperty(PropertyName = "AddValidationData")]
        public Boolean AddValidationData;

        public TSP_Settings()
        {
        }

        /// <summary>
        /// Vytvoří deelplikát objektu.
        /// </summary>
        /// <returns></returns>
        public TSP_Settings Clone()
        {
            // Every field must appear both here and in Fill_From, or copies silently lose it.
            return new TSP_Settings()
            {
                TSPId = this.TSPId,
                AddValidationData = this.AddValidationData,
                IncludeTSP = this.IncludeTSP
            };
        }

        /// <summary>
        /// Překoírá aktuální obsah objektu daty z paraemtru.
        /// </summary>
        public void Fill_From(TSP_Settings data)
        {
            this.IncludeTSP = data.IncludeTSP;
            this.TSPId = data.TSPId;
            this.AddValidationData = data.AddValidationData;
        }
    }
}
