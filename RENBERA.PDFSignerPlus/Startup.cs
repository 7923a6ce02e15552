using RENBERA.PDFSignerPlus.Classes;
using RENBERA.PDFSignerPlus.Classes.GlobalSettings;
using RENBERA.PDFSignerPlus.Classes.ManageLicences;
using RENBERA.PDFSignerPlus.Classes.Settings;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings;
using RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.Signing;
using System;
using System.Runtime.InteropServices;

namespace RENBERA.PDFSignerPlus
{
    /// <summary>
    /// Start programu: okno (bez argumentu nebo se seznamem souboru k podpisu), "sign" (podpis z prikazove radky)
    /// a "archService" (jeden beh archivace). Rezimy sign a archService nesahaji na zadny typ WPF (bezi i bez Windows).
    /// </summary>
    public static partial class Startup
    {
        const int ATTACH_PARENT_PROCESS = -1;

        [DllImport("kernel32.dll")]
        static extern bool AttachConsole(int processId);

        [STAThread]
        public static int Main(string[] args)
        {
            SB_Utils.SB_Init();
            SimpleInjectorConfiguration.Init();

            // ArgumentsParser ceka celou prikazovou radku (args[0] = program)
            var parser = new ArgumentsParser();
            parser.Parse(Environment.GetCommandLineArgs());

            // Any of these conditions means console mode; Options != null is the sign command.
            if (parser.HasParseFail || parser.ShowHelp || parser.Options != null)
            {
                // WinExe nema konzoli, vypisuje se do konzole rodice
                if (OperatingSystem.IsWindows())
                    AttachConsole(ATTACH_PARENT_PROCESS);

                // Checked first, because after a parse failure neither help nor Options are used.
                // The exit code is 1.
                if (parser.HasParseFail)
                {
                    System.Console.Error.WriteLine(string.Join(Environment.NewLine, parser.Errors));
                    return 1;
                }
                if (parser.ShowHelp)
                {
                    System.Console.WriteLine(parser.HelpText);
                    return 0;
                }
                // Exit code 0 on success, 1 when the licence check or signing fails.
                return RunSign(parser.Options);
            }

            // The archive run is reached only without parse errors, help or sign options.
            if (parser.IsArchService)
                return RunArchService();

            // Plain file paths as arguments count as a drag and drop start. The window receives
            // that list for signing.
            if (parser.IsPureListFiles)
                ShareSettings.AppStartBy_DragAndDrop = true;
            StartWindow(parser.PureListFiles);
            return 0;
        }

        static int RunSign(ArgsOptions options)
        {
            if (!options.Check_HasValidLicence())
            {
                System.Console.Error.WriteLine("Licence for console signing is not valid (-l).");
                return 1;
            }
            return SignWithSettings(options);
        }

        /// <summary>
        /// Podpis prikazu sign za kontrolou licence -l: nacte nastaveni a podepise soubor, vraci exit code
        /// </summary>
        internal static int SignWithSettings(ArgsOptions options)
        {
            try
            {
                // Settings are loaded first; the profile steps below work on what was loaded.
                LoadSettings();
                SettingsManager.AddDefaultProfileIfNotExist();
                var licenceManager = SimpleInjectorConfiguration.GetInstance<ILicenceManager>();
                var info = licenceManager.Get_ValidityInfo();
                // Pro profiles are added only for a PdfSignerPlus licence or a trial.
                if (info.IsLicenceType(eLicenceType.PdfSignerPlus) || info.IsTrial)
                    SettingsManager.AddProProfilesIfAnyExist();

                // A certificate file takes precedence; the fingerprint is used only when CertFile
                // is null or empty.
                if (!string.IsNullOrEmpty(options.CertFile))
                    Console.SignFile.Sign(options.FileName, options.CertFile, options.CertFilePass, true, options.ProfileName);
                else
                    Console.SignFile.Sign(options.FileName, options.CertFingerprint, true, options.ProfileName);
            }
            catch (Exception ex)
            {
                LogGlobal.Get().LogError("Console sign \"" + options.FileName + "\"", ex);
                // Only one level of InnerException goes to stderr; the full exception is in the
                // global log.
                System.Console.Error.WriteLine(ex.InnerException == null ? ex.Message : ex.Message + ": " + ex.InnerException.Message);
                return 1;
            }

            System.Console.WriteLine("Signed: " + options.FileName);
            return 0;
        }

        /// <summary>
        /// Nastaveni se nacita jako v App.OnStartup: TSP, profily, globalni
        /// </summary>
        static void LoadSettings()
        {
            // Each settings file name must be set before its LoadSettings call.
            TSPSettings.Current.Set_FileNameForSave(TSPSettings.Get_Default_FileForSave());
            TSPSettings.Current.LoadSettings();
            ProfileSettings.Current.Set_FileNameForSave(ProfileSettings.Get_Default_FileForSave());
            ProfileSettings.Current.LoadSettings();
            GlobalSettings.Current.Set_FileNameForSave(GlobalSettings.Get_Default_FileForSave());
            GlobalSettings.Current.LoadSettings();
        }

        internal static int RunArchService()
        {
            // jeden beh archivace pod mutexem sluzby; drzi-li ho jiny proces (beh nebo zruseni souboru z okna), nic nedela
            using (var mutex = new System.Threading.Mutex(false, Classes.LTService.LTService.MutexName_LTService))
            {
                bool owned;
                // WaitOne(0) does not block: it either takes the mutex at once or reports that
                // another holder has it.
                try { owned = mutex.WaitOne(0, false); }
                catch (System.Threading.AbandonedMutexException) { owned = true; }
                if (!owned)
                {
                    System.Console.Error.WriteLine("Archivation is already running.");
                    // Exit codes: 2 means another run holds the mutex, 1 a failure, 0 success.
                    return 2;
                }

                try
                {
                    LoadSettings();
                    new Classes.LTService.LTService().Run();
                }
                catch (Exception ex)
                {
                    LogServiceLT.Get().LogError("archService", ex);
                    System.Console.Error.WriteLine(ex.Message);
                    return 1;
                }
                finally
                {
                    // Reached only after ownership was taken. ReleaseMutex from a non-owning
                    // thread would throw.
                    mutex.ReleaseMutex();
                }
            }
            return 0;
        }

        /// <summary>
        /// Okno aplikace (splash, App) ve vlastni metode, aby se typy WPF nacitaly jen tam; telo je v Startup.Window.cs.
        /// </summary>
        static partial void StartWindow(string[] filesForSign);

        /// <summary>
        /// Okamzite ukonceni procesu (z UI vlakna po fatalni chybe nebo po spusteni instalatoru nove verze)
        /// </summary>
        public static void ExitImmediately(int exitCode)
        {
            // Shutdown flushes and closes the appenders. Environment.Exit does not wait for them,
            // so this line could otherwise be lost.
            LogGlobal.Get().LogInfo("Exit immediately, code " + exitCode);
            log4net.LogManager.Shutdown();
            Environment.Exit(exitCode);
        }
    }
}
