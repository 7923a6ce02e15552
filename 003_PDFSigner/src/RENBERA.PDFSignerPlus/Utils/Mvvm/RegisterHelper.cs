using System;
using RENBERA.PDFSignerPlus.UtilsMvvm;

namespace RENBERA.PDFSignerPlus.Utils.Mvvm
{
    public static class RegisterHelper
    {
        /// <summary>
        /// Předá zprávu handleru jen když je určena tokenu příjemce
        /// </summary>
        public static void Filter<TRecipient, T>(Guid tokenId, TRecipient recipient, TokenMessage<T> message, Action<TRecipient, TokenMessage<T>> handler)
        {
            if (message.TokenId == tokenId)
                handler(recipient, message);
        }
    }
}
