/*
 * Carries the values read from the sign command line, and checks the licence value by trimming it
 * and requiring an exact ordinal match with a fixed string.
 */
using System;

namespace RENBERA.PDFSignerPlus.Classes;

internal class ArgsOptions {
    public string FileName { get; set; }
    public string CertFingerprint { get; set; }

    public string CertFile { get; set; }
    public string CertFilePass { get; set; }

    public string ProfileName { get; set; }

    public string LicencePass { get; set; }
    public bool Check_HasValidLicence() {
        var licencePass = LicencePass?.Trim();
        if (string.IsNullOrEmpty(licencePass)) {
            return false;
        }

        return string.CompareOrdinal(licencePass, "1955") == 0;
    }
}




public class FakeOptions {
    public FakeOptions() {

    }
}
