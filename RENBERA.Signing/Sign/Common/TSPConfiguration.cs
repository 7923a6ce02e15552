/*
 * Turns TSP_Settings into what the SecureBlackbox timestamping components need: a hash-algorithm
 * setting line and a virtual timestamp server address. Both helpers do nothing, or return null,
 * when IncludeTSP is false, so callers can apply them without checking first.
 */
using RENBERA.Shared.Helpers;
using RENBERA.Signing.Sign.Common.Settings;
using RENBERA.Signing.Sign.Tools.NewAPI;
using RENBERA.Signing.Sign.Xades.Settings;
using nsoftware.SecureBlackbox;
using System;

namespace RENBERA.Signing.Sign.Common
{
    public static class TSPConfiguration 
    {
        public static TypeMapperOneWay< TSP_Settings.eHashAlgorithm, String> _TSPHashAlgorithmMap;

        static TSPConfiguration()
        {
            // The map is filled once in the static constructor, so the lookup is ready before
            // either helper runs.
            _TSPHashAlgorithmMap = new TypeMapperOneWay<TSP_Settings.eHashAlgorithm, String>();
            Init_TSPHashAlgorithm();
        }

        private static void Init_TSPHashAlgorithm()
        {
            _TSPHashAlgorithmMap.Add(TSP_Settings.eHashAlgorithm.SHA1, "SHA1");
            _TSPHashAlgorithmMap.Add(TSP_Settings.eHashAlgorithm.SHA256, "SHA256");
            _TSPHashAlgorithmMap.Add(TSP_Settings.eHashAlgorithm.SHA384, "SHA384");
            _TSPHashAlgorithmMap.Add(TSP_Settings.eHashAlgorithm.SHA512, "SHA512");            
        }



        /// <summary>
        /// Sends a single setting line through config; for example, TSP_HashAlgorithm SHA384
        /// produces "TspHashAlgorithm=SHA384". This hash comes from TSP_Settings, which defaults to
        /// SHA1, and not from the caller's digest choice.
        /// </summary>
        public static void SetTimestampAlg(TSP_Settings tspS, Func< string , string > config)
        {
            if (tspS.IncludeTSP == true)
            {
                string alg = _TSPHashAlgorithmMap.get_MapByKey(tspS.TSP_HashAlgorithm);
                config("TspHashAlgorithm=" + alg);
            }
        }

        /// <summary>
        /// Returns null when timestamping is off. Otherwise the virtual address names digestAlg and
        /// carries TSP_OIDPolicy.
        /// </summary>
        public static string GetVirualTSPServer(TSP_Settings tspS, TSPServerCommon.eDigestHashAlgorithm digestAlg)
        {
            if (tspS.IncludeTSP == true)
            {
                return TSPServerCommon.CreateVirtualTSPUrl(digestAlg, tspS.TSP_OIDPolicy);
            }
            return null;

        }
    }
}
