using System;
using System.IO;
using System.Linq;
using System.Net.Mail;

namespace RENBERA.PDFSignerPlus.Utils
{
    /// <summary>
    /// E-mail uložený jako .eml k odeslání; hlavička X-Unsent otevře soubor v Outlooku jako rozepsanou zprávu
    /// </summary>
    public static class EmailAsEml
    {
        public static string GenerateForOnlyOutlook(string body, string subject, string from, string to, params (string path, string name)[] attachments)
        {
            // A fresh Guid folder per call, so the pickup directory holds only this one message.
            string folder = Path.Combine(Path.GetTempPath(), "PdfSigner_Eml", Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);

            // Disposing the message also releases the attachment files it opened.
            using (MailMessage message = new MailMessage(from, to, subject, body))
            {
                message.Headers.Add("X-Unsent", "1");
                foreach ((string path, string name) in attachments)
                {
                    message.Attachments.Add(new Attachment(path) { Name = name });
                }

                using (SmtpClient client = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = folder })
                {
                    client.Send(message);
                }
            }

            // Single throws unless exactly one .eml file is present; the unique folder keeps it to
            // one.
            return Directory.GetFiles(folder, "*.eml").Single();
        }
    }
}
