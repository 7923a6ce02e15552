using System;
using System.Linq;

namespace RENBERA.Shared.Helpers;

public static class Other
{
    /// <summary>Hex retezec (velka pismena), mezi bajty separator.</summary>
    public static string ToHex(this byte[] data, string separator = "")
    {
        return string.Join(separator, data.Select(b => b.ToString("X2")));
    }

    /// <summary>Hex retezec na pole bajtu; mezery, ':' a '-' se ignoruji.</summary>
    public static byte[] FromHexToByteArray(this string hex)
    {
        return Convert.FromHexString(new string(hex.Where(c => c != ' ' && c != ':' && c != '-').ToArray()));
    }

    /// <summary>Porovnani jako memcmp: 0 = shodne.</summary>
    public static int ByteArrayCompare(byte[] a, byte[] b)
    {
        return a.AsSpan().SequenceCompareTo(b);
    }

    /// <summary>Escapovani pro SQL LIKE ... ESCAPE '#'.</summary>
    public static string EscapeTextForLike(string text)
    {
        return text.Replace("#", "##").Replace("%", "#%").Replace("_", "#_");
    }

    /// <summary>Prvnich maxLength znaku (cely retezec, je-li kratsi).</summary>
    public static string Prefix(this string text, int maxLength)
    {
        return text == null || text.Length <= maxLength ? text : text.Substring(0, maxLength);
    }
}
