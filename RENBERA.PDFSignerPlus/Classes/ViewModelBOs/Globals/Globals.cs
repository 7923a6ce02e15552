/*
 * Maps a licence type to its display label, giving None and any unlisted value the same
 * unknown-type label.
 */
using RENBERA.PDFSignerPlus.Classes.ManageLicences;

namespace RENBERA.PDFSignerPlus.Classes.ViewModelBOs.Globals {
    public static class Other {
        public static string LicenceTypeText(eLicenceType type) {
            switch (type) {
                case eLicenceType.None: return "[Neznámá]";
                case eLicenceType.PdfSignerPlus: return "Basic";
                case eLicenceType.PDFSignerPlusPro: return "Pro";
                case eLicenceType.DebugAll: return "Full Debug Vývoj";
                // Reached by integers cast to the enum that match none of its named members.
                default: return "[Neznámá]";
            }
        }
    }
}
