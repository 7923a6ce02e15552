/*
 * Produces a detached timestamp for data that the caller hashes first. ComputeInputHash digests a
 * stream with the configured algorithm. Timestamp hands that digest to the SecureBlackbox
 * MessageTimestamper, which is pointed at a virtual server address, and the notification handler
 * forwards the component's request to the real authority through TSPServerCommon. The handler
 * stores the answer in the component's TimestampResponse setting, and Timestamp reads it back
 * after the call and writes it to the output stream.
 */
using System;
using System.IO;
using nsoftware.SecureBlackbox;
using RENBERA.Signing.Sign.MessageTimestamper.Settings;
using RENBERA.Signing.Sign.Xades.Settings;
using RENBERA.Signing.Sign.Xades;
using RENBERA.Signing.Sign.Common;
using RENBERA.Signing.Sign.Common.Settings;
using RENBERA.Signing.Sign.Tools.NewAPI;
using RENBERA.Shared.Helpers;
using System.Security.Cryptography;
using RENBERA.Signing.Logs;
using RENBERA.Signing.Sign.Tools;
using RENBERA.Signing.Tools;
using RENBERA.Signing.Sign.Cades.Settings;

namespace RENBERA.Signing.Sign.MessageTimestamper
{
    public class MessageTimestamper
    {
        private IBaseLog _log;
        private Settings.Settings _settings;
        /// <summary>
        /// Translates the settings' hash choice into the digest enum that names the hash in the
        /// virtual server address.
        /// </summary>
        public static TypeMapperOneWay<Settings.Settings.eHashAlgorithm, TSPServerCommon.eDigestHashAlgorithm> _HashAlgorithmMap;

        static MessageTimestamper()
        {
            _HashAlgorithmMap = new TypeMapperOneWay<Settings.Settings.eHashAlgorithm, TSPServerCommon.eDigestHashAlgorithm>();
            Init_HashAlgorithm();
        }

        private static void Init_HashAlgorithm()
        {
            _HashAlgorithmMap.Add(Settings.Settings.eHashAlgorithm.SHA1, TSPServerCommon.eDigestHashAlgorithm.SHA1);
            _HashAlgorithmMap.Add(Settings.Settings.eHashAlgorithm.SHA256, TSPServerCommon.eDigestHashAlgorithm.SHA256);
            _HashAlgorithmMap.Add(Settings.Settings.eHashAlgorithm.SHA384, TSPServerCommon.eDigestHashAlgorithm.SHA384);
            _HashAlgorithmMap.Add(Settings.Settings.eHashAlgorithm.SHA512, TSPServerCommon.eDigestHashAlgorithm.SHA512);
        }

        public MessageTimestamper( Settings.Settings settings , IBaseLog log = null)
        {
            _log = log ?? BaseLog_Null.Default;
            _settings = settings;
        }

        /// <summary>
        /// Reads inStream from its current position to the end and returns the digest. A
        /// HashAlgorithm value outside the four handled ones throws NotImplementedException. The
        /// result length follows the algorithm; SHA256, for example, gives 32 bytes.
        /// </summary>
        public byte[] ComputeInputHash( Stream inStream )
        {
            HashAlgorithm hashAlgo = null;
            if (_settings.HashAlgorithm == Settings.Settings.eHashAlgorithm.SHA1)
            {
                hashAlgo = new SHA1Managed();
            }
            else if (_settings.HashAlgorithm == Settings.Settings.eHashAlgorithm.SHA256)
            {
                hashAlgo = new SHA256Managed();
            }
            else if (_settings.HashAlgorithm == Settings.Settings.eHashAlgorithm.SHA384)
            {
                hashAlgo = new SHA384Managed();
            }
            else if (_settings.HashAlgorithm == Settings.Settings.eHashAlgorithm.SHA512)
            {
                hashAlgo = new SHA512Managed();
            }
            else
            {
                throw new System.NotImplementedException("Missing hash type");
            }

            using (hashAlgo)
            {
                return hashAlgo.ComputeHash(inStream);
            }
        }

        /// <summary>
        /// inputHash must come from ComputeInputHash with the same settings. InputIsHash marks it
        /// as already hashed, and the virtual address declares the algorithm from
        /// _settings.HashAlgorithm.
        /// </summary>
        public void Timestamp( byte[] inputHash, Stream outputStream  )
        {
            using (nsoftware.SecureBlackbox.MessageTimestamper mts = new nsoftware.SecureBlackbox.MessageTimestamper())
            {

                mts.InputBytes = inputHash;
                mts.InputIsHash = true;


                TSPConfiguration.SetTimestampAlg(_settings.TSP_Settings, (x) => mts.Config(x));
                mts.TimestampServer = TSPConfiguration.GetVirualTSPServer(_settings.TSP_Settings, _HashAlgorithmMap.get_MapByKey(_settings.HashAlgorithm));
                mts.TimestampFormat = MessageTimestamperTimestampFormats.tfTimestampsOnly;
                mts.OnError += Mts_OnError;
                mts.OnNotification += Mts_OnNotification;
                mts.Detached = true;

                // This proxy applies to the component itself; the request to the real authority
                // gets its proxy separately inside TSPService.
                ProxyConfiguration.SetProxy(mts.Proxy, _settings.ProxySettings);
                // The TimestampRequest notification raised during this call is where the actual
                // network request to the authority happens.
                mts.Timestamp();

                // The notification handler leaves the response in the component's config as hex,
                // so it is decoded back to bytes here.
                byte[] output = Other.FromHexToByteArray(mts.Config("TimestampResponse"));
                outputStream.Write( output , 0 , output.Length );
            }
        }

        private void Mts_OnNotification(object sender, MessageTimestamperNotificationEventArgs e)
        {
            // The config callback is bound to the component that raised the event, so the handler
            // can store the authority's response on that component.
            TSPServerCommon.TSPProcessNotificationEvents(e.EventID, e.EventParam, x => ((nsoftware.SecureBlackbox.MessageTimestamper)sender).Config(x),  _settings.TSP_Settings, _settings.ProxySettings,  _log);
            System.Diagnostics.Trace.WriteLine(e.EventID);
           
        }

        private void Mts_OnError(object sender, MessageTimestamperErrorEventArgs e)
        {
            GC.Collect();
           
        }
    }
}
