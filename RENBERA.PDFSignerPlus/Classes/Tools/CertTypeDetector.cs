using RENBERA.PDFSignerPlus.Classes.GlobalSettings;
using RENBERA.PDFSignerPlus.Classes.GlobalSettings.VOs;
using RENBERA.Signing;
using RENBERA.Signing.Tools.CertTypeDetector;
using System;

namespace RENBERA.PDFSignerPlus.Classes.Tools
{
    /// <summary>
    /// Typ certifikátu pro hlavičku hlavního okna: podle českých pravidel (PostSignum, I.CA, eIdentity),
    /// jinak kvalifikovaný status EU (přes proxy z globálního nastavení)
    /// </summary>
    public class CertTypeDetector
    {
        readonly ProxySettingsVO _proxy;

        public string CertTypeStr { get; private set; } = string.Empty;
        public Exception Exception { get; private set; }
        public bool HasException => Exception != null;

        public CertTypeDetector(ProxySettingsVO proxy)
        {
            _proxy = proxy;
        }

        /// <summary>
        /// After this call CertTypeStr is always set, either to the type text or to "[Detekce
        /// selhala]".
        /// </summary>
        public void Detect(NewAPI_Certificate cert)
        {
            try
            {
                var props = new CertPropertiesDetectorNew();
                props.Analyze(cert.Cert);

                string text;
                // Checked in order, so a certificate matching several Czech categories gets the
                // first one: qualified signature, then qualified seal, then the two zaručený
                // types.
                if (props.WasDetectByCZRules && props.Has_QualifySignature) text = "Kvalifikovaný certifikát pro podpis";
                else if (props.WasDetectByCZRules && props.Has_QualifySeal) text = "Kvalifikovaný certifikát pro pečeť";
                else if (props.WasDetectByCZRules && props.Has_ZarucenaSignature) text = "Certifikát pro zaručený podpis";
                else if (props.WasDetectByCZRules && props.Has_ZarucenaSeal) text = "Certifikát pro zaručenou pečeť";
                else
                {
                    // Falls back to the EU qualified status lookup through the global proxy. An
                    // error from it is rethrown into the catch below.
                    var proxy = new RENBERA.Signing.Sign.Common.Settings.ProxySettings();
                    GlobalSettings_Mapping.Map(_proxy, proxy);
                    var qualified = DetectEUCertQualified.IsQualified(cert.Cert, proxy);
                    if (qualified.error != null)
                        throw qualified.error;
                    text = qualified.ok ? "Kvalifikovaný certifikát" : "Certifikát";
                }

                // The device note is appended whichever branch chose the text.
                if (props.Has_PublicKeyOnQualifyDevice)
                    text += ", na kvalifikovaném prostředku";
                CertTypeStr = "[" + text + "]";
            }
            catch (Exception ex)
            {
                Exception = ex;
                CertTypeStr = "[Detekce selhala]";
            }
        }
    }
}
