// Stand-in for SecureBlackbox (not available here): new-API MessageTimestamper - time-stamps a hash (or data) through the
// "virtual TSA" protocol; the raw TSA response stays in Config("TimestampResponse").
using System;

namespace nsoftware.SecureBlackbox
{
    public class MessageTimestamper : SignerBase<MessageTimestamperNotificationEventArgs>
    {
        public byte[] InputBytes { get; set; }
        public bool InputIsHash { get; set; }
        public bool Detached { get; set; }
        public MessageTimestamperTimestampFormats TimestampFormat { get; set; }

        public event EventHandler<MessageTimestamperErrorEventArgs> OnError;

        public MessageTimestamper() : base((id, param) => new MessageTimestamperNotificationEventArgs(id, param))
        {
        }

        public void Timestamp()
        {
            try
            {
                RequestTimestamp(InputBytes ?? ReadInput(), InputIsHash);
            }
            catch (SecureBlackboxException ex)
            {
                OnError?.Invoke(this, new MessageTimestamperErrorEventArgs(ex.Code, ex.Message));
                throw;
            }
        }
    }
}
