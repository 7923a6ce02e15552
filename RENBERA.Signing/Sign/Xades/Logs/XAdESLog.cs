/*
 * Log for XAdES signing that sets the base log's default event title and its title prefix.
 */
using RENBERA.Signing.Logs;

namespace RENBERA.Signing.Sign.Xades.Logs
{
    public class XAdESLog : BaseLog
    {
        public XAdESLog() : base()
        {
            this._eventTitleDefault = "General";
            this._eventTitlePrefix = "XAdES - ";
        }

    }
}
