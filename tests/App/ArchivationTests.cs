using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security;
using System.Text;
using System.Threading;
using RENBERA.PDFSignerPlus.Classes;
using RENBERA.PDFSignerPlus.Classes.LTService;
using RENBERA.PDFSignerPlus.Classes.Other;
using RENBERA.PDFSignerPlus.Classes.Settings;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings;
using RENBERA.PDFSignerPlus.Classes.Tools;
using RENBERA.SQLiteDatabase.Layer;
using RENBERA.SQLiteDatabase.Layer.BO;
using RENBERA.SQLiteDatabase.Layer.VO.ArchivationTasks;
using RENBERA.Tests.Signing;
using Xunit;
using Profiles = RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.ProfileSettings;
using TSPs = RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings.TSPSettings;

namespace RENBERA.Tests.App;

/// <summary>Dlouhodobá archivace: běh archService nad úlohami v SQLite, seznam úloh, log, plánovaná úloha.</summary>
[Collection("AppSettings")]
public class ArchivationTests : IDisposable
{
    // ExternalCurrentDatetime čte RENBERA_TIME_URL jednou za proces
    static readonly TimeServer _time = new TimeServer();
    /// <summary>
    /// xUnit makes a new class instance per test, so each test gets its own PKI server and TSA URL,
    /// disposed in Dispose.
    /// </summary>
    readonly PkiServer.PkiServer _pki = PkiServer.PkiServer.Start();
    readonly string _dir = AppTestEnv.NewDir();
    readonly string _in, _out, _err, _pfx;
    readonly Guid _profileId;

    /// <summary>
    /// The time URL is read only once per process. So it is set before any instance exists, and all
    /// tests share one server, changing only its Offset.
    /// </summary>
    static ArchivationTests()
    {
        Environment.SetEnvironmentVariable("RENBERA_TIME_URL", _time.Url);
    }

    public ArchivationTests()
    {
        // The server is shared, so a shift left by an earlier test must be undone.
        _time.Offset = TimeSpan.Zero;
        // nastavení v souborech, ze kterých je načte archService (jak je uloží okno)
        TSPs.Current.Set_FileNameForSave(TSPs.Get_Default_FileForSave());
        TSPs.Current.LoadSettings();
        Profiles.Current.Set_FileNameForSave(Profiles.Get_Default_FileForSave());
        Profiles.Current.LoadSettings();
        SettingsManager.AddDefaultProfileIfNotExist();
        // The TSA URL changes with every test's PKI server, so it is written into the settings
        // files before archService reads them.
        TSPs.Current.GetTSP(TSPs.Current.DefaultTspId).TSPData.TSP_Url = _pki.TsaUrl;
        TSPs.Current.SaveSettings();
        var profile = Profiles.Current.PAdESManipulator.Get(SettingsManager.MapDefaultProfileTitle.MapByKey(ProfileHelper.ProfileType.PAdES_T));
        // Conversions are on so that letter.docx can come out as letter.pdf.
        profile.SignSettings.EnableConversionDocToPdf_BeforeSign = true;
        profile.SignSettings.EnableConversionPdfToPdf_BeforeSign = true;
        Profiles.Current.SaveSettings();
        _profileId = profile.ProfileId;

        foreach (string name in new[] { "in", "out", "err" })
            Directory.CreateDirectory(Path.Combine(_dir, name));
        (_in, _out, _err) = (Path.Combine(_dir, "in"), Path.Combine(_dir, "out"), Path.Combine(_dir, "err"));
        _pfx = Path.Combine(_dir, "signer.pfx");
        // The PFX password must match the "pass" that NewTask stores encrypted in the task.
        File.WriteAllBytes(_pfx, _pki.IssueSignerPfx("CN=Archiv Test", "pass"));
    }

    /// <summary>
    /// All tests share one database under AppTestEnv.Root, so tasks left active would be picked up
    /// by later runs.
    /// </summary>
    public void Dispose()
    {
        // úlohy ostatních testů se v dalších během nezpracovávají
        using (var db = SQLiteContextFactory.CreateWithTransact())
        {
            foreach (var task in ArchivationTaskBO.GetAll(db, db.Trans))
                ArchivationTaskBO.Set_Active(db, task.Id, false, db.Trans);
            db.Trans.Commit();
        }
        _pki.Dispose();
    }

