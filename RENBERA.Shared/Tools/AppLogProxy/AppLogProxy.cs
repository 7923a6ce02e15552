using System;

namespace RENBERA.Shared.Tools.AppLogProxy;

/// <summary>Logovani bez zavislosti na loggerech aplikace.</summary>
public interface IAppLogProxy
{
    void LogDebug(string message, Exception ex = null);
    void LogInfo(string message, Exception ex = null);
    void LogWarning(string message, Exception ex = null);
    void LogError(string message, Exception ex = null);
    void LogFatal(string message, Exception ex = null);
}

public abstract class AppLogProxyBase
{
    private readonly string _group;

    protected AppLogProxyBase(string group)
    {
        _group = group;
    }

    protected string Get_MessageWithGroup(string message) => $"[{_group}] {message}";
}

/// <summary>Nic neloguje (vychozi logger, kdyz zadny neni predan).</summary>
public sealed class AppLogProxy_Empty : IAppLogProxy
{
    public static readonly IAppLogProxy Default = new AppLogProxy_Empty();

    public void LogDebug(string message, Exception ex = null) { }
    public void LogInfo(string message, Exception ex = null) { }
    public void LogWarning(string message, Exception ex = null) { }
    public void LogError(string message, Exception ex = null) { }
    public void LogFatal(string message, Exception ex = null) { }
}
