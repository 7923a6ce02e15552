/*
 * Creates ASiC signature containers with the SecureBlackbox ASiCSigner, either over files given by
 * path or over an input stream, and can add a further signature to an existing container. A static
 * constructor fills lookup tables that turn the ASICSettings enums into the library's level, hash
 * name, signature type and timestamp digest values. Each signing call builds a fresh signer,
 * applies the settings, the timestamp and proxy configuration and the event handlers, and then
 * calls Sign. The notification handler answers AddReference and AddXMLReference events with MIME
 * types and with per-file reference identifiers prepared before signing, which is why
 * _addXMLReferenceData and fujIndex are instance state reset at the start of file-based signing.
 */
using RENBERA.Signing.Helpers;
using RENBERA.Signing.Logs;
using RENBERA.Signing.Sign.ASIC.Settings;
using RENBERA.Signing.Sign.Common.Settings;
using RENBERA.Signing.Sign.Tools.NewAPI;
using nsoftware.SecureBlackbox;
using System;
using System.Linq;
using System.Collections.Generic;
using RENBERA.Shared.Helpers;
using System.IO;

namespace RENBERA.Signing.Sign.ASIC
{
    public class ASICSign
    {
        /// <summary>
        /// Holds the string names assigned to NewSignature.HashAlgorithm; like the other maps, it
        /// is filled once by the static constructor before any instance exists.
        /// </summary>
        public static TypeMapper<ASICSettings.eHashAlgorithm, string> _HashAlgorithmMap = new TypeMapper<ASICSettings.eHashAlgorithm, string>();
        /// <summary>
        /// Translates the configured hash in one direction only, into the digest enum that the
        /// timestamp helper expects.
        /// </summary>
        public static TypeMapperOneWay<ASICSettings.eHashAlgorithm, TSPServerCommon.eDigestHashAlgorithm> _HashAlgorithmTspDigestMap = new TypeMapperOneWay<ASICSettings.eHashAlgorithm, TSPServerCommon.eDigestHashAlgorithm>();
        public static TypeMapper<ASICLevel, AdESSignatureLevels> _ASICLevelMap = new TypeMapper<ASICLevel, AdESSignatureLevels>();
        public static TypeMapper<SignatureType, ASiCSignatureTypes> _SignatureMap = new TypeMapper<SignatureType, ASiCSignatureTypes>();

        /// <summary>
        /// Runs once before the type is first used, so every map is complete before any Sign call
        /// reads it.
        /// </summary>
        static ASICSign()
        {
            Init_SignatureMap();
            Init_HashAlgorithm();
            Init_HashAlgorithmDigestTsp();
            Init_ASICLevel();
        }

        private static void Init_SignatureMap()
        {
            _SignatureMap.Add(SignatureType.XAdES, ASiCSignatureTypes.sttXAdES);
            _SignatureMap.Add(SignatureType.CAdES, ASiCSignatureTypes.sttCAdES);
        }

        private static void Init_HashAlgorithm()
        {
            _HashAlgorithmMap.Add(ASICSettings.eHashAlgorithm.SHA1, "SHA1");
            _HashAlgorithmMap.Add(ASICSettings.eHashAlgorithm.SHA256, "SHA256");
            _HashAlgorithmMap.Add(ASICSettings.eHashAlgorithm.SHA384, "SHA384");
            _HashAlgorithmMap.Add(ASICSettings.eHashAlgorithm.SHA512, "SHA512");
        }

        private static void Init_HashAlgorithmDigestTsp()
        {
            _HashAlgorithmTspDigestMap.Add(ASICSettings.eHashAlgorithm.SHA1, TSPServerCommon.eDigestHashAlgorithm.SHA1);
            _HashAlgorithmTspDigestMap.Add(ASICSettings.eHashAlgorithm.SHA256, TSPServerCommon.eDigestHashAlgorithm.SHA256);
            _HashAlgorithmTspDigestMap.Add(ASICSettings.eHashAlgorithm.SHA384, TSPServerCommon.eDigestHashAlgorithm.SHA384);
            _HashAlgorithmTspDigestMap.Add(ASICSettings.eHashAlgorithm.SHA512, TSPServerCommon.eDigestHashAlgorithm.SHA512);
        }

