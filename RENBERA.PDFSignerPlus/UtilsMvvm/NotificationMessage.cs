using System;

namespace RENBERA.PDFSignerPlus.UtilsMvvm
{
    /// <summary>
    /// Zpráva messengeru s tokenem příjemce (TokenMessage, NotificationMessage); Guid.Empty = pro všechny
    /// </summary>
    public interface ITokenMessage
    {
        Guid TokenId { get; }
    }

    /// <summary>
    /// Oznámení (text akce) view modelu s daným MessageTokenId, např. "CancelSigningFiles"
    /// </summary>
    public class NotificationMessage : ITokenMessage
    {
        /// <summary>
        /// Guid.Empty makes the message reach every recipient (see RegisterHelper.Filter).
        /// </summary>
        public Guid TokenId { get; }
        public string Notification { get; }

        public NotificationMessage(Guid tokenId, string notification)
        {
            TokenId = tokenId;
            Notification = notification;
        }
    }

    /// <summary>
    /// Oznámení s obsahem, např. ("Set", počet zpracovaných souborů)
    /// </summary>
    public class NotificationMessage<T> : NotificationMessage
    {
        public T Content { get; }

        /// <summary>
        /// Content comes before notification here, unlike the base constructor's argument order.
        /// </summary>
        public NotificationMessage(Guid tokenId, T content, string notification) : base(tokenId, notification)
        {
            Content = content;
        }
    }
}
