using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace RENBERA.Shared.Helpers;

/// <summary>Cteni a zapis konfiguraci (Newtonsoft.Json) do streamu, ktery patri volajicimu.</summary>
public class JsonHelper
{
    private readonly JsonSerializer _serializer;

    public JsonHelper(bool trace)
    {
        _serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            TraceWriter = trace ? new DiagnosticsTraceWriter() : null
        });
    }

    public void Serialize<T>(Stream stream, T data)
    {
        using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, leaveOpen: true))
        {
            _serializer.Serialize(writer, data);
        }
    }

    /// <summary>Pro prazdny soubor vraci null.</summary>
    public T Deserialize<T>(Stream stream)
    {
        using (var reader = new JsonTextReader(new StreamReader(stream, Encoding.UTF8, true, 4096, leaveOpen: true)))
        {
            return _serializer.Deserialize<T>(reader);
        }
    }
}
