// Stand-in for servers that cannot be had here (qualified TSA, OCSP responder, CRL distribution point of a CA):
// runs PkiServer as its own process: PkiServer <port> [caPfx caPass], until killed.
using System;
using System.IO;
using System.Threading;

namespace PkiServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 0;
            PkiServer server = args.Length > 2 ? PkiServer.Start(port, File.ReadAllBytes(args[1]), args[2]) : PkiServer.Start(port);
            Console.WriteLine("TSA:  " + server.TsaUrl);
            Console.WriteLine("OCSP: " + server.OcspUrl);
            Console.WriteLine("CRL:  " + server.CrlUrl);
            Console.WriteLine("CA:   " + server.BaseUrl + "ca.cer");
            // Runs until the process is killed.
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
