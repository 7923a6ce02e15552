using System;

namespace RENBERA.PDFSignerPlus.UtilsMvvm
{
    /// <summary>
    /// Zpráva messengeru určená view modelu s daným MessageTokenId
    /// </summary>
    public class TokenMessage<T>
    {
        public Guid TokenId { get; }
        public T Content { get; }

        public TokenMessage(Guid tokenId, T content)
        {
            TokenId = tokenId;
            Content = content;
        }
    }
}
