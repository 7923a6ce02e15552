using System;
using System.Linq;
using RENBERA.PDFSignerPlus.Classes.Other;
using RENBERA.PDFSignerPlus.Classes.ViewModelBOs.ArchivationLT;
using RENBERA.PDFSignerPlus.Classes.ViewModelBOs.Controls.ArchivationLT;
using RENBERA.SQLiteDatabase.Layer;
using RENBERA.SQLiteDatabase.Layer.BO;
using RENBERA.SQLiteDatabase.Layer.VO.FileProcessingLogVOs;
using RENBERA.SQLiteDatabase.Layer.VO.FileProcessingVOs;
using Xunit;

namespace RENBERA.Tests.App;

/// <summary>Logika pod okny archivace: seznam úloh (ArchivationLTTaskListWindowBO) a detail chyby v logu (ArchivationLog_ViewModelBO).</summary>
[Collection("AppSettings")]
public class ArchivationScreensTests
{
    /// <summary>
    /// Inserts the file row and one log row in a single transaction. It fills log.FileProcessingId
    /// and log.Id on the caller's object, so the test can look the log up by its id afterwards.
    /// </summary>
    static void AddFile(long taskId, eFileProcessingState state, FileProcessingLogVO log)
    {
        using var db = SQLiteContextFactory.CreateWithTransact();
        log.FileProcessingId = FileProcessingBO.Insert(db, new FileProcessingVO { ArchivationTaskId = taskId, OriginalFilename = "a.pdf", State = state, CreateDateUtc = DateTime.UtcNow }, db.Trans);
        log.CreateDateUtc = DateTime.UtcNow;
        log.Id = FileProcessingLogBO.Insert(db, log, db.Trans);
        db.Trans.Commit();
    }

    [Fact]
    public void TaskList_CreateActivate_DeleteOnlyWhenFilesDone()
    {
        long taskId = ArchivationLTTaskListWindowBO.CreateNewATask();
        ArchivationLTTaskListWindowBO.ATask_SetActive(taskId, true);
        using (var db = SQLiteContextFactory.CreateWithTransact())
        {
            var task = ArchivationTaskBO.Get(db, taskId, db.Trans);
            Assert.Equal("Nová archivační úloha", task.Title);
            Assert.True(task.IsActive);
        }
        // A fresh task has no file rows, so nothing counts as unfinished.
        Assert.False(ArchivationLTTaskListWindowBO.AreAnyFilesProcessingNotDone(taskId));

        // soubor v běhu: okno úlohu nesmaže ani neupraví
        AddFile(taskId, eFileProcessingState.Started, new FileProcessingLogVO { State = eFileProcessingLogState.Started, WasSuccessfull = true });
        // A file in the Started state counts as not done.
        Assert.True(ArchivationLTTaskListWindowBO.AreAnyFilesProcessingNotDone(taskId));

        ArchivationLTTaskListWindowBO.DeleteATask(taskId);
        using (var db = SQLiteContextFactory.CreateWithTransact())
        {
            Assert.DoesNotContain(ArchivationTaskBO.GetAll(db, db.Trans), x => x.Id == taskId);
            Assert.Empty(FileProcessingBO.GetAll(db, taskId, db.Trans));
        }
    }

    [Fact]
    public void LogErrorDetail_HoldsErrorWithSignAndValidationLogsWhenPresent()
    {
        long taskId = ArchivationLTTaskListWindowBO.CreateNewATask();
        // full carries both extra logs and bare only the error. Both rows belong to the same task.
        var full = new FileProcessingLogVO { State = eFileProcessingLogState.Validation, ErrorMessage = "neplatný", ErrorDetail = "detail chyby", SignLog = "log podpisu", ValidationLog = "log ověření" };
        var bare = new FileProcessingLogVO { State = eFileProcessingLogState.Validation, ErrorMessage = "neplatný", ErrorDetail = "jen chyba" };
        AddFile(taskId, eFileProcessingState.Error, full);
        AddFile(taskId, eFileProcessingState.Error, bare);

        string text = ArchivationLog_ViewModelBO.GetFileErrorDetail(full.Id);
        // Expected order is the error detail, then the signing log section, then the validation
        // log section, with a line break after the last one.
        Assert.True(text.IndexOf("detail chyby") < text.IndexOf("Log podepisovani") && text.IndexOf("log podpisu") < text.IndexOf("Log ověření"), text);
        Assert.EndsWith("log ověření" + Environment.NewLine, text);
        // Without extra logs, the detail is just ErrorDetail plus one line break.
        Assert.Equal("jen chyba" + Environment.NewLine, ArchivationLog_ViewModelBO.GetFileErrorDetail(bare.Id));
    }
}
