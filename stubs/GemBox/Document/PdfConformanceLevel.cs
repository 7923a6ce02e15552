// Stand-in for GemBox.Document (not available here): only the members the callers use so far
// (PDF/A level of PdfSaveOptions, mapped from the PAdES profile by ProfileMapping).
namespace GemBox.Document
{
    public enum PdfConformanceLevel
    {
        None,
        PdfA1a,
        PdfA1b,
        PdfA2a,
        PdfA2b,
        PdfA2u,
        PdfA3a,
        PdfA3b,
        PdfA3u
    }
}