        private static void Init_ASICLevel()
        {
            // Each ASICLevel value is paired with the AdESSignatureLevels member of the same name.
            _ASICLevelMap.Add(ASICLevel.aslA, AdESSignatureLevels.aslA);
            _ASICLevelMap.Add(ASICLevel.aslBaselineB, AdESSignatureLevels.aslBaselineB);
            _ASICLevelMap.Add(ASICLevel.aslBaselineLT, AdESSignatureLevels.aslBaselineLT);
            _ASICLevelMap.Add(ASICLevel.aslBaselineLTA, AdESSignatureLevels.aslBaselineLTA);
            _ASICLevelMap.Add(ASICLevel.aslBaselineT, AdESSignatureLevels.aslBaselineT);
            _ASICLevelMap.Add(ASICLevel.aslBES, AdESSignatureLevels.aslBES);
            _ASICLevelMap.Add(ASICLevel.aslC, AdESSignatureLevels.aslC);
            _ASICLevelMap.Add(ASICLevel.aslEPES, AdESSignatureLevels.aslEPES);
            _ASICLevelMap.Add(ASICLevel.aslExtendedA, AdESSignatureLevels.aslExtendedA);
            _ASICLevelMap.Add(ASICLevel.aslExtendedBES, AdESSignatureLevels.aslExtendedBES);
            _ASICLevelMap.Add(ASICLevel.aslExtendedC, AdESSignatureLevels.aslExtendedC);
            _ASICLevelMap.Add(ASICLevel.aslExtendedEPES, AdESSignatureLevels.aslExtendedEPES);
            _ASICLevelMap.Add(ASICLevel.aslExtendedT, AdESSignatureLevels.aslExtendedT);
            _ASICLevelMap.Add(ASICLevel.aslExtendedXLType1, AdESSignatureLevels.aslExtendedXLType1);
            _ASICLevelMap.Add(ASICLevel.aslExtendedXLType2, AdESSignatureLevels.aslExtendedXLType2);
            _ASICLevelMap.Add(ASICLevel.aslExtendedXType1, AdESSignatureLevels.aslExtendedXType1);
            _ASICLevelMap.Add(ASICLevel.aslExtendedXType2, AdESSignatureLevels.aslExtendedXType2);
            _ASICLevelMap.Add(ASICLevel.aslT, AdESSignatureLevels.aslT);
            _ASICLevelMap.Add(ASICLevel.aslUnknown, AdESSignatureLevels.aslUnknown);
            _ASICLevelMap.Add(ASICLevel.aslXLType1, AdESSignatureLevels.aslXLType1);
            _ASICLevelMap.Add(ASICLevel.aslXLType2, AdESSignatureLevels.aslXLType2);
            _ASICLevelMap.Add(ASICLevel.aslXType1, AdESSignatureLevels.aslXType1);
            _ASICLevelMap.Add(ASICLevel.aslXType2, AdESSignatureLevels.aslXType2);
        }

        /// <summary>
        /// A null log is replaced by the shared BaseLog_Null, so _log is never null. The settings
        /// are kept by reference and read at each signing, so later changes to them apply to later
        /// signings; a null settings object is not caught here and only throws when signing reads
        /// it.
        /// </summary>
        public ASICSign(ASICSettings settings, IBaseLog log)
        {
            _log = log ?? BaseLog_Null.Default;
            _settings = settings;
        }

        /// <summary>
        /// The private overload joins these paths into SourceFiles and prepares a reference
        /// identifier for each file.
        /// </summary>
        public void Sign(string[] sourceFiles, Stream output, Certificate cert)
        {
            Sign(null, sourceFiles, output, cert);
        }

