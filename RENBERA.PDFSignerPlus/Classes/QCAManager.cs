/*
 * Keeps one process-wide set of CA certificates read from an XML source: Reload parses each
 * certificate, computes its SHA-256 fingerprint, drops repeats and stores the rest both as an
 * array and as a fingerprint-keyed dictionary. The getters hand out these stored collections
 * directly. Nothing is loaded until Reload is called, so before that every getter returns an empty
 * result.
 */
using RENBERA.PDFSignerPlus.Properties;
using RENBERA.Signing.Tools;
using SBX509;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace RENBERA.PDFSignerPlus.Classes;

public class QCAManager
{
    public static QCAManager Get_Default()
    {
        return _manager;
    }

    public QCACert[] Get_QCACerts()
    {
        return _QCAcerts;
    }

    public IEnumerable<string> Get_FingerPrintsSHA256()
    {
        return _QCAHash256_Lookup.Keys;
    }

    public IEnumerable<TName> Get_Subjects() {
        return this._QCAcerts.Select(x => x.SubjectName);
    }



    public void Reload(string xmlFileName) {
        using (var xmlFileStream = new FileStream(xmlFileName, FileMode.Open, FileAccess.Read)) {
            Reload(xmlFileStream);
        }
    }

    /// <summary>
    /// Reloads are serialized by a static lock; the new array and dictionary are built in locals
    /// and assigned only at the end, so an exception during loading keeps the previous set.
    /// </summary>
    public void Reload(Stream xmlFileStream)
    {
        lock (_managerLock)
        {
            var qCertLoader = new QCertLoader();
            List<byte[]> certs = qCertLoader.GetCACertificates(xmlFileStream);
            var qCerts = new List<QCACert>(certs.Count);

            var disctionary = new Dictionary<string, QCACert>(certs.Count, StringComparer.Ordinal);
            foreach (var c in certs) {
                var tempCert = CertHelper.LoadCert(c);
                var sha256Fingerprint = CertHelper.GetSHA256Fingerprint(tempCert);
                // The first certificate with a given fingerprint is kept; later copies are
                // discarded.
                if (disctionary.ContainsKey(sha256Fingerprint) ) { //duplicit
                    tempCert.Dispose();
                    continue;
                }
                
                var qCert = new QCACert(certBinary: c, sha256Fingerprint: sha256Fingerprint, tempCert.SubjectName);
                qCerts.Add(qCert);
                disctionary.Add(sha256Fingerprint, qCert);
                tempCert.Dispose();
            }
            _QCAcerts = qCerts.ToArray();
            _QCAHash256_Lookup = disctionary;
        }
    }

    private QCACert[] _QCAcerts = Array.Empty<QCACert>();
    private Dictionary<string, QCACert> _QCAHash256_Lookup = new ();

    private static QCAManager _manager = new QCAManager();
    private static object _managerLock = new object();

}



public class QCACert
{
    public byte[] CertBinary { get; private set; }
    public string SHA256FingerPrint { get; private set; }

    public TName SubjectName { get; private set; }

    /// <summary>
    /// Parses the stored bytes through CertHelper.LoadCert on each call.
    /// </summary>
    public TElX509Certificate GetLoadCert() {
        return CertHelper.LoadCert(CertBinary);
    }

    public QCACert(byte[] certBinary, string sha256Fingerprint, TName subjectName) {
        CertBinary = certBinary;
        SHA256FingerPrint = sha256Fingerprint;
        SubjectName = subjectName;
    }

    
}
