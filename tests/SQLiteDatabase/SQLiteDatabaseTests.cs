using System;
using System.Globalization;
using System.IO;
using System.Linq;
using RENBERA.PDFSignerPlus.Classes.Other;
using RENBERA.SQLiteDatabase.Layer;
using RENBERA.SQLiteDatabase.Layer.BO;
using RENBERA.SQLiteDatabase.Layer.VO.ArchivationTasks;
using RENBERA.SQLiteDatabase.Layer.VO.FileProcessingLogVOs;
using RENBERA.SQLiteDatabase.Layer.VO.FileProcessingVOs;
using RENBERA.SQLiteDatabase.Properties;
using Xunit;

namespace RENBERA.Tests.SQLiteDatabase;

public class SQLiteDatabaseTests : IDisposable
{
    readonly string _dir = Path.Combine(Path.GetTempPath(), "renbera-db-" + Guid.NewGuid().ToString("N"));
    readonly string _file;
    readonly DBContext _db;
    readonly DateTime _t0 = new DateTime(2026, 3, 1, 10, 0, 0, DateTimeKind.Utc);

    public SQLiteDatabaseTests()
    {
        // jako aplikace: kopie prazdne sablony files\LTVCoreDB.db, pak skript Init
        _file = Path.Combine(_dir, "LTVCoreDB.db");
        Directory.CreateDirectory(_dir);
        File.Copy(Path.Combine(AppContext.BaseDirectory, "files", "LTVCoreDB.db"), _file);
        _db = new DBContext("Data Source=" + _file + ";Version=3;");
        _db.RunScript(Resource.Init);
    }

    public void Dispose()
    {
        _db.Dispose();
        Directory.Delete(_dir, true);
    }

    long NewTask() => ArchivationTaskBO.Insert(_db, new ArchivationTaskVO { Title = "Úloha", IsActive = true, InputFolder = "in", CreateDateUtc = _t0 });

    long NewFile(long taskId, string name, eFileProcessingState state, DateTime created) => FileProcessingBO.Insert(_db,
        new FileProcessingVO { ArchivationTaskId = taskId, OriginalFilename = name, State = state, LastDoneState = state, WasSuccessfull = true, CreateDateUtc = created });

    long NewLog(long fileId, eFileProcessingLogState state, bool ok, int minutes) => FileProcessingLogBO.Insert(_db,
        new FileProcessingLogVO { FileProcessingId = fileId, State = state, WasSuccessfull = ok, FileSize = 10, CreateDateUtc = _t0.AddMinutes(minutes) });

    [Fact]
    public void Init_SetsVersion1_AndMigrationChainAppliesOnVersion0()
    {
        Assert.Equal(1, DatabaseSettingsBO.Get(_db).Version);

        // SQLiteDBManipulator.CheckVersionAndUpdate: klice Migrace_<od>_<do> z ResourceSet, skript + Set_Version v transakci
        var keys = Resource.ResourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, true).Cast<System.Collections.DictionaryEntry>()
            .Select(x => (string)x.Key).Where(x => x.StartsWith("Migrace")).ToArray();
        Assert.Equal(new[] { "Migrace_0000_0001" }, keys);

