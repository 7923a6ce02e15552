// Stand-in for SecureBlackbox (not available here): the EventArgs of the new-API signers and the time-stamper.
using System;

namespace nsoftware.SecureBlackbox
{
    public class SignerNotificationEventArgs : EventArgs
    {
        public string EventID { get; }
        public string EventParam { get; }

        public SignerNotificationEventArgs(string eventID, string eventParam)
        {
            EventID = eventID;
            EventParam = eventParam;
        }
    }

    public class SignerErrorEventArgs : EventArgs
    {
        public int ErrorCode { get; }
        public string Description { get; }

        public SignerErrorEventArgs(int errorCode, string description)
        {
            ErrorCode = errorCode;
            Description = description;
        }
    }

    public class CAdESSignerNotificationEventArgs : SignerNotificationEventArgs
    {
        public CAdESSignerNotificationEventArgs(string id, string param) : base(id, param) { }
    }

    public class XAdESSignerNotificationEventArgs : SignerNotificationEventArgs
    {
        public XAdESSignerNotificationEventArgs(string id, string param) : base(id, param) { }
    }

    public class ASiCSignerNotificationEventArgs : SignerNotificationEventArgs
    {
        public ASiCSignerNotificationEventArgs(string id, string param) : base(id, param) { }
    }

    public class MessageTimestamperNotificationEventArgs : SignerNotificationEventArgs
    {
        public MessageTimestamperNotificationEventArgs(string id, string param) : base(id, param) { }
    }

    public class ASiCSignerErrorEventArgs : SignerErrorEventArgs
    {
        public ASiCSignerErrorEventArgs(int code, string description) : base(code, description) { }
    }

    public class MessageTimestamperErrorEventArgs : SignerErrorEventArgs
    {
        public MessageTimestamperErrorEventArgs(int code, string description) : base(code, description) { }
    }
}
