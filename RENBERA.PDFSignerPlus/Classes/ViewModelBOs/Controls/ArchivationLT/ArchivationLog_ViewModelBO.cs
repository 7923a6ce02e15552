/*
 * Backs the archivation log grid's view model with static helpers that read archivation tasks,
 * file processing records and their log rows from the SQLite layer and write the results into the
 * view model's observable properties. Each public call opens its own context with a ReadCommitted
 * transaction and disposes it before returning. LoadData and UpdateData both go through
 * Get_DataForGrid, which turns the filter selections into nullable arguments, picks either the
 * one-row-per-file query or the all-rows query, and hands the rows to Get_DataForGrid_FillResult
 * to build grid items. The other members fill the task filter combo, build an error detail text,
 * look up current file states and turn a file's log history into the step-by-step workflow
 * display, using the two Helper_GetStateName overloads for display names.
 */
namespace RENBERA.PDFSignerPlus.Classes.ViewModelBOs.Controls.ArchivationLT
{
    using RENBERA.PDFSignerPlus.Classes.Other;
    using RENBERA.PDFSignerPlus.ViewModel.Controls.ArchivationLT;
    using RENBERA.PDFSignerPlus.WPFHelpers.DataSources;
    using RENBERA.Shared.Helpers;
    using RENBERA.SQLiteDatabase.Layer;
    using RENBERA.SQLiteDatabase.Layer.BO;
    using RENBERA.SQLiteDatabase.Layer.VO.ArchivationTasks;
    using RENBERA.SQLiteDatabase.Layer.VO.FileProcessingLogVOs;
    using RENBERA.SQLiteDatabase.Layer.VO.FileProcessingVOs;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Data;
    using System.Linq;
    using System.Text;



    /// <summary>
    /// Business logika pro presenter se záležitostmi grid logu archivace
    /// </summary>
    internal static class ArchivationLog_ViewModelBO
    {
        /// <summary>
        /// Inicializace SourceData pro ComboBox form a vybraného itemy
        /// </summary>
        /// <param name="viewModel"></param>
        public static void Init_ATaskCombo(ArchivationLog_ViewModel viewModel)
        {
            // Captured before the source list is cleared, so the previous choice can be restored
            // by key once the list is rebuilt.
            var oldSelectedItem = viewModel.Filter_ArchivationTask_SelectedItem.Value;

            // The factory's boolean argument is passed as the call requires, and the reads below
            // run inside an explicit ReadCommitted transaction on the underlying connection.
            using var db = SQLiteContextFactory.Create(true);
            using (var trans = db.db.BeginTransaction(IsolationLevel.ReadCommitted))
            {
                // Sorting by Title gives the combo its alphabetical order after the placeholder.
                var Items = ArchivationTaskBO.GetAll(db, trans).OrderBy(x => x.Title).ToArray();

                viewModel.Filter_ArchivationTask_SourceData.Clear();
                // The placeholder always sits at index 0 with key -1. Get_DataForGrid treats any
                // negative key as no task filter, so this entry means all tasks and is the
                // fallback selection.
                viewModel.Filter_ArchivationTask_SourceData.Add(new WpfComboSourceItem<long>(-1, "Vyberte"));

                foreach (var item in Items)
                {
                    viewModel.Filter_ArchivationTask_SourceData.Add(new WpfComboSourceItem<long>(item.Id, item.Title));
                }

                // A null selection occurs on the first initialization, so the placeholder becomes
                // the default.
                if (oldSelectedItem is null)
                {
                    viewModel.Filter_ArchivationTask_SelectedItem.Value = viewModel.Filter_ArchivationTask_SourceData[0];
                }
                else
                {
                    // Matched by Key, not by reference, because the list now holds new item
                    // objects. For example, if task 7 was selected and still exists, the new item
                    // with key 7 is selected. If it was deleted since the last load, nothing
                    // matches and the placeholder is used.
                    var firstItem = viewModel.Filter_ArchivationTask_SourceData.FirstOrDefault(x => x.Key == oldSelectedItem.Key);

                    if (firstItem is null)
                    {
                        firstItem = viewModel.Filter_ArchivationTask_SourceData[0];
                    }

                    viewModel.Filter_ArchivationTask_SelectedItem.Value = firstItem;
                }
            }
        }

