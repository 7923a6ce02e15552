using RENBERA.PDFSignerPlus.Utils;
using RENBERA.Shared.Tools.AppLogProxy;
using System;

namespace RENBERA.PDFSignerPlus.Classes.Tools.AppLogProxies;

/// <summary>
/// Logování do hlavního logu aplikace se skupinou (např. "MainView")
/// </summary>
public class AppGlobal : AppLogProxyBase, IAppLogProxy
{
    /// <summary>
    /// Taken once at construction and shared by all calls.
    /// </summary>
    private LogGlobal _logger;

    public AppGlobal(string group)
        : base(group)
    {
        _logger = LogGlobal.Get();
    }

    /// <summary>
    /// Every level prefixes the message with the group given to the constructor, for example
    /// "MainView".
    /// </summary>
    public void LogDebug(string message, Exception ex = null) => _logger.LogDebug(Get_MessageWithGroup(message), ex);
    public void LogInfo(string message, Exception ex = null) => _logger.LogInfo(Get_MessageWithGroup(message), ex);
    public void LogWarning(string message, Exception ex = null) => _logger.LogWarning(Get_MessageWithGroup(message), ex);
    public void LogError(string message, Exception ex = null) => _logger.LogError(Get_MessageWithGroup(message), ex);
    public void LogFatal(string message, Exception ex = null) => _logger.LogFatal(Get_MessageWithGroup(message), ex);
}