        /// <summary>
        /// No reference identifiers are prepared for stream input.
        /// </summary>
        public void Sign(Stream input, Stream output, Certificate cert)
        {
            Sign(input, null, output, cert);
        }

        /// <summary>
        /// Pairs each source file name, without its directory, with a random ten-character
        /// identifier; Fill_AddXMLReference fills it and the AddXMLReference event reads it.
        /// </summary>
        List<(string FileName, string ReferenceId)> _addXMLReferenceData = new List<(string FileName, string ReferenceId)>();

        /// <summary>
        /// Exactly one of input and sourceFiles is expected; input takes precedence, and if both
        /// are null, string.Join throws ArgumentNullException.
        /// </summary>
        private void Sign(Stream input, string[] sourceFiles, Stream output, Certificate cert)
        {
            bool signInputStrem = input != null;

            using (ASiCSigner signer = new ASiCSigner())
            {
                if (!signInputStrem)
                {
                    // SourceFiles takes paths separated by CRLF, so {"a.xml", "b.pdf"} becomes
                    // "a.xml\r\nb.pdf".
                    signer.SourceFiles = string.Join("\r\n", sourceFiles);
                }
                else
                {
                    signer.InputStream = input;
                }

                signer.Config("CmsOptUseGeneralizedTimeFormat=false");

                signer.NewSignature.Level = _ASICLevelMap.MapByKey(_settings.SignatureLevel);
                signer.NewSignature.HashAlgorithm = _HashAlgorithmMap.MapByKey(_settings.HashAlgorithm);
                signer.OutputStream = output;
                signer.SigningCertificate = cert;
                signer.NewSignature.SignatureType = _SignatureMap.MapByKey(_settings.ASICType);
                // The claimed signing time is the current UTC time in round-trip "o" format with
                // invariant culture, so the text does not depend on the machine's locale.
                signer.NewSignature.ClaimedSigningTime = DateTime.UtcNow.ToString("o", System.Globalization.CultureInfo.InvariantCulture);

                // Timestamping is configured only when requested: the algorithm is pushed through
                // Config via the lambda, and the server comes from GetVirualTSPServer, given the
                // TSP settings and the digest that matches the signature hash.
                if (_settings.TSP_Settings.IncludeTSP)
                {
                    RENBERA.Signing.Sign.Common.TSPConfiguration.SetTimestampAlg(_settings.TSP_Settings, (x) => signer.Config(x));
                    signer.TimestampServer = RENBERA.Signing.Sign.Common.TSPConfiguration.GetVirualTSPServer(_settings.TSP_Settings, _HashAlgorithmTspDigestMap.MapByKey(_settings.HashAlgorithm));
                }

                // The proxy is applied whether or not timestamping is on.
                Common.ProxyConfiguration.SetProxy(signer.Proxy, _settings.ProxySettings);

                // Chain validation errors are not ignored, while revocation checking is switched
                // off during signing.
                signer.IgnoreChainValidationErrors = false;
                signer.RevocationCheck = ASiCSignerRevocationChecks.crcNone;
                // The handlers must be attached before Sign, because the events they answer are
                // raised during Sign.
                signer.OnError += Signer_OnError;
                signer.OnNotification += Signer_OnNotification;
                signer.Extended = true;

                // Reference identifiers must exist before Sign raises AddXMLReference events, so
                // they are prepared here.
                if (!signInputStrem)
                {
                    Fill_AddXMLReference(sourceFiles);
                }

                // Resetting the index makes the first file handled in this call write its
                // DataObjectFormat entries at index 0.
                fujIndex = 0;

                signer.Sign();
            }
        }

