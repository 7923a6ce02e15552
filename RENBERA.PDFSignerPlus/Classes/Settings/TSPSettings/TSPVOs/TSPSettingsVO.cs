/*
 * Root object of the TSP settings file, holding the app version that last saved it and the list of
 * TSP entries.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System.Collections.Generic;

namespace RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings.TSPVOs
{
    /// <summary>
    /// Nastavení TSP serverů
    /// </summary>
    public class TSPSettingsVO
    {
        [JsonProperty(PropertyName = "SaveByVersionApp")]
        public VersionNumber SaveByVersionApp { get; set; }

        /// <summary>
        /// DisallowNull lets the JSON leave TSPs out, which keeps the constructor's empty list, but
        /// an explicit null makes deserialization throw.
        /// </summary>
        [JsonProperty(PropertyName = "TSPs", Required = Required.DisallowNull)]
        public List<TSPVO> TSPs { get; set; }

        public TSPSettingsVO()
        {
            TSPs = new List<TSPVO>();
        }
    }
}
