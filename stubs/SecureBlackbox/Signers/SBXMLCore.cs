// Stand-in for SecureBlackbox (not available here): old-API XML document (SBXMLCore), handing on to System.Xml.XmlDocument.
using System;
using System.IO;
using System.Xml;

namespace SBXMLCore
{
    public class TElXMLDOMDocument : IDisposable
    {
        private readonly XmlDocument _doc = new XmlDocument { PreserveWhitespace = true };

        /// <summary>Načte XML; neplatné XML = výjimka.</summary>
        public void LoadFromStream(Stream stream)
        {
            _doc.Load(stream);
        }

        public void Dispose()
        {
        }
    }
}