        /// <summary>
        /// Vrátí definici chyby pro daný file
        /// </summary>
        /// <param name="fplId"></param>
        /// <returns></returns>
        public static string GetFileErrorDetail(long fplId)
        {
            // This context carries its own transaction in db.Trans, which the read below uses.
            using var db = SQLiteContextFactory.CreateWithTransact(IsolationLevel.ReadCommitted);

            // fplId is the Id of a single log row, as the grid items store it in Id.
            var item = FileProcessingLogBO.Get(db, fplId, db.Trans);

            // The ZString builder is disposed at the end of the method, after ToString has
            // produced the result.
            using var zb = Cysharp.Text.ZString.CreateUtf8StringBuilder();

            // The error detail always comes first. The sign and validation logs follow only when
            // present.
            zb.AppendLine(item.ErrorDetail);

            // Each optional log gets two separator lines and a heading, so the sections can be
            // told apart in one text.
            if (!string.IsNullOrEmpty(item.SignLog))
            {
                zb.AppendLine("//-----------------------------------------------------------------//");
                zb.AppendLine("//-----------------------------------------------------------------//");
                zb.AppendLine("Log podepisovani");
                zb.AppendLine(item.SignLog);
            }

            // The validation section comes after the signing section in the same format.
            if (!string.IsNullOrEmpty(item.ValidationLog))
            {
                zb.AppendLine("//-----------------------------------------------------------------//");
                zb.AppendLine("//-----------------------------------------------------------------//");
                zb.AppendLine("Log ověření");
                zb.AppendLine(item.ValidationLog);
            }
            
            return zb.ToString();
        }

        /// <summary>
        /// Načtení dat do grid
        /// </summary>
        /// <param name="viewModel"></param>
        /// <param name="LogList"></param>
        public static void LoadData(ArchivationLog_ViewModel viewModel, ObservableCollection<ArchivationLog_ViewModel.LTLogItem> LogList)
        {
            // A full load also runs the count query, so both counters can be filled.
            var aData = Get_DataForGrid(viewModel, LogList);

            // Count is the number of loaded rows, which the queries cap at 1000. CountTotal is the
            // number of all matching rows, so the view can show, for example, 1000 of 4200.
            viewModel.LogList_Count.Value = aData.result.Count;
            viewModel.LogList_CountTotal.Value = aData.totalCounts;

            // The grid gets a new collection instance instead of a cleared and refilled one.
            viewModel.LogList = aData.result;
        }

        /// <summary>
        /// Update dat do grid - nová data + stavy zobrazení
        /// </summary>
        /// <param name="viewModel"></param>
        /// <param name="LogList"></param>
        public static void UpdateData(ArchivationLog_ViewModel viewModel, ObservableCollection<ArchivationLog_ViewModel.LTLogItem> LogList)
        {
            // The count query is skipped here because only the values of rows already displayed
            // are refreshed.
            var result = Get_DataForGrid(viewModel, LogList, returnTotalCounts: false).result;

            // Existing items are updated in place rather than replaced, so the grid keeps its
            // rows. Rows that newly match the filters are not added, and displayed rows missing
            // from the new result stay unchanged.
            if (viewModel.FormModel_GridGroupHistory_Enabled.Value)
            {
                // je aktivní pouze jeden řádek pro zpracovávaný soubor s posledním nastavením - updatuji data aktuálně zobrazovaného seznamu "zachytnými novými daty"
                var nLookup = result.ToDictionary(x => x.FileProcessingId.Value, x => x);

                foreach (var item in viewModel.LogList)
                {
                    // The lookup is keyed by FileProcessingId because the grouped query yields one
                    // row per file. ToDictionary needs these keys to be unique within the result.
                    if (nLookup.TryGetValue(item.FileProcessingId.Value, out var nItem))
                    {
                        item.Update(nItem);
                    }
                }
            }
            else if (viewModel.FormModel_GridAllHistory_Enabled.Value)
            {
                // jsou aktivní všechny současné řádky - tatáž jako původní list
                var nLookup = result.ToDictionary(x => x.Id.Value, x => x);

                foreach (var item in viewModel.LogList)
                {
                    if (nLookup.TryGetValue(item.Id.Value, out var nItem))
                    {
                        item.Update(nItem);
                    }
                }
            }
        }

