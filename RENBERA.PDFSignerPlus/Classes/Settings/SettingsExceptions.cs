using System;

namespace RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings
{
    /// <summary>
    /// Raised when the profile configuration cannot be processed; the second overload keeps the
    /// original cause.
    /// </summary>
    public class ProfileSettingsException : Exception
    {
        public ProfileSettingsException(string message) : base(message) { }
        public ProfileSettingsException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Společné rozhraní VO profilů všech typů
    /// </summary>
    public interface IProfileVO
    {
    }
}

namespace RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings
{
    /// <summary>
    /// Raised by TSPSettings.LoadSettings when the TSP file exists but gives no usable settings.
    /// </summary>
    public class TSPSettingsException : Exception
    {
        public TSPSettingsException(string message) : base(message) { }
        public TSPSettingsException(string message, Exception inner) : base(message, inner) { }
    }
}

namespace RENBERA.PDFSignerPlus.Classes.GlobalSettings
{
    public class GlobalSettingsException : Exception
    {
        public GlobalSettingsException(string message) : base(message) { }
        public GlobalSettingsException(string message, Exception inner) : base(message, inner) { }
    }
}
