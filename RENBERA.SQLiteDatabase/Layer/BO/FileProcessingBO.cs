/*
 * Reads and writes rows of the file-processing table through Dapper on the DBContext connection.
 * Each result row fills a fresh FileProcessingEntity through EntityInfos.eiFileProcessing, and
 * that entity is wrapped in a FileProcessingVO. Queries select by archivation task, by state group
 * and by creation age. Updates build a new entity keyed by Id and pass an explicit column list to
 * CRUDHelper. Every method forwards its optional transaction, so a caller can group several reads
 * and writes into one unit.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RENBERA.Shared;
using RENBERA.Shared.Helpers;
using RENBERA.SQLiteDatabase.Entity;
using RENBERA.SQLiteDatabase.Helpers;
using RENBERA.SQLiteDatabase.Helpers.DapperHelpers;
using RENBERA.SQLiteDatabase.Layer.VO.FileProcessingVOs;
using Dapper;

#endregion

namespace RENBERA.SQLiteDatabase.Layer.BO;

/// <summary>
/// Stateless static class: the database is the only state, so callers may use it from any place
/// that holds a DBContext.
/// </summary>
public static class FileProcessingBO
{
    #region implementation

    /// <summary>
    /// Returns every row of the table with no filter; an empty table yields an empty array, never
    /// null.
    /// </summary>
    public static FileProcessingVO[] GetAll(DBContext db, IDbTransaction? trans = null)
    {
        string q = CRUDHelper.GetQuery_SelectAll(EntityInfos.eiFileProcessing.GetTableName());
        // No parameters are passed because the generated select has no placeholders.
        IEnumerable<dynamic> q_res = db.db.Query(q, null, trans);

        List<FileProcessingVO> vos = new List<FileProcessingVO>();
        foreach (var row in q_res)
        {
            // A new entity is created for each row, so no entity instance is shared between the
            // returned VOs.
            var entity = EntityInfos.eiFileProcessing.FillFrom_DapperDynamic(new FileProcessingEntity(), row);
            FileProcessingVO vo = new FileProcessingVO(entity);
            vos.Add(vo);
        }

        return vos.ToArray();
    }

    public static FileProcessingVO[] GetAll(DBContext db, long aTaskId, IDbTransaction? trans = null)
    {
        string ColId_ArchivationTaskId = EntityInfos.eiFileProcessing.Get_CollumnName<long>(x => x.ArchivationTaskId);

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add(ColId_ArchivationTaskId, aTaskId);

        // The column name is passed twice, once as the column and once as the parameter name. The
        // dictionary key above must therefore equal that column name for Dapper to bind aTaskId.
        string q = CRUDHelper.GetQuery_SelectAll_ByColumn(EntityInfos.eiFileProcessing.GetTableName(), ColId_ArchivationTaskId, ColId_ArchivationTaskId);
        IEnumerable<dynamic> q_res = db.db.Query(q, parameters, trans);

        List<FileProcessingVO> vos = new List<FileProcessingVO>();
        foreach (var row in q_res)
        {
            var entity = EntityInfos.eiFileProcessing.FillFrom_DapperDynamic(new FileProcessingEntity(), row);
            FileProcessingVO vo = new FileProcessingVO(entity);
            vos.Add(vo);
        }

        return vos.ToArray();
    }

    /// <summary>
    /// Returns the task's rows whose state is none of Waiting, Error, Done or Canceled, that is,
    /// rows still in some other state. The state set is the same as in GetAll_ForDelete and
    /// AreAllProcessingFilesDone.
    /// </summary>
    public static FileProcessingVO[] GetAll_NotDone(DBContext db, long aTaskId, IDbTransaction? trans = null)
    {
        string ColId_State = EntityInfos.eiFileProcessing.Get_CollumnName<byte>(x => x.State);
        // Suffixing the column name gives three distinct parameter names. Reusing one key would
        // make Dictionary.Add throw an ArgumentException.
        string ColId_State2 = ColId_State + "2";
        string ColId_State3 = ColId_State + "3";
        string ColId_ArchivationTaskId = EntityInfos.eiFileProcessing.Get_CollumnName<long>(x => x.ArchivationTaskId);

        byte state_Waiting = (byte)eFileProcessingState.Waiting;
        byte state_Error = (byte)eFileProcessingState.Error;
        byte state_Done = (byte)eFileProcessingState.Done;


        Dictionary<string, object> parameters = new Dictionary<string, object>();

        List<string> conditions = new List<string>();
        // Canceled is interpolated as its numeric byte value, not bound as a parameter. The text
        // inserted is digits only, because the value comes from a byte cast.
        conditions.Add($@"(fp.[{ColId_State}]!=@{ColId_State} AND fp.[{ColId_State}]!=@{ColId_State2} AND fp.[{ColId_State}]!=@{ColId_State3} AND fp.[{ColId_State}]!={(byte)eFileProcessingState.Canceled})");
        parameters.Add(ColId_State, state_Waiting);
        parameters.Add(ColId_State2, state_Error);
        parameters.Add(ColId_State3, state_Done);

        conditions.Add($@"fp.[{ColId_ArchivationTaskId}]=@{ColId_ArchivationTaskId}");
        parameters.Add(ColId_ArchivationTaskId, aTaskId);

        // Both conditions are ANDed: a row must match the state filter and belong to the task.
        string condition = string.Join(" AND ", conditions);

        // The alias fp is required because every condition above is written as fp.[column].
        string q = $@"SELECT *  FROM [{EntityInfos.eiFileProcessing.GetTableName()}] fp
                 WHERE {condition}";
        IEnumerable<dynamic> q_res = db.db.Query(q, parameters, trans);

        List<FileProcessingVO> vos = new List<FileProcessingVO>();
        foreach (var row in q_res)
        {
            var entity = EntityInfos.eiFileProcessing.FillFrom_DapperDynamic(new FileProcessingEntity(), row);
            FileProcessingVO vo = new FileProcessingVO(entity);
            vos.Add(vo);
        }

        return vos.ToArray();
    }

    /// <summary>
    /// Finds rows in Waiting, Error, Done or Canceled state that were created before UtcNow minus
    /// dateDiff. Unlike the other queries, this one is not limited to a single task.
    /// </summary>
    public static FileProcessingVO[] GetAll_ForDelete(DBContext db, TimeSpan dateDiff, IDbTransaction? trans = null)
    {
        string ColId_State = EntityInfos.eiFileProcessing.Get_CollumnName<byte>(x => x.State);
        string ColId_State2 = ColId_State + "2";
        string ColId_State3 = ColId_State + "3";

        // CreateDateUtc is a string column. Insert stores it as ISO 8601 text, and this query
        // compares that text with the bound limit.
        string ColId_CreateDateUtc = EntityInfos.eiFileProcessing.Get_CollumnName<string>(x => x.CreateDateUtc);

        byte state_Waiting = (byte)eFileProcessingState.Waiting;
        byte state_Error = (byte)eFileProcessingState.Error;
        byte state_Done = (byte)eFileProcessingState.Done;

        // Example: with dateDiff of 7 days, the limit is exactly seven days before the current UTC
        // instant. A negative dateDiff moves the limit into the future and widens the selection.
        DateTime dateLimit = DateTime.UtcNow.Subtract(dateDiff);


        Dictionary<string, object> parameters = new Dictionary<string, object>();

        List<string> conditions = new List<string>();
        conditions.Add($@"(fp.[{ColId_State}]=@{ColId_State} OR fp.[{ColId_State}]=@{ColId_State2} OR fp.[{ColId_State}]=@{ColId_State3} OR fp.[{ColId_State}]={(byte)eFileProcessingState.Canceled})");
        parameters.Add(ColId_State, state_Waiting);
        parameters.Add(ColId_State2, state_Error);
        parameters.Add(ColId_State3, state_Done);

        // Strict less-than, so a row created exactly at the limit is not returned.
        conditions.Add($"fp.[{ColId_CreateDateUtc}]<@{ColId_CreateDateUtc}");
        parameters.Add(ColId_CreateDateUtc, dateLimit);

        string condition = string.Join(" AND ", conditions);

        string q = $@"SELECT *  FROM [{EntityInfos.eiFileProcessing.GetTableName()}] fp
                 WHERE {condition}";
        IEnumerable<dynamic> q_res = db.db.Query(q, parameters, trans);

        List<FileProcessingVO> vos = new List<FileProcessingVO>();
        foreach (var row in q_res)
        {
            var entity = EntityInfos.eiFileProcessing.FillFrom_DapperDynamic(new FileProcessingEntity(), row);
            FileProcessingVO vo = new FileProcessingVO(entity);
            vos.Add(vo);
        }

        return vos.ToArray();
    }



    /// <summary>
    /// Returns null if not exists
    /// </summary>
    public static FileProcessingVO? Get(DBContext db, long id, IDbTransaction? trans = null)
    {
        string ColId_Id = EntityInfos.eiFileProcessing.Get_CollumnName<long>(x => x.Id);

        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add(ColId_Id, id);

        string q = CRUDHelper.GetQuery_SelectAll_ByColumn(EntityInfos.eiFileProcessing.GetTableName(), ColId_Id, ColId_Id);
        // QueryFirstOrDefault gives null when nothing matches; if several rows matched, only the
        // first would be used.
        dynamic? q_res = db.db.QueryFirstOrDefault(q, parameters, trans);

        if (q_res == null)
            return null;

        var entity = EntityInfos.eiFileProcessing.FillFrom_DapperDynamic(new FileProcessingEntity(), q_res);
        return new FileProcessingVO(entity);
    }


    /// <summary>
    /// Returns false as soon as one row of the task has a state outside Waiting, Error, Done and
    /// Canceled. Otherwise it returns true, including when the task has no rows at all.
    /// </summary>
    public static bool AreAllProcessingFilesDone(DBContext db, long aTaskId, IDbTransaction? trans = null)
    {
        string ColId_ArchivationTaskId = EntityInfos.eiFileProcessing.Get_CollumnName<long>(x => x.ArchivationTaskId);
        string ColId_State = EntityInfos.eiFileProcessing.Get_CollumnName<byte>(x => x.State);
        string ColId_State2 = ColId_State + "2";
        string ColId_State3 = ColId_State + "3";

        byte state_Waiting = (byte)eFileProcessingState.Waiting;
        byte state_Error = (byte)eFileProcessingState.Error;
        byte state_Done = (byte)eFileProcessingState.Done;


        Dictionary<string, object> parameters = new Dictionary<string, object>();

        List<string> conditions = new List<string>();
        // The NOT wraps the whole OR group, so the group must stay parenthesised for the AND with
        // the task condition to apply correctly.
        conditions.Add($@"(NOT (fp.[{ColId_State}]=@{ColId_State} OR fp.[{ColId_State}]=@{ColId_State2} OR fp.[{ColId_State}]=@{ColId_State3} OR fp.[{ColId_State}]={(byte)eFileProcessingState.Canceled}))");
        parameters.Add(ColId_State, state_Waiting);
        parameters.Add(ColId_State2, state_Error);
        parameters.Add(ColId_State3, state_Done);

        // SQLite accepts == as equality, so this behaves like the = used in the other queries.
        conditions.Add($@"fp.[{ColId_ArchivationTaskId}] == @{ColId_ArchivationTaskId}");
        parameters.Add(ColId_ArchivationTaskId, aTaskId);

        string condition = string.Join(" AND ", conditions);

        // SELECT 1 with LIMIT 1 lets the database stop at the first matching row; only existence
        // matters, not the row's content.
        string q = $@"SELECT 1  FROM [{EntityInfos.eiFileProcessing.GetTableName()}] fp
                 WHERE {condition}
                 LIMIT 1";
        IEnumerable<dynamic> q_res = db.db.Query(q, parameters, trans);

        // Any enumerated element means a matching row exists, so the loop returns on its first
        // pass.
        foreach (var row_ in q_res) //is there any result?
            return false;

        return true;
    }





    /// <summary>
    /// Reads the Id and State of every row in the table, then filters in memory against ids. Ids
    /// not found are absent from the result, duplicate input ids count once, and the order follows
    /// the query's row order.
    /// </summary>
    public static (long ID, eFileProcessingState State)[] GetAll_States(DBContext db, long[] ids, IDbTransaction? trans = null)
    {
        // The HashSet gives constant-time membership checks and collapses duplicate ids.
        var setIDs = new HashSet<long>(ids);

        string ColId_Id = EntityInfos.eiFileProcessing.Get_CollumnName<long>(x => x.Id);
        string ColId_State = EntityInfos.eiFileProcessing.Get_CollumnName<byte>(x => x.State);


        Dictionary<string, object> parameters = new Dictionary<string, object>();

        // No WHERE clause is used, so the work grows with the table size, not with the length of
        // ids.
        string q = $@"
                            SELECT {ColId_Id}, {ColId_State} FROM [{EntityInfos.eiFileProcessing.GetTableName()}]
                        ";
        IEnumerable<dynamic> q_res = db.db.Query(q, parameters, trans);

        List<(long ID, eFileProcessingState State)> vos_States = new List<(long ID, eFileProcessingState State)>();
        foreach (var row in q_res)
        {
            // Dapper's dynamic rows can be cast to IDictionary<string, object>, which allows
            // lookup by the computed column names.
            IDictionary<string, object> rowDict = (IDictionary<string, object>)row;

            // These are unboxing casts, so the stored values must arrive boxed as exactly long and
            // byte; any other boxed type throws InvalidCastException.
            long id_x = (long)rowDict[ColId_Id];
            byte state_x = (byte)rowDict[ColId_State];

            if (setIDs.Contains(id_x))
                vos_States.Add((id_x, (eFileProcessingState)state_x));
        }

        return vos_States.ToArray();
    }
    #endregion



    #region insert/update/ect
    /// <summary>
    /// Copies the VO into a new entity, replaces CreateDateUtc with ISO 8601 text, inserts it, and
    /// returns entity.Id as it stands after CRUDHelper.Insert.
    /// </summary>
    public static long Insert(DBContext db, FileProcessingVO data, IDbTransaction? trans = null)
    {
        FileProcessingEntity entity = new FileProcessingEntity();
        data.FillTo(entity);

        // This runs after FillTo, so the converted text overwrites whatever FillTo placed in
        // CreateDateUtc.
        entity.CreateDateUtc = Convertors.DateTimeISO8601(data.CreateDateUtc);

        CRUDHelper.Insert(db.db, EntityInfos.eiFileProcessing, entity, trans);

        return entity.Id;
    }



    /// <summary>
    /// Id is set before FillTo so the entity carries the key of the row to update.
    /// </summary>
    public static void Update(DBContext db, FileProcessingVO data, IDbTransaction? trans = null)
    {
        FileProcessingEntity entity = new FileProcessingEntity();
        entity.Id = data.Id;
        data.FillTo(entity);

        // Only these eight columns are named for writing. ArchivationTaskId and CreateDateUtc are
        // not in the list.
        List<string> collumns = new List<string>();
        collumns.Add(EntityInfos.eiFileProcessing.Get_CollumnName<string>(x => x.BackupFilename));
        collumns.Add(EntityInfos.eiFileProcessing.Get_CollumnName<string>(x => x.ErrorFilename));
        collumns.Add(EntityInfos.eiFileProcessing.Get_CollumnName<byte>(x => x.WasSuccessfull));
        collumns.Add(EntityInfos.eiFileProcessing.Get_CollumnName<string>(x => x.OriginalFilename));
        collumns.Add(EntityInfos.eiFileProcessing.Get_CollumnName<byte>(x => x.State));
        collumns.Add(EntityInfos.eiFileProcessing.Get_CollumnName<byte>(x => x.LastDoneState));
        collumns.Add(EntityInfos.eiFileProcessing.Get_CollumnName<string>(x => x.TemporalFilename));
        collumns.Add(EntityInfos.eiFileProcessing.Get_CollumnName<string>(x => x.OutputFilename));


        CRUDHelper.Update(db.db, EntityInfos.eiFileProcessing, entity, collumns, trans);
    }


    /// <summary>
    /// Builds an entity holding only Id and State. Naming just the State column keeps the fresh
    /// entity's default-valued properties out of the listed columns.
    /// </summary>
    public static void Update_State(DBContext db, long id, eFileProcessingState state, IDbTransaction? trans = null)
    {
        FileProcessingEntity entity = new FileProcessingEntity();
        entity.Id = id;
        entity.State = (byte)state;

        List<string> cols = new List<string>();
        cols.Add(EntityInfos.eiFileProcessing.Get_CollumnName<byte>(x => x.State));

        CRUDHelper.Update(db.db, EntityInfos.eiFileProcessing, entity, cols, trans);
    }

    /// <summary>
    /// Same pattern as Update_State, but the single column written is LastDoneState.
    /// </summary>
    public static void Update_LastDoneState(DBContext db, long id, eFileProcessingState state, IDbTransaction? trans = null)
    {
        FileProcessingEntity entity = new FileProcessingEntity();
        entity.Id = id;
        entity.LastDoneState = (byte)state;

        List<string> cols = new List<string>();
        cols.Add(EntityInfos.eiFileProcessing.Get_CollumnName<byte>(x => x.LastDoneState));

        CRUDHelper.Update(db.db, EntityInfos.eiFileProcessing, entity, cols, trans);
    }


    /// <summary>
    /// Sets State and WasSuccessfull together in one update, so both columns are written by a
    /// single CRUDHelper.Update call.
    /// </summary>
    public static void Update_State_WasSucessfull(DBContext db, long id, eFileProcessingState state, bool wasSuccessfull, IDbTransaction? trans = null)
    {
        FileProcessingEntity entity = new FileProcessingEntity();
        entity.Id = id;
        entity.State = (byte)state;
        // WasSuccessfull is stored as a byte, so the bool is converted with
        // Convertors.BoolToNumber, as in Update_WasSucessfull.
        entity.WasSuccessfull = Convertors.BoolToNumber(wasSuccessfull);

        List<string> cols = new List<string>();
        cols.Add(EntityInfos.eiFileProcessing.Get_CollumnName<byte>(x => x.State));
        cols.Add(EntityInfos.eiFileProcessing.Get_CollumnName<byte>(x => x.WasSuccessfull));

        CRUDHelper.Update(db.db, EntityInfos.eiFileProcessing, entity, cols, trans);
    }

    public static void Update_WasSucessfull(DBContext db, long id, bool wasSuccessfull, IDbTransaction? trans = null)
    {
        FileProcessingEntity entity = new FileProcessingEntity();
        entity.Id = id;
        entity.WasSuccessfull = Convertors.BoolToNumber(wasSuccessfull);

        List<string> cols = new List<string>();
        cols.Add(EntityInfos.eiFileProcessing.Get_CollumnName<byte>(x => x.WasSuccessfull));

        CRUDHelper.Update(db.db, EntityInfos.eiFileProcessing, entity, cols, trans);
    }

    /// <summary>
    /// Passes the caller's object and a null column list directly to CRUDHelper.Update. Which
    /// columns are written therefore depends on that helper and on the object's shape.
    /// </summary>
    public static void Update(DBContext db, object? data, IDbTransaction? trans = null)
    {
        CRUDHelper.Update(db.db, EntityInfos.eiFileProcessing, data, null, trans);
    }
    #endregion

    #region del


    public static void Delete(DBContext db, long id, IDbTransaction? trans = null)
    {
        // Projects the entity to an anonymous object carrying only Id, so Id is the only value
        // handed to CRUDHelper.Delete.
        var entity = AnonymeTypeHelper.ToAnonymeObject(new FileProcessingEntity() { Id = id }, x => new
        {
            x.Id
        });

        CRUDHelper.Delete(db.db, EntityInfos.eiFileProcessing, entity, trans);
    }
    #endregion
}