    /// <summary>Úloha tak, jak ji zapíše okno úlohy (ArchivationLTEditTaskWindowBO.Save) po CreateNewATask.</summary>
    long NewTask(bool sign = true, bool documentTimestamp = true)
    {
        // SecureIt.EncryptString takes a SecureString, so the password is built one character at a
        // time.
        var pass = new SecureString();
        foreach (char c in "pass")
            pass.AppendChar(c);
        using var db = SQLiteContextFactory.CreateWithTransact();
        long id = ArchivationTaskBO.Insert(db, new ArchivationTaskVO
        {
            Title = "Archiv", IsActive = true, CreateDateUtc = DateTime.UtcNow, InputFolder = _in, OutputFolder = _out, ErrorFolder = _err,
            SignBeforeArchivation_Enable = sign, SignBeforeArchivation_ProfileId = _profileId.ToString(),
            SignBeforeArchivation_UseCertPath = true, SignBeforeArchivation_CertPath = _pfx, SignBeforeArchivation_CertPASS = SecureIt.EncryptString(pass),
            TSPId = TSPs.Current.DefaultTspId.ToString(), DocumentTimestamp_Enable = documentTimestamp,
        }, db.Trans);
        db.Trans.Commit();
        return id;
    }

    /// <summary>PDF podepsané s časovým razítkem (PAdES-T), nebo bez něj jako výchozím profilem (PAdES-B).</summary>
    static string SignedPdf(PkiServer.PkiServer pki, bool withTsp = true)
    {
        string pdf = PadesEnv.MakePdf((595, 842, 0));
        PadesEnv.Signer(PadesEnv.Settings(withTsp ? pki.TsaUrl : null)).Sign(pdf, PadesEnv.Cert(pki));
        return pdf;
    }

    static void MakeDocx(string file, string text)
    {
        // Only word/document.xml is written, with no content types or relationships. The test
        // relies on the converter finding the text there.
        using var zip = ZipFile.Open(file, ZipArchiveMode.Create);
        using var w = new StreamWriter(zip.CreateEntry("word/document.xml").Open());
        w.Write("<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body><w:p><w:r><w:t>"
            + text + "</w:t></w:r></w:p></w:body></w:document>");
    }

    static (string Name, eFileProcessingState State, eFileProcessingLogState[] Log)[] Files(long taskId)
    {
        using var db = SQLiteContextFactory.CreateWithTransact();
        // Sorted by file name so tests can compare fixed arrays. Log states come in creation
        // order, and rows of failed steps are left out.
        return FileProcessingBO.GetAll(db, taskId, db.Trans).OrderBy(x => x.OriginalFilename)
            .Select(f => (f.OriginalFilename, f.State, FileProcessingLogBO.GetAll_WithoutErrors(db, f.Id, db.Trans).OrderBy(x => x.CreateDateUtc).Select(x => x.State).ToArray()))
            .ToArray();
    }

