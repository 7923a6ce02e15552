using System;
using RENBERA.PDFSignerPlus;
using RENBERA.PDFSignerPlus.Classes;
using RENBERA.Signing;

/// <summary>
/// Háček startu (DOTNET_STARTUP_HOOKS) v procesu programu spuštěném jako v README: před Startup.Main připraví totéž co Main
/// a podepíše přes Startup.SignWithSettings, tj. za kontrolou licence -l; proces skončí s jeho exit code.
/// </summary>
internal static class StartupHook
{
    public static void Initialize()
    {
        SB_Utils.SB_Init();
        SimpleInjectorConfiguration.Init();
        var parser = new ArgumentsParser();
        parser.Parse(Environment.GetCommandLineArgs());
        Environment.Exit(Startup.SignWithSettings(parser.Options));
    }
}
