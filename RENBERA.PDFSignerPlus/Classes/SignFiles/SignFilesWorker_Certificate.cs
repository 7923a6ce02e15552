/*
 * Carries the two certificate forms a run can sign with: the old-API one that PAdES uses and the
 * new-API one that the other profile types use.
 */
using RENBERA.Signing;

namespace RENBERA.PDFSignerPlus.Classes.SignFiles;

public class SignFilesWorker_Certificate
{
    public OldAPI_Certificate? Cert;
    public NewAPI_Certificate? NapiCert;

    public bool HasCert { get { return NapiCert != NewAPI_Certificate.Null || Cert != OldAPI_Certificate.Null; } }

    public SignFilesWorker_Certificate(OldAPI_Certificate? cert, NewAPI_Certificate? napiCert)
    {
        Cert = cert;
        NapiCert = napiCert;
    }
}