    [Fact]
    public void ArchService_SignedUnsignedAndDocx_EachGoesThroughItsStepsToOutput()
    {
        // Four inputs: signed with a timestamp, signed without one, unsigned, and a Word file.
        File.Move(SignedPdf(_pki), Path.Combine(_in, "signed.pdf"));
        File.Move(SignedPdf(_pki, withTsp: false), Path.Combine(_in, "default.pdf"));
        File.Move(PadesEnv.MakePdf((595, 842, 0)), Path.Combine(_in, "unsigned.pdf"));
        MakeDocx(Path.Combine(_in, "letter.docx"), "Dopis k archivaci");
        long taskId = NewTask();

        // 1. běh: po časovém razítku čeká soubor ochrannou lhůtu, než dostane data pro ověření (OCSP/CRL)
        Assert.Equal(0, PDFSignerPlus.Startup.RunArchService());
        // Every file stops at TSPDone and has already been moved out of the input folder.
        Assert.All(Files(taskId), x => Assert.Equal(eFileProcessingState.TSPDone, x.State));
        Assert.Empty(Directory.GetFiles(_in));

        // 2. běh po lhůtě (čas ze serveru času o dva dny dál)
        _time.Offset = TimeSpan.FromDays(2);
        Assert.Equal(0, PDFSignerPlus.Startup.RunArchService());
        // Every file logs all eight states in this order, the already signed PDFs included.
        var all = new[] { eFileProcessingLogState.Started, eFileProcessingLogState.ConvertedToPdf, eFileProcessingLogState.SigningDone, eFileProcessingLogState.Validation,
            eFileProcessingLogState.TSPDone, eFileProcessingLogState.OcspCrlDone, eFileProcessingLogState.TimestampDone, eFileProcessingLogState.Done };
        var files = Files(taskId);
        Assert.Equal(new[] { ("default.pdf", eFileProcessingState.Done), ("letter.docx", eFileProcessingState.Done), ("signed.pdf", eFileProcessingState.Done), ("unsigned.pdf", eFileProcessingState.Done) },
            files.Select(x => (x.Name, x.State)));
        Assert.All(files, x => Assert.Equal(all, x.Log));

        // The Word file leaves as letter.pdf. Order makes the comparison independent of directory
        // listing order.
        Assert.Equal(new[] { "default.pdf", "letter.pdf", "signed.pdf", "unsigned.pdf" }, Directory.GetFiles(_out).Select(Path.GetFileName).Order());
        // původní a archivní podpis, razítko z kroku TSP a archivační razítko (PAdES-LTA), všechny platné;
        // podpis bez vlastního razítka (PAdES-B) kryje razítko dokumentu z kroku TSP
        Assert.Equal(4, PadesEnv.Read(Path.Combine(_out, "signed.pdf")).Length);
        Assert.Equal(4, PadesEnv.Read(Path.Combine(_out, "default.pdf")).Length);
        foreach (string file in Directory.GetFiles(_out))
            Assert.True(PadesEnv.Read(file) is var sigs && sigs.All(x => x.Valid) && sigs[^1].DocTs, file);
        Assert.True(PadesEnv.HasText(Path.Combine(_out, "letter.pdf"), "Dopis k archivaci"));
    }

    /// <summary>
    /// A Mutex belongs to the thread that acquired it, and that thread can acquire it again without
    /// waiting. A new thread makes the run depend on the mutex really being free.
    /// </summary>
    static T InOtherThread<T>(Func<T> run)
    {
        T result = default;
        var thread = new Thread(() => result = run());
        thread.Start();
        thread.Join();
        return result;
    }

    long FileId(long taskId, string name)
    {
        using var db = SQLiteContextFactory.CreateWithTransact();
        return FileProcessingBO.GetAll(db, taskId, db.Trans).Single(x => x.OriginalFilename == name).Id;
    }

