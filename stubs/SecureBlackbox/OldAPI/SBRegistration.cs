// Stand-in for SecureBlackbox (not available here): old-API start-up registrations (security handlers,
// CRL/OCSP/certificate retriever factories). Nothing to register here: they do nothing.
namespace SBPDF
{
    public static class __Global
    {
        public static void Initialize() { }
        public static void RegisterSecurityHandler(object handlerClass) { }
        public static void UnregisterSecurityHandler(object handlerClass) { }
    }
}

namespace SBPDFSecurity
{
    public static class __Global
    {
        public static void Initialize() { }
    }

    public partial class TElPDFPublicKeySecurityHandler
    {
        public static class MetaClass
        {
            public static readonly object Instance = typeof(TElPDFPublicKeySecurityHandler);
        }
    }
}

namespace SBPAdES
{
    public static class __Global
    {
        public static void Initialize() { }
    }
}

namespace SBHTTPCRL
{
    public static class __Global
    {
        public static void RegisterHTTPCRLRetrieverFactory() { }
    }
}

namespace SBLDAPCRL
{
    public static class __Global
    {
        public static void RegisterLDAPCRLRetrieverFactory() { }
    }
}

namespace SBHTTPOCSPClient
{
    public static class __Global
    {
        public static void RegisterHTTPOCSPClientFactory() { }
    }
}

namespace SBHTTPCertRetriever
{
    public static class __Global
    {
        public static void RegisterHTTPCertificateRetrieverFactory() { }
    }
}

namespace SBLDAPCertRetriever
{
    public static class __Global
    {
        public static void RegisterLDAPCertificateRetrieverFactory() { }
    }
}
