using System;
using System.Collections.Generic;

namespace RENBERA.Shared.Helpers;

/// <summary>Obousmerne mapovani 1:1 (typicky enum na enum nebo konstantu).</summary>
public class TypeMapper<TKey, TValue>
{
    private readonly Dictionary<TKey, TValue> _byKey = new Dictionary<TKey, TValue>();
    private readonly Dictionary<TValue, TKey> _byValue = new Dictionary<TValue, TKey>();

    public void Add(TKey key, TValue value)
    {
        if (_byKey.ContainsKey(key) || _byValue.ContainsKey(value))
            throw new ArgumentException($"Duplicitni mapovani {key} <-> {value}");

        _byKey.Add(key, value);
        _byValue.Add(value, key);
    }

    public TValue MapByKey(TKey key) => _byKey[key];
    public TKey MapByValue(TValue value) => _byValue[value];

    // puvodni API (indexovana vlastnost), volane primo jmenem
    public TValue get_MapByKey(TKey key) => MapByKey(key);
    public TKey get_MapByValue(TValue value) => MapByValue(value);

    public TValue this[TKey key] => MapByKey(key);
    public TKey this[TValue value] => MapByValue(value);
}

/// <summary>Jednosmerne mapovani (vice klicu muze mit stejnou hodnotu).</summary>
public class TypeMapperOneWay<TKey, TValue>
{
    private readonly Dictionary<TKey, TValue> _byKey = new Dictionary<TKey, TValue>();

    public void Add(TKey key, TValue value) => _byKey.Add(key, value);

    public TValue MapByKey(TKey key) => _byKey[key];
    public TValue get_MapByKey(TKey key) => MapByKey(key);
    public TValue this[TKey key] => MapByKey(key);
}