    [Fact]
    public void BrokenPdf_GoesToErrorFolderWithItsError_PassGoesOn_SecondArchServiceDoesNothing()
    {
        // Not a readable PDF. Its failed log row carries SigningDone.
        File.WriteAllText(Path.Combine(_in, "broken.pdf"), "%PDF-1.4 broken");
        File.Move(SignedPdf(_pki), Path.Combine(_in, "signed.pdf"));
        // jeden podpis porušený, druhý platný: neprojde kontrolou podpisů
        string halfValid = SignedPdf(_pki);
        // Corrupts the first signature, then signs again, so one signature is broken and one is
        // valid. This fails at Validation.
        PadesEnv.ChangeByte(halfValid);
        PadesEnv.Signer(PadesEnv.Settings(_pki.TsaUrl)).Sign(halfValid, PadesEnv.Cert(_pki));
        File.Move(halfValid, Path.Combine(_in, "half-valid.pdf"));
        long taskId = NewTask(documentTimestamp: false);

        // běží-li archivace (drží mutex), druhý archService skončí a soubory nechá být
        using (var held = new ManualResetEventSlim())
        using (var release = new ManualResetEventSlim())
        {
            // ReleaseMutex must be called on the acquiring thread, so the mutex is taken and
            // released inside this thread while the test waits on held.
            var running = new Thread(() =>
            {
                using var mutex = new Mutex(false, LTService.MutexName_LTService);
                mutex.WaitOne();
                held.Set();
                release.Wait();
                mutex.ReleaseMutex();
            });
            running.Start();
            held.Wait();
            // Exit code 2 while another run holds the mutex. All three files stay in the input
            // folder.
            Assert.Equal(2, PDFSignerPlus.Startup.RunArchService());
            release.Set();
            running.Join();
        }
        Assert.Equal(3, Directory.GetFiles(_in).Length);

        // Server time is not moved here, so signed.pdf stays waiting at TSPDone.
        Assert.Equal(0, PDFSignerPlus.Startup.RunArchService());
        Assert.Equal(new[] { ("broken.pdf", eFileProcessingState.Error), ("half-valid.pdf", eFileProcessingState.Error), ("signed.pdf", eFileProcessingState.TSPDone) }, Files(taskId).Select(x => (x.Name, x.State)));
        Assert.Equal(new[] { "broken.pdf", "half-valid.pdf" }, Directory.GetFiles(_err).Select(Path.GetFileName).Order());
        using (var db = SQLiteContextFactory.CreateWithTransact())
        {
            var error = FileProcessingLogBO.GetAll(db, db.Trans).Single(x => x.FileProcessingId == FileId(taskId, "broken.pdf") && !x.WasSuccessfull);
            Assert.Equal(eFileProcessingLogState.SigningDone, error.State);
            Assert.False(string.IsNullOrEmpty(error.ErrorMessage));
            Assert.Equal(eFileProcessingLogState.Validation, FileProcessingLogBO.GetAll(db, db.Trans).Single(x => x.FileProcessingId == FileId(taskId, "half-valid.pdf") && !x.WasSuccessfull).State);
        }

        // příkaz z README (proces bez WPF): čekající soubor zůstává, jak je
        var (code, text) = StartupTests.RunAsReadme("archService");
        Assert.True(code == 0, text);
        Assert.Equal(eFileProcessingState.TSPDone, Files(taskId).Single(x => x.Name == "signed.pdf").State);
    }

    [Fact]
    public void FreshStart_ProfileUsedByTask_CantBeDeleted()
    {
        NewTask();
        // nový start programu: databázi ještě nic neotevřelo
        foreach (string field in new[] { "_defaultDBFile", "_connection" })
            typeof(SQLiteContextFactory).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        // With the private static fields cleared by reflection, CanProfileDelete is the first to
        // open the database, as after a program start.
        Assert.False(SettingsManager.CanProfileDelete(_profileId));
    }

    [Fact]
    public void TaskList_CancelFile_StaysCanceled_ThenTaskIsDoneAndOldRowsPurged()
    {
        File.Move(SignedPdf(_pki), Path.Combine(_in, "signed.pdf"));
        long taskId = NewTask(sign: false, documentTimestamp: false);
        // Taken before the run so that a filter starting a second earlier covers all its log rows.
        DateTime start = DateTime.UtcNow;
        Assert.Equal(0, PDFSignerPlus.Startup.RunArchService());
        long fileId = FileId(taskId, "signed.pdf");

        using (var db = SQLiteContextFactory.CreateWithTransact())
        {
            // seznam úloh: soubor se zpracovává, úlohu nelze smazat; log: filtr podle data a stránka o jednom řádku
            Assert.False(FileProcessingBO.AreAllProcessingFilesDone(db, taskId, db.Trans));
            Assert.Equal(3, FileProcessingLogBO.Get_ForGridCount(db, start.AddSeconds(-1), DateTime.UtcNow.AddDays(1), taskId, null, "signed", null, false, false, null, false, false, db.Trans));
            Assert.Equal(0, FileProcessingLogBO.Get_ForGridCount(db, DateTime.UtcNow.AddSeconds(1), null, taskId, null, null, null, false, false, null, false, false, db.Trans));
            Assert.Single(FileProcessingLogBO.Get_GroupedForGrid(db, null, null, taskId, null, null, null, false, false, null, false, false, null, null, 1, null, db.Trans));
        }

        // mutex služby má otevřený i jiný běh; zrušení ho uvolní, běh v jiném vlákně ho dostane
        using var waiting = new Mutex(false, LTService.MutexName_LTService);
        // Cancelling moves the file to the error folder.
        Assert.True(LTService.CancelFile(fileId));
        Assert.Equal(new[] { "signed.pdf" }, Directory.GetFiles(_err).Select(Path.GetFileName));
        Assert.Equal(0, InOtherThread(PDFSignerPlus.Startup.RunArchService));
        var file = Files(taskId).Single();
        Assert.Equal(eFileProcessingState.Canceled, file.State);
        Assert.Equal(eFileProcessingLogState.Canceled, file.Log[^1]);

        using (var db = SQLiteContextFactory.CreateWithTransact())
        {
            Assert.True(FileProcessingBO.AreAllProcessingFilesDone(db, taskId, db.Trans));
            // A cancel is not logged as a failed step.
            Assert.DoesNotContain(FileProcessingLogBO.GetAll(db, db.Trans), x => x.FileProcessingId == fileId && !x.WasSuccessfull);
        }

        // smazání starých dokončených řádků (i zrušených) a zmenšení databáze
        Assert.True(LTService.DeleteOldDoneArchivation(TimeSpan.FromDays(1)));
        // The row finished moments ago, so a one-day age limit keeps it.
        Assert.Single(Files(taskId));
        // With age zero the row is removed. This runs on a fresh thread, like the archService run
        // above.
        Assert.True(InOtherThread(() => LTService.DeleteOldDoneArchivation(TimeSpan.Zero)));
        Assert.Empty(Files(taskId));
    }

