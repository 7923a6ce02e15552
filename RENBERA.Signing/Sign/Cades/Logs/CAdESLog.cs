/*
 * Logger for CAdES signing that places "CAdES - " before every title and also implements
 * ICAdESLog.
 */
using RENBERA.Signing.Logs;

namespace RENBERA.Signing.Sign.Cades.Logs
{
	public class CAdESLog : BaseLog, ICAdESLog
    {
        public CAdESLog()
            : base()
		{
            _eventTitleDefault = "General";
            _eventTitlePrefix = "CAdES - ";
        }
    }
}