        DatabaseSettingsBO.Set_Version(_db, 0);
        SQLiteDBManipulator.CheckVersionAndUpdate(_file);
        Assert.Equal(1, DatabaseSettingsBO.Get(_db).Version);
    }

    [Fact]
    public void ArchivationTask_InsertGetUpdateActivate()
    {
        long id = NewTask();
        var vo = ArchivationTaskBO.Get(_db, id);
        Assert.Equal(("Úloha", true, "in", _t0, DateTimeKind.Utc), (vo.Title, vo.IsActive, vo.InputFolder, vo.CreateDateUtc, vo.CreateDateUtc.Kind));

        vo.Title = "Jiná";
        vo.TSPId = Guid.Empty.ToString();
        ArchivationTaskBO.Update(_db, vo);
        ArchivationTaskBO.Set_Active(_db, id, false);

        vo = ArchivationTaskBO.GetAll(_db).Single();
        Assert.Equal(("Jiná", Guid.Empty.ToString(), false), (vo.Title, vo.TSPId, vo.IsActive));
    }

    [Fact]
    public void FileProcessing_NotDoneAndDoneRules_FollowState()
    {
        long task = NewTask();
        foreach (var state in new[] { eFileProcessingState.New, eFileProcessingState.Started, eFileProcessingState.Done, eFileProcessingState.Error, eFileProcessingState.Waiting })
            NewFile(task, state + ".pdf", state, _t0);

        Assert.Equal(new[] { "New.pdf", "Started.pdf" }, FileProcessingBO.GetAll_NotDone(_db, task).Select(x => x.OriginalFilename).OrderBy(x => x));
        Assert.False(FileProcessingBO.AreAllProcessingFilesDone(_db, task));

        foreach (var vo in FileProcessingBO.GetAll_NotDone(_db, task))
        {
            vo.State = vo.LastDoneState = eFileProcessingState.Done;
            FileProcessingBO.Update(_db, vo);
        }
        Assert.True(FileProcessingBO.AreAllProcessingFilesDone(_db, task));
        Assert.All(FileProcessingBO.GetAll_States(_db, FileProcessingBO.GetAll(_db, task).Select(x => x.Id).ToArray()),
            x => Assert.NotEqual(eFileProcessingState.Started, x.State));
    }

    [Fact]
    public void Grid_AllHistoryAndLatestPerFile_WithFilters()
    {
        long task = NewTask();
        long f1 = NewFile(task, "a_b.pdf", eFileProcessingState.ConvertedToPdf, _t0);
        long f2 = NewFile(task, "axb.pdf", eFileProcessingState.Started, _t0);
        NewLog(f1, eFileProcessingLogState.Started, true, 1);
        NewLog(f2, eFileProcessingLogState.Started, true, 2);
        long last = NewLog(f1, eFileProcessingLogState.ConvertedToPdf, false, 3);

        // LIKE s ESCAPE: '_' v nazvu neni zastupny znak
        var rows = FileProcessingLogBO.Get_ForGrid(_db, null, null, task, null, "a_b", null, true, true, null, true, true, null, null);
        Assert.Equal(new[] { (last, task) }, rows.Take(1).Select(x => (x.Id, x.ATaskId)));
        Assert.Equal(2, rows.Length);
        Assert.Equal(2, FileProcessingLogBO.Get_ForGridCount(_db, null, null, task, null, "a_b", null, true, true, null, true, true));
        // datum jako parametr DateTime proti ulozenemu textu
        Assert.Equal(2, FileProcessingLogBO.Get_ForGridCount(_db, _t0.AddSeconds(90), null, null, null, null, null, true, true, null, true, true));
        Assert.Equal(2, FileProcessingLogBO.Get_ForGrid(_db, null, null, null, null, null, null, true, true, null, true, true, null, 1).Length);

        var latest = FileProcessingLogBO.Get_GroupedForGrid(_db, null, null, null, null, null, null, true, true, null, true, true, null, null, null, null);
        Assert.Equal(new[] { eFileProcessingLogState.ConvertedToPdf, eFileProcessingLogState.Started }, latest.OrderBy(x => x.FileProcessingId).Select(x => x.State));
        Assert.Equal(1, FileProcessingLogBO.Get_GroupedForGridCount(_db, null, null, null, null, null, null, false, true, null, true, true, null, null));
    }

    [Fact]
    public void DeleteTask_WithChildren_AndPurgeSelectsOldFinishedFiles()
    {
        long task = NewTask();
        long oldDone = NewFile(task, "old.pdf", eFileProcessingState.Done, DateTime.UtcNow.AddDays(-40));
        NewFile(task, "oldNew.pdf", eFileProcessingState.New, DateTime.UtcNow.AddDays(-40));
        NewFile(task, "newDone.pdf", eFileProcessingState.Done, DateTime.UtcNow);
        NewLog(oldDone, eFileProcessingLogState.Done, true, 0);
        Assert.Equal(new[] { oldDone }, FileProcessingBO.GetAll_ForDelete(_db, TimeSpan.FromDays(30)).Select(x => x.Id));

        // ArchivationLTTaskListWindowBO.DeleteATask
        foreach (var item in FileProcessingBO.GetAll(_db, task))
        {
            FileProcessingLogBO.DeleteBy_FileProcessingId(_db, item.Id);
            FileProcessingBO.Delete(_db, item.Id);
        }
        ArchivationTaskBO.Delete(_db, task);

        Assert.Empty(FileProcessingLogBO.GetAll(_db));
        Assert.Empty(FileProcessingBO.GetAll(_db));
        Assert.Empty(ArchivationTaskBO.GetAll(_db));
    }

    [Fact]
    public void LogUpdate_WritesTheRowOfTheGivenId()
    {
        long file = NewFile(NewTask(), "a.pdf", eFileProcessingState.New, _t0);
        NewLog(file, eFileProcessingLogState.Started, true, 0);
        var vo = FileProcessingLogBO.Get(_db, NewLog(file, eFileProcessingLogState.Started, true, 1));

        vo.ErrorMessage = "chyba";
        vo.WasSuccessfull = false;
        FileProcessingLogBO.Update(_db, vo);

        Assert.Equal(new[] { (true, (string)null), (false, "chyba") }, FileProcessingLogBO.GetAll(_db).Select(x => (x.WasSuccessfull, x.ErrorMessage)));
    }
}
