namespace RENBERA.Signing.Logs
{
    /// <summary>Log CAdES podepisování (CAdESLog).</summary>
    public interface ICAdESLog : IBaseLog
    {
    }
}
