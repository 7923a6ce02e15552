using System;
using System.Threading;
using System.Threading.Tasks;

namespace RENBERA.Shared.Utils;

/// <summary>Spousti praci na pozadi, nikdy dve najednou (behy jdou za sebou).
/// cancelPrevious: novy pozadavek zrusi predchozi, ktery jeste nezacal / dostane zruseny token.</summary>
public class BasicTaskService
{
    private readonly bool _cancelPrevious;
    private readonly object _lock = new object();
    private CancellationTokenSource _cts;
    private Task _last = Task.CompletedTask;

    public BasicTaskService(bool cancelPrevious)
    {
        _cancelPrevious = cancelPrevious;
    }

    public void Run<T>(Action<Exception> onError, Action<T, CancellationToken> action, T state)
    {
        lock (_lock)
        {
            if (_cancelPrevious)
                _cts?.Cancel();
            var cts = _cts = new CancellationTokenSource();
            _last = _last.ContinueWith(_ =>
            {
                if (cts.IsCancellationRequested)
                    return;
                try
                {
                    action(state, cts.Token);
                }
                catch (Exception ex)
                {
                    onError(ex);
                }
            }, TaskScheduler.Default);
        }
    }
}