        /// <summary>
        /// Vrátí ViewModel item pro zobrazení ve views
        /// </summary>
        /// <param name="viewModel"></param>
        /// <param name="LogList"></param>
        /// <param name="returnTotalCounts">zda se má zjistit i celkový počet záznamů</param>
        /// <returns></returns>
        private static (ObservableCollection<ArchivationLog_ViewModel.LTLogItem> result, int totalCounts) 
            Get_DataForGrid(ArchivationLog_ViewModel viewModel, ObservableCollection<ArchivationLog_ViewModel.LTLogItem> LogList, bool returnTotalCounts = true)
        {
            // The result is always a new collection, filled from the single query result below.
            var result = new ObservableCollection<ArchivationLog_ViewModel.LTLogItem>();
            int totalCounts = 0;

            using (var db = SQLiteContextFactory.CreateWithTransact(IsolationLevel.ReadCommitted))
            {
                // slovníky
                var aTaskLookup = ArchivationTaskBO.GetAll(db, db.Trans).ToDictionary(x => x.Id, x => x);
                // Both lookups load whole tables within the same transaction as the grid query.
                // Get_DataForGrid_FillResult indexes them directly, so every returned row's task
                // and file processing record must be present here.
                var fileProcesingLookup = FileProcessingBO.GetAll(db, db.Trans).ToDictionary(x => x.Id, x => x);

                // prvky filtrů
                eFileProcessingLogState? state = null;
                // A negative key, such as a -1 placeholder, means no filter, so the state stays
                // null. A zero or positive key is cast to the enum, so combo keys must equal the
                // enum values.
                if (viewModel.Filter_TaskState_SelectedItem.Value != null && viewModel.Filter_TaskState_SelectedItem.Value.Key >= 0)
                {
                    state = (eFileProcessingLogState)viewModel.Filter_TaskState_SelectedItem.Value.Key;
                }

                eFileProcessingState? cState = null;
                // Same rule for the current-state filter, which applies to the file processing
                // record's state rather than to the log row's state.
                if (viewModel.Filter_CurrentTaskState_SelectedItem.Value != null && viewModel.Filter_CurrentTaskState_SelectedItem.Value.Key >= 0)
                {
                    cState = (eFileProcessingState)viewModel.Filter_CurrentTaskState_SelectedItem.Value.Key;
                }

                long? aTaskId = null;
                // Same rule for the task filter. A selected task key of 5 becomes aTaskId 5, and
                // the placeholder leaves it null.
                if (viewModel.Filter_ArchivationTask_SelectedItem.Value != null && viewModel.Filter_ArchivationTask_SelectedItem.Value.Key >= 0)
                {
                    aTaskId = viewModel.Filter_ArchivationTask_SelectedItem.Value?.Key;
                }

                // filtrový business
                var DateTo = viewModel.Filter_DateTo.Value?.ToUniversalTime().AddDays(1); // přidám den - jdu do < následujícího
                // As with DateTo, one day is added after converting to UTC, which turns an
                // inclusive end date into an exclusive upper bound. Picking the 10th gives a bound
                // at the start of the 11th, so the whole 10th is included.
                var ValidTo = viewModel.Filter_ValidTo.Value?.ToUniversalTime().AddDays(1);

                // Filled by exactly one of the two branches below, so it is always assigned before
                // use.
                Get_ForGridResultVO[] aResults;

                // historie
                if (viewModel.FormModel_GridAllHistory_Enabled.Value)
                {
                    // všechny řádky pro soubory - 1000 
                    if (returnTotalCounts)
                    {
                        // The count uses the same filters as the list query below, so the total
                        // describes the same set before the 1000-row cap.
                        totalCounts = FileProcessingLogBO.Get_ForGridCount(
                            db,
                            viewModel.Filter_DateFrom.Value?.ToUniversalTime(),
                            DateTo,
                            aTaskId,
                            viewModel.Filter_TaskFileId.Value,
                            viewModel.Filter_FileName.Value,
                            state,
                            viewModel.Filter_TaskResultOk.Value,
                            viewModel.Filter_TaskResultError.Value,  
                            cState,
                            viewModel.Filter_CurrentTaskResultOk.Value,
                            viewModel.Filter_CurrentTaskResultError.Value,
                            
                            trans: db.Trans
                        );
                    }                       

                    // Only the first 1000 matching rows are loaded, because skip is null and no
                    // paging is requested.
                    aResults = FileProcessingLogBO.Get_ForGrid(
                         db,
                         viewModel.Filter_DateFrom.Value?.ToUniversalTime(),
                         DateTo,
                         aTaskId,
                         viewModel.Filter_TaskFileId.Value,
                         viewModel.Filter_FileName.Value,
                         state,
                         viewModel.Filter_TaskResultOk.Value,
                         viewModel.Filter_TaskResultError.Value,
                         cState,
                         viewModel.Filter_CurrentTaskResultOk.Value,
                         viewModel.Filter_CurrentTaskResultError.Value,
                         take: 1000, skip: null,
                         trans: db.Trans
                    );
                }
                // zpracovávané soubory - 1-tý row / souboru
                else
                {
                    // In the grouped mode the creation range is passed as null, so Filter_DateFrom
                    // and Filter_DateTo have no effect here, while the document validity range
                    // applies.
                    if (returnTotalCounts)
                    {
                        totalCounts = FileProcessingLogBO.Get_GroupedForGridCount(
                            db,
                            utcFrom: null,
                            utcTo: null,
                            ataskId: aTaskId,
                            taskFileId: viewModel.Filter_TaskFileId.Value,
                            fileName: viewModel.Filter_FileName.Value,
                            fplStateProcessing: state,
                            resultOk: viewModel.Filter_TaskResultOk.Value,
                            resultError: viewModel.Filter_TaskResultError.Value,
                            fpCurrStateProcessing: cState,
                            currResultOk: viewModel.Filter_CurrentTaskResultOk.Value,
                            currResultError: viewModel.Filter_CurrentTaskResultError.Value,
                            utcValidFrom: viewModel.Filter_ValidFrom.Value?.ToUniversalTime(),
                            utcValidTo: ValidTo,
                            db.Trans
                        );
                    }

                    // Returns at most 1000 rows with the same filters as the count above, one row
                    // per processed file.
                    aResults = FileProcessingLogBO.Get_GroupedForGrid(
                         db,
                         utcFrom: null,
                         utcTo: null,
                         ataskId: aTaskId,
                         taskFileId: viewModel.Filter_TaskFileId.Value,
                         fileName: viewModel.Filter_FileName.Value,
                         fplStateProcessing: state,
                         resultOk: viewModel.Filter_TaskResultOk.Value,
                         resultError: viewModel.Filter_TaskResultError.Value,
                         fpCurrStateProcessing: cState,
                         currResultOk: viewModel.Filter_CurrentTaskResultOk.Value,
                         currResultError: viewModel.Filter_CurrentTaskResultError.Value,
                         utcValidFrom: viewModel.Filter_ValidFrom.Value?.ToUniversalTime(),
                         utcValidTo: ValidTo,
                         take: 1000, skip: null,
                         trans: db.Trans
                    );
                }

                // Both modes share one mapping step, so grid items look the same whichever query
                // produced them.
                Get_DataForGrid_FillResult(result, aTaskLookup, fileProcesingLookup, aResults);
            }

            return (result, totalCounts);
        }

