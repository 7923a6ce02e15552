using System;
using System.IO;
using System.Threading.Tasks;

namespace RENBERA.Shared.Helpers;

public static class StreamHelper
{
    /// <summary>Zbytek streamu jako pole bajtu.</summary>
    public static byte[] ArrayFromStream(Stream stream)
    {
        using (var ms = new MemoryStream())
        {
            stream.CopyTo(ms);
            return ms.ToArray();
        }
    }

    public static void Fast_Copy(Stream source, Stream destination)
    {
        source.CopyTo(destination, 1024 * 1024);
    }
}

public static class AsyncHelper
{
    /// <summary>Synchronni cekani na async metodu bez deadlocku na UI SynchronizationContext.</summary>
    public static void RunSync(Func<Task> task)
    {
        Task.Run(task).GetAwaiter().GetResult();
    }
}
