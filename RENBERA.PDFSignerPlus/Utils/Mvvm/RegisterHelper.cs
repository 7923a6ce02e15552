using System;
using RENBERA.PDFSignerPlus.UtilsMvvm;

namespace RENBERA.PDFSignerPlus.Utils.Mvvm
{
    public static class RegisterHelper
    {
        /// <summary>
        /// Předá zprávu handleru jen když je určena tokenu příjemce (nebo je bez tokenu)
        /// </summary>
        public static void Filter<TRecipient, TMessage>(Guid tokenId, TRecipient recipient, TMessage message, Action<TRecipient, TMessage> handler)
            where TMessage : ITokenMessage
        {
            // Guid.Empty messages are broadcast to every recipient. Any other token reaches only
            // the recipient with that token.
            if (message.TokenId == tokenId || message.TokenId == Guid.Empty)
                handler(recipient, message);
        }
    }
}