        private static void Get_DataForGrid_FillResult(ObservableCollection<ArchivationLog_ViewModel.LTLogItem> result, Dictionary<long, ArchivationTaskVO> aTaskLookup, Dictionary<long, FileProcessingVO> fileProcesingLookup, Get_ForGridResultVO[] aResults)
        {
            // One sReuse and one StringBuilder are shared by all rows of this call, rather than
            // being created per row.
            var sReuse = new StringReuse(100);

            var sb = new StringBuilder();

            foreach (var res in aResults)
            {
                var i = new ArchivationLog_ViewModel.LTLogItem();

                // Stored times are UTC and are shown in local time.
                i.Created.Value = res.CreateDateUtc.ToLocalTime();

                // In a custom format string, "/" is replaced by the current culture's date
                // separator, so the separator shown can differ from a literal slash.
                i.CreatedString.Value = i.Created.Value.ToString("dd/MM/yyyy HH:mm:ss");

                i.Id.Value = res.Id;

                // State and StateName describe this log row's step. CurrState and CurrStateName
                // below describe the file's current processing state.
                i.State.Value = (byte)res.State;

                i.StateName.Value = sReuse.GetReuse(Helper_GetStateName(res.State));

                i.Sucessfull.Value = res.WasSuccessfull;

                // The indexer requires the file processing record to exist in the lookup. A
                // missing key throws rather than producing a partial row.
                var currFpl = fileProcesingLookup[res.FileProcessingId];

                i.CurrState.Value = (byte)currFpl.State;
                i.CurrStateName.Value = sReuse.GetReuse(Helper_GetStateName(currFpl.State));
                // For example, a record with WasSuccessfull true and state CanceledByUser is shown
                // as not successful.
                i.CurrSucessfull.Value = currFpl.WasSuccessfull && currFpl.State != eFileProcessingState.CanceledByUser; // zrušení uživatelem neřadím mezi úspěchy

                i.FileProcessingId.Value = res.FileProcessingId;

                // The file name comes from the current file processing record, not from the log
                // row.
                i.FileName.Value = sReuse.GetReuse(currFpl.OriginalFilename);

                i.FileSize.Value = res.FileSize;

                i.ShortError.Value = res.ErrorMessage;

                // The task title is looked up by the row's task id, so the task must exist in
                // aTaskLookup.
                i.TaskName.Value = aTaskLookup[res.ATaskId].Title;

                i.TaskId.Value = res.ATaskId;

                // A null validity date shows the fixed text instead. Non-null dates use the
                // current culture's default format.
                i.PdfValidToDate.Value = res.DocumentValidToUtc?.ToLocalTime().ToString() ?? "nezjištěno"; // musím ukládat a načítat pro tvorbu analýzy !!

                // Cleared on each pass because the builder is shared across rows.
                sb.Clear();
                sb.AppendLine(i.FileName.Value);
                // AppendLine uses the platform newline while the formatted lines end in "\n", so
                // the tooltip mixes both line endings.
                sb.AppendFormat("Velikost: {0}\n", i.FileSizeString);

                // The backup line is always written, even when the name is empty. The working,
                // output and error lines appear only when their names are not blank.
                sb.AppendFormat("Backup: {0}\n", currFpl.BackupFilename);

                if (!string.IsNullOrWhiteSpace(currFpl.TemporalFilename))
                {
                    sb.AppendFormat("Working: {0}\n", currFpl.TemporalFilename);
                }

                if (!string.IsNullOrWhiteSpace(currFpl.OutputFilename))
                {
                    sb.AppendFormat("Output: {0}\n", currFpl.OutputFilename);
                }

                if (!string.IsNullOrWhiteSpace(currFpl.ErrorFilename))
                {
                    sb.AppendFormat("Error: {0}\n", currFpl.ErrorFilename);
                }

                i.FileNameTooltip.Value = sb.ToString();

                result.Add(i);
            }
        }

