/*
 * Logger for ASiC signing whose titles carry the "ASIC - " prefix, so untitled messages appear as
 * "ASIC - General".
 */
using RENBERA.Signing.Logs;

namespace RENBERA.Signing.Sign.ASIC.Logs
{
	public class ASICLog : BaseLog
    {
        public ASICLog()
            : base()
        {
            _eventTitleDefault = "General";
            _eventTitlePrefix = "ASIC - ";
        }
    }
}
