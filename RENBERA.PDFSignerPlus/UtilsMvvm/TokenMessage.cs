using System;

namespace RENBERA.PDFSignerPlus.UtilsMvvm
{
    /// <summary>
    /// Zpráva messengeru určená view modelu s daným MessageTokenId
    /// </summary>
    public class TokenMessage<T> : ITokenMessage
    {
        public Guid TokenId { get; }
        public T Content { get; }

        /// <summary>
        /// Pass the recipient's MessageTokenId; Guid.Empty reaches all recipients.
        /// </summary>
        public TokenMessage(Guid tokenId, T content)
        {
            TokenId = tokenId;
            Content = content;
        }

        /// <summary>
        /// Zpráva bez tokenu: dostanou ji všichni příjemci daného typu zprávy
        /// </summary>
        public TokenMessage(T content) : this(Guid.Empty, content)
        {
        }
    }
}