        /// <summary>
        /// Vrací stavy pro dané processingId
        /// </summary>
        /// <param name="processingFileIds"></param>
        /// <returns></returns>
        public static (long processingfileId, eFileProcessingState state, string stateName)[]
            Get_ProcessingFileIdStates(long[] processingFileIds)
        {
            // The states are read in a separate short transaction, independent of the grid load.
            using var db = SQLiteContextFactory.CreateWithTransact(IsolationLevel.ReadCommitted);

            // Each tuple pairs a file processing id with its current state and display name, one
            // per record that GetAll_States returns.
            return FileProcessingBO.GetAll_States(db, processingFileIds, db.Trans).Select(x => (x.ID, x.State, Helper_GetStateName(x.State))).ToArray();
        }

        #region workflows

        /// <summary>
        /// Vrací název stavu
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public static string Helper_GetStateName(eFileProcessingLogState state)
        {
            // States that are not listed, including any value added to the enum later, map to an
            // empty string.
            switch (state)
            {
                case eFileProcessingLogState.Init:
                    return "Načtení souboru";
                case eFileProcessingLogState.Conversion:
                    return "Konverze do PDf/A";
                case eFileProcessingLogState.SignCMSWithoutProfile:
                    return "Podepsání PAdES-BT";
                case eFileProcessingLogState.FillTSPFile:
                    return "Doplnění časových razítkek PAdES-BT";
                case eFileProcessingLogState.FillOCSPCRLInfoFile:
                    return "Přidání ověřovacích dat PAdES-LT";
                case eFileProcessingLogState.DocumentTSP:
                    return "Přidání archivačního razítka PAdES-LTA";
                case eFileProcessingLogState.Archivation:
                    return "Uložení souboru";
                case eFileProcessingLogState.CanceledByUser:
                    return "Zrušeno uživatelem";
                case eFileProcessingLogState.Validating:
                    return "Ověření podpisů";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Vrací název stavu
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public static string Helper_GetStateName(eFileProcessingState state)
        {
            // Same rule for the file processing states: unlisted values give an empty name.
            switch (state)
            {
                case eFileProcessingState.New:
                    return "Init";
                case eFileProcessingState.FileLoaded:
                    return "Soubor načten";
                case eFileProcessingState.ConvertedToPdfA:
                    return "Soubor zkonvertován";
                case eFileProcessingState.SignedPAdES_BT:
                    return "Soubor podepsán PAdES-BT";
                case eFileProcessingState.FilledTSPFile:
                    return "Časová razítka přidána PAdES-BT";
                case eFileProcessingState.SignedPAdES_LT:
                    return "Soubor podepsán PAdES-LT";
                case eFileProcessingState.SignedPAdES_LTA:
                    return "Soubor podepsán PAdES-LTA";
                case eFileProcessingState.Archived:
                    return "Soubor archivován";
                case eFileProcessingState.Error:
                    return "Soubor nelze archivovat";
                case eFileProcessingState.CanceledByUser:
                    return "Zrušeno uživatelem";
                case eFileProcessingState.Conflict:
                    return "Podpisy validovány";
                default:
                    return String.Empty;
            }
        }


        /// <summary>
        /// Vrací pole logů workflows pro předané file processing id
        /// </summary>
        /// <param name="fileProcessingId"></param>
        /// <returns></returns>
        public static FileProcessingLogVO[] Get_HistoryData(long fileProcessingId)
        {
            // History is read within its own transaction.
            using var db = SQLiteContextFactory.CreateWithTransact(IsolationLevel.ReadCommitted);

            var data = FileProcessingLogBO.GetAll_WithoutErrors(db, fileProcessingId, db.Trans);

            // kombinace setState by FileProcessing nemusela zanechat stopu / do tabulky loguvat - - v tomto seznamu chci jenom unikátní státy - nikoliv konfliktní
            var usedStates = new HashSet<eFileProcessingLogState>();
            var result = new List<FileProcessingLogVO>();

            // Walking newest first means only the most recent row of each state is kept. For rows
            // Init at t1, Conversion at t2 and Conversion at t3, the result is Conversion (t3)
            // then Init (t1), newest first.
            foreach (var item in data.OrderByDescending(x => x.CreateDateUtc))
            {
                // A state already in usedStates marks an older row of the same step, which is
                // dropped.
                if (!usedStates.Contains(item.State))
                {
                    result.Add(item);
                    usedStates.Add(item.State);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Nastavení workflows pro předaný seznam logů
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="fplList"></param>
        public static void SetWorkflows(ArchivationLog_ViewModel vm, FileProcessingLogVO[] fplList)
        {
            // musím si je nejdříve setřídit aby stavy šly za sebou
            var lOrdFpl = fplList.OrderBy(x => x.CreateDateUtc).ToArray();

            // The newest row marks where the workflow display stops. With an empty list it is
            // null, and every step ends up as Skip.
            var lastDbItem = lOrdFpl.LastOrDefault();

            // Steps are checked in pipeline order, with Validation placed between signing and the
            // timestamp step. The chain ends after the step whose row is the newest. Items after
            // that are not touched by this call and keep their earlier state.
            if (!SetWorkflows_OneElem(vm.ActionWorkflowsItems.LoadPdf, lOrdFpl, eFileProcessingLogState.Init, lastDbItem)) return;

            if (!SetWorkflows_OneElem(vm.ActionWorkflowsItems.ConversionToPdf, lOrdFpl, eFileProcessingLogState.Conversion, lastDbItem)) return;

            if (!SetWorkflows_OneElem(vm.ActionWorkflowsItems.SignFile, lOrdFpl, eFileProcessingLogState.SignCMSWithoutProfile, lastDbItem)) return;

            if (!SetWorkflows_OneElem(vm.ActionWorkflowsItems.Validation, lOrdFpl, eFileProcessingLogState.Validating, lastDbItem)) return;

            if (!SetWorkflows_OneElem(vm.ActionWorkflowsItems.FillTSPFile, lOrdFpl, eFileProcessingLogState.FillTSPFile, lastDbItem)) return;

            if (!SetWorkflows_OneElem(vm.ActionWorkflowsItems.FillOCSPCRLFile, lOrdFpl, eFileProcessingLogState.FillOCSPCRLInfoFile, lastDbItem)) return;

            if (!SetWorkflows_OneElem(vm.ActionWorkflowsItems.DocumentTSP, lOrdFpl, eFileProcessingLogState.DocumentTSP, lastDbItem)) return;

            if (!SetWorkflows_OneElem(vm.ActionWorkflowsItems.DonePdf, lOrdFpl, eFileProcessingLogState.Archivation, lastDbItem)) return;
        }

        private static bool SetWorkflows_OneElem(ArchivationLog_ViewModel.ActionWorkflowItem awfi, FileProcessingLogVO[] fplList, eFileProcessingLogState fplState, FileProcessingLogVO lastDbItem)
        {
            // Takes the earliest row of this state in the ascending list. After Get_HistoryData
            // there is at most one row per state.
            var fplItem = fplList.FirstOrDefault(x => x.State == fplState);

            if (fplItem is null)
            {
                // A step without a log row is marked Skip, and the chain continues to the next
                // step.
                awfi.SetState(ArchivationLog_ViewModel.ActionWorkflowItem.eState.Skip);
                return true;
            }

            // The row id is stored so the item can refer back to its log row, for example to fetch
            // the error detail.
            awfi.FileHistoryId.Value = fplItem.Id;

            if (fplItem.WasSuccessfull)
            {
                awfi.SetState(ArchivationLog_ViewModel.ActionWorkflowItem.eState.Ok);

                // The completion time is shown in local time with the current culture's default
                // format, for both outcomes.
                awfi.DateTimeDone.Value = fplItem.CreateDateUtc.ToLocalTime().ToString();
            }
            else
            {
                awfi.SetState(ArchivationLog_ViewModel.ActionWorkflowItem.eState.Error);

                awfi.DateTimeDone.Value = fplItem.CreateDateUtc.ToLocalTime().ToString();
            }

            // Reference equality against the newest row stops the chain. For rows Init, Conversion
            // and SignCMSWithoutProfile, signing is the newest, so Validation and the later steps
            // are left unset.
            return fplItem == lastDbItem ? false : true;
        }

        #endregion
    }
}
