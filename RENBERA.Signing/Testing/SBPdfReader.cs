/*
 * Opens a PDF through SecureBlackbox and sends every temporary stream the library asks for to a
 * temp file that deletes itself. It then extracts the signed CMS message of the first signature as
 * a hex string. The hex result stays in a local variable, and any exception is rethrown unchanged.
 */
using RENBERA.Shared.Helpers;
using nsoftware.SecureBlackbox;
using System;
using System.IO;


namespace RENBERA.Signing.Testing
{
    public class SBPdfReader
    {
        public void Read(string filePath)
        {
            string cmsData = string.Empty;
            try
            {
                using (var document = new SBPDF.TElPDFDocument())
                {
                    
                    // ReadWrite access requires a writable file, while FileShare.Read lets other
                    // readers open it at the same time.
                    using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.ReadWrite, FileShare.Read, 32000, FileOptions.RandomAccess))
                    {
                        // set the stream where signature-related data will be temporarily stored while signing
                        document.OnCreateTemporaryStream += Document_OnCreateTemporaryStream;
                        // The same handler is attached to the underlying PDFFile as well, so
                        // temporary streams requested at that level also go to temp files.
                        document.PDFFile.OnCreateTemporaryStream += Document_OnCreateTemporaryStream;

                        // set decryption mode to partial (i.e. do not raise exceptions when a document is partially encrypted)
                        document.DecryptionMode = 2;
                        // Both handlers are attached before Open, so they are already in place
                        // while the document is being opened.
                        document.Open(fileStream);

                        // get the signature from the document
                        SBPDF.TElPDFSignature signature = document.get_Signatures(0);

                        // The handler cast inside this block throws InvalidCastException if the
                        // first signature uses a different handler type.
                        using (MemoryStream memStream = new MemoryStream())
                        {          
                            ((SBPAdES.TElPDFAdvancedPublicKeySecurityHandler)signature.Handler).CMS.get_Signatures(0).GetSignedCMSMessage().Save(memStream);

                            cmsData = memStream.ToArray().ToHex();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Creates a uniquely named file with Path.GetTempFileName. DeleteOnClose removes it from
        /// disk once the stream is closed, and freeOnClose is set to true on the way back to the
        /// library.
        /// </summary>
        private void Document_OnCreateTemporaryStream(object sender, ref Stream stream, ref bool freeOnClose)
        {
            stream = new FileStream(Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.None, 8000, FileOptions.DeleteOnClose | FileOptions.RandomAccess);
            freeOnClose = true;
        }
    }
}
