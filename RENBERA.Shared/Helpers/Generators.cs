using System;
using System.Collections.Generic;
using System.Linq;

namespace RENBERA.Shared.Helpers;

public static class SequenceGuid
{
    /// <summary>Casove razene GUID (verze 7).</summary>
    public static Guid Generate() => Guid.CreateVersion7();
}

public class RandString
{
    private readonly string _alphabet;
    private readonly Random _random;

    public RandString(string alphabet, int seed)
    {
        _alphabet = alphabet;
        _random = new Random(seed);
    }

    public string Generate(int length)
    {
        lock (_random)
        {
            return new string(Enumerable.Range(0, length).Select(_ => _alphabet[_random.Next(_alphabet.Length)]).ToArray());
        }
    }
}

public static class EnumHelper
{
    /// <summary>Nenulove hodnoty [Flags] enumu, ktere jsou nastavene ve flags.</summary>
    public static TEnum[] GetReasons<TEnum>(int flags) where TEnum : struct, Enum
    {
        return Enum.GetValues<TEnum>().Where(e => { long v = Convert.ToInt64(e); return v != 0 && (flags & v) == v; }).ToArray();
    }
}

/// <summary>Vraci jednu sdilenou instanci pro stejne retezce (uspora pameti ve velkych gridech).</summary>
public class StringReuse
{
    private readonly int _capacity;
    private readonly Dictionary<string, string> _cache = new Dictionary<string, string>();

    public StringReuse(int capacity)
    {
        _capacity = capacity;
    }

    public string GetReuse(string value)
    {
        if (value == null)
            return null;
        if (_cache.TryGetValue(value, out var cached))
            return cached;
        if (_cache.Count < _capacity)
            _cache.Add(value, value);
        return value;
    }
}
