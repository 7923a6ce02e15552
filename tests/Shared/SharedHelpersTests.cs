using System;
using System.IO;
using System.Linq;
using RENBERA.Shared.Helpers;
using Xunit;

namespace RENBERA.Tests.Shared;

/// <summary>
/// Each test builds its own temporary files and removes them itself, so the tests share no state.
/// </summary>
public class SharedHelpersTests
{
    enum eA { X, Y }

    [Fact]
    public void TypeMapper_MapsBothWays_AndRejectsDuplicates()
    {
        var map = new TypeMapper<eA, string>();
        map.Add(eA.X, "x");
        map.Add(eA.Y, "y");

        Assert.Equal("y", map[eA.Y]);
        Assert.Equal(eA.X, map["x"]);
        Assert.Equal(eA.Y, map.get_MapByValue("y"));
        // Key X is already mapped and the next assert reuses value "x" with a new key, so
        // uniqueness is enforced in both directions.
        Assert.Throws<ArgumentException>(() => map.Add(eA.X, "z"));
        Assert.Throws<ArgumentException>(() => map.Add((eA)5, "x"));
        Assert.Equal("y", map.MapByKey(eA.Y)); // neuspesny Add nic nezmenil
    }

    [Fact]
    public void FindNotExist_FileName_PicksFreeName()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        string file = Path.Combine(dir, "a.pdf");
        Assert.Equal(file, FileHelper.FindNotExist_FileName(file));

        File.WriteAllText(file, "");
        File.WriteAllText(Path.Combine(dir, "a (1).pdf"), "");
        // Suffixes count up from (1) and skip taken names: a.pdf and "a (1).pdf" exist, so "a
        // (2).pdf" is returned.
        Assert.Equal(Path.Combine(dir, "a (2).pdf"), FileHelper.FindNotExist_FileName(file));
        Directory.Delete(dir, true);
    }

    [Fact]
    public void Get_FilePath_AssemblyRoot_AcceptsBackslashPath()
    {
        string dir = Path.Combine(AppContext.BaseDirectory, "files");
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "sharedTest.db"), "");

        // The relative path uses a backslash separator and must still resolve under the assembly
        // base directory.
        Assert.True(File.Exists(FileHelper.Get_FilePath_AssemblyRoot(@"files\sharedTest.db")));
        File.Delete(Path.Combine(dir, "sharedTest.db"));
    }

    [Fact]
    public void CurrentDateTimeSequential_IsStrictlyIncreasing()
    {
        var seq = new CurrentDateTimeSequential();
        var times = Enumerable.Range(0, 1000).Select(_ => seq.GetCurrentUtc()).ToArray();

        // Consecutive results must differ by at least 1 ms, even when 1000 calls run faster than
        // the clock advances.
        Assert.All(times.Zip(times.Skip(1)), p => Assert.True((p.Second - p.First).TotalMilliseconds >= 1));
        Assert.Equal(DateTimeKind.Utc, times[0].Kind);
    }

    [Fact]
    public void Hex_RoundTrip_And_ByteArrayCompare()
    {
        byte[] data = { 0x00, 0xAB, 0x1F };
        Assert.Equal("00AB1F", Other.ToHex(data, string.Empty));
        Assert.Equal("00:AB:1F", data.ToHex(":"));
        // Parsing ignores spaces and letter case. The next two asserts cover a shorter array and
        // an array of the same length with a different last byte.
        Assert.Equal(0, Other.ByteArrayCompare(data, "00 ab 1f".FromHexToByteArray()));
        Assert.NotEqual(0, Other.ByteArrayCompare(data, "00AB".FromHexToByteArray()));
        Assert.NotEqual(0, Other.ByteArrayCompare(data, "00AB20".FromHexToByteArray()));
    }

    [Theory]
    [InlineData("abc", "abc")]
    [InlineData("50%_#1", "50#%#_##1")]
    public void EscapeTextForLike_EscapesWithHash(string text, string expected)
    {
        Assert.Equal(expected, Other.EscapeTextForLike(text));
    }
}
