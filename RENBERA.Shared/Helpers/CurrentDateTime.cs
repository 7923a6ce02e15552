using System;
using System.Net.Http;
using RENBERA.Shared.Tools.AppLogProxy;

namespace RENBERA.Shared.Helpers;

/// <summary>UTC cas, ktery je (i mezi vlakny) ostre rostouci, alespon o 1 ms.</summary>
public class CurrentDateTimeSequential
{
    private readonly object _lock = new object();
    private DateTime _last = DateTime.MinValue;

    public DateTime GetCurrentUtc()
    {
        lock (_lock)
        {
            var now = DateTime.UtcNow;
            if (now < _last.AddMilliseconds(1))
                now = _last.AddMilliseconds(1);
            return _last = now;
        }
    }
}

/// <summary>Aktualni cas z hlavicky Date HTTP serveru z promenne prostredi RENBERA_TIME_URL (nezavisle na lokalnich
/// hodinach); bez ni nebo pri chybe lokalni cas.</summary>
public class ExternalCurrentDatetime
{
    private static readonly string Url = Environment.GetEnvironmentVariable("RENBERA_TIME_URL");
    private static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
    private readonly IAppLogProxy _log;

    public ExternalCurrentDatetime(IAppLogProxy log)
    {
        _log = log;
    }

    public DateTime Get_CurrentUtc()
    {
        if (string.IsNullOrEmpty(Url))
            return DateTime.UtcNow;
        try
        {
            using (var response = _client.Send(new HttpRequestMessage(HttpMethod.Head, Url)))
            {
                if (response.Headers.Date.HasValue)
                    return response.Headers.Date.Value.UtcDateTime;
            }
            _log.LogWarning($"Server {Url} nevratil hlavicku Date, pouzit lokalni cas");
        }
        catch (Exception ex)
        {
            _log.LogWarning($"Nepodarilo se ziskat cas ze serveru {Url}, pouzit lokalni cas", ex);
        }
        return DateTime.UtcNow;
    }
}
