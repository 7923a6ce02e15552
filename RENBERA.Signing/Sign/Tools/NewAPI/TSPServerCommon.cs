/*
 * Connects SecureBlackbox components to a remote timestamp authority. CreateVirtualTSPUrl builds
 * the virtual server address handed to a component and names the digest by OID. When the component
 * later raises a TimestampRequest notification, TSPProcessNotificationEvents sends the hex-encoded
 * request to the real authority through TSPService and returns the hex response through the
 * caller's config callback. LogTspResponse parses the answer and, by default, logs only
 * non-granted results.
 */
using RENBERA.Signing.Logs;
using RENBERA.Signing.Sign.Common.Settings;
using RENBERA.Signing.Tools;
using System;
using System.Linq;
using System.Text;
using RENBERA.Shared.Helpers;
using RENBERA.Signing.Sign.Common;
using System.Security.Cryptography;

namespace RENBERA.Signing.Sign.Tools.NewAPI
{
    public static class TSPServerCommon
    {
        public enum eDigestHashAlgorithm
        {
            SHA1,
            SHA256,
            SHA384,
            SHA512
        }

        /// <summary>
        /// Maps each digest enum to the dotted OID string placed in the halg parameter.
        /// </summary>
        public static TypeMapperOneWay<eDigestHashAlgorithm, String> _TSPHashAlgorithmToOIDMap;
        static TSPServerCommon()
        {
            _TSPHashAlgorithmToOIDMap = new TypeMapperOneWay<eDigestHashAlgorithm, String>();
            Init_TSPHashAlgorithm();
        }

        private static void Init_TSPHashAlgorithm()
        {
            _TSPHashAlgorithmToOIDMap.Add(eDigestHashAlgorithm.SHA1, "1.3.14.3.2.26");
            _TSPHashAlgorithmToOIDMap.Add(eDigestHashAlgorithm.SHA256, "2.16.840.1.101.3.4.2.1");
            _TSPHashAlgorithmToOIDMap.Add(eDigestHashAlgorithm.SHA384, "2.16.840.1.101.3.4.2.2");
            _TSPHashAlgorithmToOIDMap.Add(eDigestHashAlgorithm.SHA512, "2.16.840.1.101.3.4.2.3");
        }

        /// <summary>
        /// For example, SHA256 with OIDPolicy "1.2.3" yields the base address followed by
        /// "&amp;reqpolicy=1.2.3&amp;halg=" and the SHA256 OID. A null or empty policy leaves
        /// reqpolicy out. The policy is appended exactly as given, without escaping.
        /// </summary>
        public static string CreateVirtualTSPUrl(eDigestHashAlgorithm hashDigestAlgorithm, string OIDPolicy = null)
        {
            StringBuilder sb = new StringBuilder();
            // BaseUri
            sb.Append("virtual://fake.cz?includecerts=true&hashonly=false");
            // OIDPolicy
            if (!String.IsNullOrEmpty(OIDPolicy))
            {
                sb.AppendFormat("&reqpolicy={0}", OIDPolicy);
            }
            // HashAlgoritm
            sb.AppendFormat("&halg={0}", _TSPHashAlgorithmToOIDMap.get_MapByKey(hashDigestAlgorithm));

            return sb.ToString();
        }

        /// <summary>
        /// Only the TimestampRequest and TimestampError IDs are acted on. Every other event is
        /// ignored, and so is every event when IncludeTSP is false.
        /// </summary>
        public static void TSPProcessNotificationEvents(string eventId, string eventParam, Func<string, string> config , TSP_Settings settings , ProxySettings proxy ,  IBaseLog log)
        {
            if (settings.IncludeTSP == false)
            {
                return;
            }
            if (eventId == "TimestampRequest")
            {
                OnNotification_Event_TimestampRequest(config, eventParam, settings, proxy, log);
            }
            if (eventId == "TimestampError")
            {
                System.Diagnostics.Trace.WriteLine(eventParam);
            }
        }
        private static void OnNotification_Event_TimestampRequest(Func<string, string> config, string eventParam,TSP_Settings settings , ProxySettings proxy ,  IBaseLog log)
        {
            // eventParam carries the encoded request as a hex string; the decoded bytes are posted
            // unchanged.
            byte[] bytes = Other.FromHexToByteArray(eventParam);

            try
            {
                TSPService tspS = new TSPService(proxy);
                byte[] response_bytes = Array.Empty<byte>();
                // LoginType selects the Send overload: no credentials, Basic name and password, or
                // a client certificate for TLS.
                if (settings.LoginType == TSP_Settings.eTSPLoginType.None)
                {
                    response_bytes = tspS.Send(settings.TSP_Url, bytes);
                }
                else if (settings.LoginType == TSP_Settings.eTSPLoginType.NamePass)
                {                    
                    response_bytes = tspS.Send(settings.TSP_Url, bytes, settings.TSP_Login, settings.TSP_Pass);
                }
                else if (settings.LoginType == TSP_Settings.eTSPLoginType.Certificate)
                {
                    response_bytes = tspS.Send(settings.TSP_Url, bytes, settings.TSP_AuthorizeCertificate.Cert);
                }
                else
                {
                    // A LoginType outside the three handled values fails here and is then logged
                    // and rethrown by the catch below.
                    throw new MissingMemberException();
                }

                LogTspResponse(log, response_bytes);
                // The response is hex-encoded with an empty separator and stored through config as
                // TimestampResponse, where the timestamping caller reads it back.
                String strResponse_hex = Other.ToHex(response_bytes, String.Empty);
                System.Diagnostics.Trace.WriteLine("TSP Resp hex: " + strResponse_hex);
                config("TimestampResponse=" + strResponse_hex);
                
            }
            catch (Exception exc)
            {
                // Any failure, whether an HTTP status error, a transport error or an unhandled
                // login type, is logged under "TSP" and rethrown out of the notification handler.
                log.Log("TSP", "Fail TSP request. Message: \"{0}\"",exc.Message);
                throw;
            }
        }
        /// <summary>
        /// A parse failure is logged together with the raw bytes in hex and then swallowed, so
        /// logging never replaces the response that was received. Granted responses are skipped
        /// unless logGranted is true; any other status logs the status, the failure info and the
        /// status text.
        /// </summary>
        public static void LogTspResponse(IBaseLog log, byte[] result, bool logGranted = false)
        {
            ParseTSAResponse tp;
            try
            {   
                tp = ParseTSAResponse.Parse(result);
            }
            catch (Exception exc)
            {
                log.Log("TSP", "Fail parse TSA response \"{0}\". Message: {1}", Other.ToHex(result, String.Empty), exc.Message);
                return;
            }

            if (tp.Status == ParseTSAResponse.eStatus.Granted && !logGranted)
            {
                return;
            }

            log.Log("TSP", "Response:  status:{0}  failInfo:{1} failInfoBits:{2} messageInfo: \"{3}\"",
                tp.Status,
                tp.FailInfo, tp.FailInfo_BitString, tp.StatusString);
        }
    }
}
