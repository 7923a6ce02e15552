/*
 * One named TSP entry: an Id, a display name and its server connection data.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

using System;

namespace RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings.TSPVOs
{
    /// <summary>
    /// Data TSP serveru
    /// </summary>
    public class TSPVO
    {
        /// <summary>
        /// Required.Always makes deserialization throw when Id, Name or TSPData is missing or null
        /// in the JSON, and TSPSettings.LoadSettings wraps that error in TSPSettingsException.
        /// </summary>
        [JsonProperty(PropertyName = "Id", Required = Required.Always)]
        public Guid Id { get; set; }

        [JsonProperty(PropertyName = "Name", Required = Required.Always)]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "TSPData", Required = Required.Always)]
        public TSPDataVO TSPData { get; set; }

        public TSPVO()
        {
            TSPData = new TSPDataVO();
        }

        /// <summary>
        /// Klonování
        /// </summary>
        public TSPVO Clone()
        {
            TSPVO clTSP = new TSPVO();
            clTSP.Name = Name;
            clTSP.Id = Id;
            // TSPData is cloned rather than shared, so editing the copy leaves this entry
            // unchanged.
            clTSP.TSPData = TSPData.Clone();

            return clTSP;
        }

        /// <summary>
        /// Fill by values
        /// </summary>
        /// <param name="data"></param>
        /// <param name="ignoreName"></param>
        public void Fill_From(TSPVO data, bool ignoreName)
        {
            // Id is never copied, so the entry keeps its identity, and TSPData is filled in place,
            // which keeps the existing object reference.
            if (!ignoreName)
            {
                Name = data.Name;
            }

            TSPData.Fill_From(data.TSPData);
        }
    }
}