        /// <summary>
        /// Opens the container held in input, adds one more signature configured as in Sign, and
        /// closes with Close(true). Open is called right after the streams are set and before the
        /// new signature is configured; unlike the file-based Sign, neither the reference data nor
        /// the index is reset here.
        /// </summary>
        public void AddAnotherSign(Stream input, Stream output, Certificate cert)
        {
            using (ASiCSigner signer = new ASiCSigner())
            {
                signer.InputStream = input;
                signer.OutputStream = output;

                signer.Open();

                signer.Config("CmsOptUseGeneralizedTimeFormat=false");

                signer.NewSignature.Level = _ASICLevelMap.MapByKey(_settings.SignatureLevel);
                signer.NewSignature.HashAlgorithm = _HashAlgorithmMap.MapByKey(_settings.HashAlgorithm);

                signer.SigningCertificate = cert;
                signer.NewSignature.SignatureType = _SignatureMap.MapByKey(_settings.ASICType);
                signer.NewSignature.ClaimedSigningTime = DateTime.UtcNow.ToString("o", System.Globalization.CultureInfo.InvariantCulture);

                if (_settings.TSP_Settings.IncludeTSP)
                {
                    RENBERA.Signing.Sign.Common.TSPConfiguration.SetTimestampAlg(_settings.TSP_Settings, (x) => signer.Config(x));
                    signer.TimestampServer = RENBERA.Signing.Sign.Common.TSPConfiguration.GetVirualTSPServer(_settings.TSP_Settings, _HashAlgorithmTspDigestMap.MapByKey(_settings.HashAlgorithm));
                }

                Common.ProxyConfiguration.SetProxy(signer.Proxy, _settings.ProxySettings);

                signer.IgnoreChainValidationErrors = false;
                signer.RevocationCheck = ASiCSignerRevocationChecks.crcNone;
                signer.OnError += Signer_OnError;
                signer.OnNotification += Signer_OnNotification;
                signer.Extended = true;

                signer.Sign();

                signer.Close(true);
            }
        }

        /// <summary>
        /// Every notification first goes to TSPServerCommon together with the TSP settings, proxy
        /// settings and log, so it can act on timestamp events; reference events are then handled
        /// here, and every event ID is written to trace output.
        /// </summary>
        private void Signer_OnNotification(object sender, ASiCSignerNotificationEventArgs e)
        {
            // The lambda lets the TSP code set signer options through Config; the cast of sender
            // holds for events raised by the signers this class creates.
            TSPServerCommon.TSPProcessNotificationEvents(e.EventID, e.EventParam, (x) => ((ASiCSigner)sender).Config(x), _settings.TSP_Settings, _settings.ProxySettings, _log);

            if (e.EventID == "AddReference")
            {
                OnNotification_Event_AddReference((ASiCSigner)sender, e);
            }
            else if (e.EventID == "AddXMLReference")
            {
                OnNotification_Event_AddXMLReference((ASiCSigner)sender, e);
            }

            System.Diagnostics.Trace.WriteLine(e.EventID);
        }

        /// <summary>
        /// Errors are only traced with their code and description; nothing is written to _log.
        /// </summary>
        private void Signer_OnError(object sender, ASiCSignerErrorEventArgs e)
        {
            System.Diagnostics.Trace.WriteLine($"ASICE Sign {e.ErrorCode} - {e.Description}");
        }

        /* Sluzi k vytvoreniu dat vhodnych pre AddReference, tobiz kazde jedna referencia musi mat vlastny identifikator
         * kedze sa totiz podpisuje stream, napped je o tento identifikator postarane, v pripade podpisovania suborov
         * a nie streamu, je o tuto cast postarane a je mozne pouzit AddReference event s informaciou o mieny suboru ktory
         * sa konfiguruie.
         */
        private void Fill_AddXMLReference(string[] source)
        {
            // Clearing first stops entries from an earlier call from matching file names in this
            // one.
            _addXMLReferenceData.Clear();

            // RandString receives the alphabet and an int taken from the first four bytes of a
            // fresh GUID.
            var rand = new RandString("012456789abcdefghijklmnopqrstuv", BitConverter.ToInt32(Guid.NewGuid().ToByteArray(), 0));

            foreach (string file in source)
            {
                // Only the file name is kept, because the event parameter is compared with names;
                // for example "dir/a.xml" is stored as "a.xml". Two sources with the same name in
                // different folders give two entries, and the lookup finds the first one.
                var fileName = Path.GetFileName(file);
                _addXMLReferenceData.Add((fileName, rand.Generate(10)));
            }
        }