    [Fact]
    public void Scheduler_CreateReadDisableEnableChangeIntervalDelete()
    {
        var manager = WinSchedulerManager.Current;
        Assert.False(manager.ExistTask());
        Assert.Same(SchedulerTaskBasicInfo.NullObj, manager.GetTaskBasicInfo());

        manager.ScheduleArchivation(TimeSpan.FromMinutes(30), true);
        var info = manager.GetTaskBasicInfo();
        Assert.Equal((TimeSpan.FromMinutes(30), true), (info.Interval, info.Enabled));
        // Window runs from two seconds back to 31 minutes ahead: the 30-minute interval plus a
        // minute of slack.
        Assert.InRange(info.NextRunTime, DateTime.Now.AddSeconds(-2), DateTime.Now.AddMinutes(31));
        // In the test environment, the task definition lies in the only file of Root/schtasks.
        string stored = File.ReadAllText(Directory.GetFiles(Path.Combine(AppTestEnv.Root, "schtasks")).Single());
        Assert.Contains("RENBERA.PDFSignerPlus.exe</Command>", stored);
        Assert.Contains("<Arguments>archService</Arguments>", stored);

        manager.SetTaskEnable(false);
        Assert.False(manager.GetTaskBasicInfo().Enabled);
        manager.SetTaskEnable(true);
        Assert.True(manager.GetTaskBasicInfo().Enabled);

        // změna intervalu jako v okně plánovače: smazat a založit znovu
        manager.Delete();
        // 1 day 2 hours, i.e. 26 hours. The round trip must keep the days and the disabled flag.
        manager.ScheduleArchivation(new TimeSpan(1, 2, 0, 0), false);
        Assert.Equal((new TimeSpan(1, 2, 0, 0), false), (manager.GetTaskBasicInfo().Interval, manager.GetTaskBasicInfo().Enabled));

        manager.Delete();
        Assert.False(manager.ExistTask());
    }
}

/// <summary>Zdroj času pro ExternalCurrentDatetime (RENBERA_TIME_URL): odpověď HTTP s hlavičkou Date posunutou o Offset.</summary>
sealed class TimeServer
{
    /// <summary>
    /// Port 0 lets the OS pick a free port, which is read back for Url.
    /// </summary>
    readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
    public TimeSpan Offset;
    public readonly string Url;

    public TimeServer()
    {
        _listener.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)_listener.LocalEndpoint).Port}/";
        // Background thread, so the endless loop does not keep the test process alive.
        new Thread(Serve) { IsBackground = true }.Start();
    }

    void Serve()
    {
        try
        {
            while (true)
            {
                using var client = _listener.AcceptTcpClient();
                var stream = client.GetStream();
                // The request is read once and not parsed, so every request gets the same answer.
                stream.Read(new byte[8192]);
                // Date is in RFC 1123 form ("R"), shifted by Offset. Connection: close means each
                // request needs a new connection, taken by the next AcceptTcpClient.
                stream.Write(Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nDate: {DateTime.UtcNow.Add(Offset):R}\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
            }
        }
        catch (SocketException) { }
        catch (ObjectDisposedException) { }
    }
}
