using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

namespace RENBERA.Tests.App;

/// <summary>
/// %LOCALAPPDATA% aplikace (nastavení, logy, datum instalace) se v testech přesměruje do dočasné složky
/// dřív, než ho kód poprvé použije; testy se sdílenými singletony nastavení běží v jedné kolekci.
/// </summary>
static class AppTestEnv
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "renbera-app-tests-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// Runs when the test assembly loads, before any test code. On Unix, .NET derives
    /// LocalApplicationData from XDG_DATA_HOME, so the app's data ends up under Root.
    /// </summary>
    [ModuleInitializer]
    internal static void Init()
    {
        Directory.CreateDirectory(Root);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
    }

    public static string NewDir()
    {
        string dir = Path.Combine(Root, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }
}

[CollectionDefinition("AppSettings", DisableParallelization = true)]
public class AppSettingsCollection { }