        /// <summary>
        /// For a known file name, writes one DataObjectFormat entry at the current index (MIME
        /// type, object reference #Reference_&lt;id&gt;, description and object identifier),
        /// advances the index, and sets XmlRefID to the same Reference_&lt;id&gt; so that both name
        /// one reference. Unknown names return without changing anything.
        /// </summary>
        void OnNotification_Event_AddXMLReference(ASiCSigner sender, ASiCSignerNotificationEventArgs e)
        {
            if (!_addXMLReferenceData.Exists((x) => e.EventParam == x.FileName))
            {
                return;
            }

            // Exists has already matched, so this finds the same first entry, and d is never the
            // default tuple.
            var d = _addXMLReferenceData.FirstOrDefault((x) => e.EventParam == x.FileName);

            string myme = Helper_GetMimeType(e.EventParam);

            sender.Config($"DataObjectFormatMimeType[{fujIndex}]={myme}"); // Different formats are possible                       
            sender.Config($"DataObjectFormatObjectReference[{fujIndex}]=#Reference_{d.ReferenceId}"); // Same ID that you config in XmlRefID                                                                   
            sender.Config($"DataObjectFormatDescription[{fujIndex}]=description");// Optional

            sender.Config($"DataObjectFormatObjectIdentifier[{fujIndex}]=http://data.gov.sk/doc/eform/42156424.G2G_egov_application_sending_confirmation.sk/1.0");
            // Each handled file takes the next index; the second file, for example, writes
            // DataObjectFormat...[1].
            fujIndex++;
            sender.Config("XmlRefID=Reference_" + d.ReferenceId);
        }

        /// <summary>
        /// Index of the next DataObjectFormat entry; the file-based Sign sets it to 0, and each
        /// handled AddXMLReference event adds one.
        /// </summary>
        private int fujIndex = 0;

        void OnNotification_Event_AddReference(ASiCSigner sender, ASiCSignerNotificationEventArgs e)
        {
            // Each AddReference event sets RefMimeType from the extension of the referenced name.
            string myme = Helper_GetMimeType(e.EventParam);

            sender.Config("RefMimeType=" + myme);
        }

        /// <summary>
        /// Looks up the MIME types for the file's extension and takes the first one; when the
        /// lookup returns none, the result is application/octet-stream.
        /// </summary>
        string Helper_GetMimeType(string fileName)
        {
            var allMimeTypes = MimeTypeMap.List.MimeTypeMap.GetMimeType(Path.GetExtension(fileName));
            string myme = "application/octet-stream";
            if (allMimeTypes.Count() > 0)
            {
                myme = allMimeTypes.First();
            }

            return myme;
        }





        /// <summary>
        /// Signs one path with fixed choices (BES level, SHA256, XAdES), without reading _settings
        /// and without timestamp, proxy or event handlers.
        /// </summary>
        public void Sign(string sourceFile, Stream input, Stream output, Certificate cert)
        {
            using (ASiCSigner signer = new ASiCSigner())
            {
                signer.SourceFiles = sourceFile;

                signer.NewSignature.Level = AdESSignatureLevels.aslBES;
                signer.NewSignature.HashAlgorithm = "SHA256";
                signer.OutputStream = output;
                signer.SigningCertificate = cert;
                signer.NewSignature.SignatureType = ASiCSignatureTypes.sttXAdES;
                signer.Extended = true;

                signer.Sign();
            }
        }

        private ASICSettings _settings;
        private IBaseLog _log;
    }
}
