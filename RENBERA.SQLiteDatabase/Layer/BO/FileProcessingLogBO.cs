/*
 * Reads and writes rows of the file processing log table in SQLite through Dapper. Every method
 * takes a DBContext and an optional transaction, and passes that transaction straight to the query
 * call. Table and column names are never written literally; they are looked up from EntityInfos by
 * property expression. Result rows are filled into entity objects with FillFrom_DapperDynamic and
 * then wrapped in value objects. The grid methods join each log to its file processing row and
 * archivation task, and each list method has a count twin with the same filter code so paging and
 * totals agree; the grouped pair keeps only the latest log of each file processing row.
 */
using RENBERA.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Dapper;

using RENBERA.SQLiteDatabase.Layer.VO.FileProcessingLogVOs;
using RENBERA.SQLiteDatabase.Helpers;
using RENBERA.SQLiteDatabase.Entity;
using RENBERA.SQLiteDatabase.Helpers.DapperHelpers;
using RENBERA.SQLiteDatabase.EntityForSelect.FileProcessingLogEntities;


namespace RENBERA.SQLiteDatabase.Layer.BO
{
  /// <summary>
  /// Holds no state of its own. Each call builds its SQL anew from the entity metadata, so a column
  /// name changed in the entity mapping reaches every query here.
  /// </summary>
  public static class FileProcessingLogBO
  {
  #region Select
    /// <summary>
    /// Returns every log row with all columns, in no defined order because the query has no ORDER
    /// BY. An empty table yields an empty array, not null.
    /// </summary>
    public static FileProcessingLogVO[] GetAll(DBContext db, IDbTransaction trans = null)
    {
      string query = CRUDHelper.GetQuery_SelectAll(EntityInfos.eiFileProcessingLog.GetTableName());
      // The SELECT has no placeholders, hence null for the parameters.
      var rows = db.db.Query(query, null, trans);
      List<FileProcessingLogVO> result = new List<FileProcessingLogVO>();
      foreach (var row in rows)
      {
        // A fresh entity per row keeps values from one row out of the next.
        var dbObj = EntityInfos.eiFileProcessingLog.FillFrom_DapperDynamic(new FileProcessingLogEntity(), row);
        result.Add(new FileProcessingLogVO(dbObj));
      }
      return result.ToArray();
    }

    /// <summary>
    /// Returns the logs of one file processing row, reading only seven columns: CreateDateUtc,
    /// FileProcessingId, State, Id, WasSuccessfull, FileSize and DocumentValidToUtc. ErrorMessage,
    /// ErrorDetail, ValidationLog and SignLog are not selected, so those properties stay at the
    /// entity defaults in the returned VOs. Rows are not filtered on WasSuccessfull, so failed
    /// attempts still appear, only without their error text. No ORDER BY is given.
    /// </summary>
    public static FileProcessingLogVO[] GetAll_WithoutErrors(DBContext db, long processingFileId, IDbTransaction trans = null)
    {
      // CreateDateUtc is looked up with string as the property type because the entity holds it as
      // text; Insert converts it with Convertors.DateTimeISO8601 before writing.
      string createDate = EntityInfos.eiFileProcessingLog.Get_CollumnName<string>(x => x.CreateDateUtc);

      string idName = EntityInfos.eiFileProcessingLog.Get_CollumnName<long>(x => x.FileProcessingId);

      var parameters = new List<KeyValuePair<string, object>>();
      var wheres = new List<string>();

      // The parameter takes the column's own name, so for a column named N the clause reads
      // fpl.[N]=@N and the key added on the next line must be exactly N.
      wheres.Add($"fpl.[{idName}]=@{idName}");
      parameters.Add(new KeyValuePair<string, object>(idName, processingFileId));

      // The list always holds the one clause added above, so the WHERE prefix is always applied
      // here. The join-and-prefix steps have the same shape as in the grid methods.
      string sWhere = string.Empty;
      if (wheres.Count > 0)
      {
        sWhere = string.Join(" AND ", wheres);
      }

      if (!String.IsNullOrEmpty(sWhere))
      {
        sWhere = "WHERE " + sWhere;
      }



      // The fpl alias declared in the FROM clause below must match the prefix on every column
      // listed here.
      string query = $@"SELECT fpl.[{createDate}],fpl.[{EntityInfos.eiFileProcessingLog.Get_CollumnName<long>(x => x.FileProcessingId)}],fpl.[{EntityInfos.eiFileProcessingLog.Get_CollumnName<byte>(x => x.State)}],fpl.[{EntityInfos.eiFileProcessingLog.Get_CollumnName<long>(x => x.Id)}],fpl.[{EntityInfos.eiFileProcessingLog.Get_CollumnName<byte>(x => x.WasSuccessfull)}],fpl.[{EntityInfos.eiFileProcessingLog.Get_CollumnName<long>(x => x.FileSize)}],fpl.[{EntityInfos.eiFileProcessingLog.Get_CollumnName<string>(x => x.DocumentValidToUtc)}] ";

      query += $@" FROM [{EntityInfos.eiFileProcessingLog.GetTableName()}] fpl
                  {sWhere}
                  ";


      // Dapper takes the list of key/value pairs as named parameters, one per key, so each @name
      // in the SQL needs a key of the same name.
      var rows = db.db.Query(query, parameters, trans);
      var result = new List<FileProcessingLogVO>();

      foreach (var row in rows)
      {
        var dbObj = EntityInfos.eiFileProcessingLog.FillFrom_DapperDynamic(new FileProcessingLogEntity(), row);
        result.Add(new FileProcessingLogVO(dbObj));
      }
      return result.ToArray();
    }

    /// <summary>
    /// Looks up one log by its Id column.
    /// </summary>
    public static FileProcessingLogVO Get(DBContext db, long id, IDbTransaction trans = null)
    {
      string logId = EntityInfos.eiFileProcessingLog.Get_CollumnName<long>(x => x.Id);

      var parameters = new List<KeyValuePair<string, object>>();
      parameters.Add(new KeyValuePair<string, object>(logId, id));

      // The Id column name is passed both as the column to compare and as the parameter name, so
      // the parameter key added above must be that same name.
      string query = CRUDHelper.GetQuery_SelectAll_ByColumn(EntityInfos.eiFileProcessingLog.GetTableName(),
        logId, logId);

      // When no row matches, QueryFirstOrDefault gives null and the method returns null rather
      // than an empty VO.
      var row = db.db.QueryFirstOrDefault(query, parameters, trans);
      if (row == null)
        return null;

      var dbObj = EntityInfos.eiFileProcessingLog.FillFrom_DapperDynamic(new FileProcessingLogEntity(), row);
      return new FileProcessingLogVO(dbObj);
    }
    #endregion Select

    #region Insert
    /// <summary>
    /// Copies the VO onto a new entity, writes it, and returns entity.Id as it stands after
    /// CRUDHelper.Insert. The returned value is the new row's key only if that helper writes the
    /// key back onto the entity.
    /// </summary>
    public static long Insert(DBContext db, FileProcessingLogVO data, IDbTransaction trans = null)
    {
      var entity = new FileProcessingLogEntity();
      data.FillTo(entity);

      // Runs after FillTo, so the ISO 8601 text produced here replaces whatever FillTo put into
      // CreateDateUtc; placed above FillTo, the copy would overwrite it. Text in one fixed ISO
      // 8601 form sorts in time order. The create date range filters and the latest-log subquery
      // compare this column as text.
      entity.CreateDateUtc = Convertors.DateTimeISO8601(data.CreateDateUtc);

      CRUDHelper.Insert(db.db, EntityInfos.eiFileProcessingLog, entity, trans);
      return entity.Id;
    }
    #endregion Insert

    #region Update    
    /// <summary>
    /// Writes a VO back onto its row with CRUDHelper.Update, passing only seven column names:
    /// State, ErrorMessage, WasSuccessfull, FileProcessingId, ErrorDetail, FileSize and
    /// DocumentValidToUtc. CreateDateUtc, ValidationLog and SignLog are not in that list. The two
    /// logs are written by Update_ValidationLog and Update_SignLog.
    /// </summary>
    public static void Update(DBContext db, FileProcessingLogVO data, IDbTransaction trans = null)
    {
      var entity = new FileProcessingLogEntity();
      // Id is taken from the VO explicitly, so the row key is set even if FillTo does not copy Id.
      entity.Id = data.Id;
      data.FillTo(entity);

      var allowedColumns = new List<string>();
      allowedColumns.Add(EntityInfos.eiFileProcessingLog.Get_CollumnName<byte>(x => x.State));
      allowedColumns.Add(EntityInfos.eiFileProcessingLog.Get_CollumnName<string>(x => x.ErrorMessage));
      allowedColumns.Add(EntityInfos.eiFileProcessingLog.Get_CollumnName<byte>(x => x.WasSuccessfull));
      allowedColumns.Add(EntityInfos.eiFileProcessingLog.Get_CollumnName<long>(x => x.FileProcessingId));
      allowedColumns.Add(EntityInfos.eiFileProcessingLog.Get_CollumnName<string>(x => x.ErrorDetail));
      allowedColumns.Add(EntityInfos.eiFileProcessingLog.Get_CollumnName<long>(x => x.FileSize));
      allowedColumns.Add(EntityInfos.eiFileProcessingLog.Get_CollumnName<string>(x => x.DocumentValidToUtc));

      CRUDHelper.Update(db.db, EntityInfos.eiFileProcessingLog, entity, allowedColumns, trans);
    }

    /// <summary>
    /// Writes only the ValidationLog column of row dbId. Every other property of the fresh entity
    /// holds its default, so adding a name to the column list would send that column to
    /// CRUDHelper.Update with a default value.
    /// </summary>
    public static void Update_ValidationLog(DBContext db, long dbId, string validationLog, IDbTransaction trans = null)
    {
      var entity = new FileProcessingLogEntity();
      entity.ValidationLog = validationLog;
      entity.Id = dbId;

      var allowedColumns = new List<string>();
      allowedColumns.Add(EntityInfos.eiFileProcessingLog.Get_CollumnName<string>(x => x.ValidationLog));
      

      CRUDHelper.Update(db.db, EntityInfos.eiFileProcessingLog, entity, allowedColumns, trans);
    }

    /// <summary>
    /// Same pattern as Update_ValidationLog, but for the SignLog column. A null signLog is assigned
    /// to the entity as given.
    /// </summary>
    public static void Update_SignLog(DBContext db, long dbId, string signLog, IDbTransaction trans = null)
    {
      var entity = new FileProcessingLogEntity();
      entity.SignLog = signLog;
      entity.Id = dbId;


      var allowedColumns = new List<string>();

      allowedColumns.Add(EntityInfos.eiFileProcessingLog.Get_CollumnName<string>(x => x.SignLog));
      

      CRUDHelper.Update(db.db, EntityInfos.eiFileProcessingLog, entity, allowedColumns, trans);
    }

    /// <summary>
    /// Passes any object to CRUDHelper.Update, with the entity type fixed by the type argument and
    /// null in place of a column list. A variable typed FileProcessingLogVO binds to the typed
    /// overload above, because that is the more specific match. The same VO held in an object
    /// variable comes here instead.
    /// </summary>
    public static void Update(DBContext db, object data, IDbTransaction trans = null)
    {
      CRUDHelper.Update<FileProcessingLogEntity>(db.db, EntityInfos.eiFileProcessingLog, data, null, trans);
    }



    #endregion Update

    #region Delete

    /// <summary>
    /// Deletes one row by Id. The entity is reduced to an anonymous object holding only Id, so
    /// CRUDHelper.Delete receives that single property rather than the whole entity with its
    /// default values.
    /// </summary>
    public static void Delete(DBContext db, long id, IDbTransaction trans = null)
    {
      var entity = AnonymeTypeHelper.ToAnonymeObject(new FileProcessingLogEntity { Id = id }
        , x =>
        {
          return new
          {
            x.Id
          };
        });

      CRUDHelper.Delete(db.db, EntityInfos.eiFileProcessingLog, entity, trans);
    }

    /// <summary>
    /// Removes every log belonging to one file processing row with a single DELETE. When none
    /// match, SQLite deletes nothing and the statement still succeeds.
    /// </summary>
    public static void DeleteBy_FileProcessingId(DBContext db, long fileProcessingId, IDbTransaction trans = null)
    {
      string idName = EntityInfos.eiFileProcessingLog.Get_CollumnName<long>(x => x.FileProcessingId);

      var  sqlWheres = new List<string>();

      // Unlike the grid queries, this statement has no table alias, so the column is referenced
      // bare.
      sqlWheres.Add($"[{idName}]=@{idName}");

      string sWhere = string.Join(" AND ", sqlWheres);

      var sbQuery = new StringBuilder();
      sbQuery.AppendFormat($"DELETE FROM [{EntityInfos.eiFileProcessingLog.GetTableName()}] ");
      sbQuery.AppendFormat($"WHERE {sWhere}");

      string query = sbQuery.ToString();

      var queryParameters = new List<KeyValuePair<string, object>>();
      queryParameters.Add(new KeyValuePair<string, object>(idName, fileProcessingId));
      var rows = db.db.Execute(query , queryParameters, trans);
    }

    #endregion Delete

    #region JoinFunctions By RENBERA
    /// <summary>
    /// Returns one page of log rows for a grid, highest log Id first, each joined to its file
    /// processing row (alias fp) and archivation task (alias at). Each filter argument adds one AND
    /// clause when set. With every filter unset and each flag pair equal, the WHERE is dropped and
    /// all joined rows come back. The log filters test fpl columns, while fpCurrStateProcessing and
    /// the curr flags test the file processing row's own State and WasSuccessfull.
    /// </summary>
    public static Get_ForGridResultVO[] Get_ForGrid(DBContext db,
            DateTime? utcFrom, DateTime? utcTo,
            long? ataskId, long? taskFileId, string fileName,
            eFileProcessingLogState? fplStateProcessing, bool resultOk, bool resultError,
            eFileProcessingState? fpCurrStateProcessing, bool currResultOk, bool currResultError,
      int? take, int? skip,
      IDbTransaction trans = null)
    {
      string createDate = EntityInfos.eiFileProcessingLog.Get_CollumnName<string>(x => x.CreateDateUtc);

      // File processing column names are looked up on eiFileProcessing and log column names on
      // eiFileProcessingLog. Each name is then used both in the SQL and as its parameter key.
      string taskInternalKey = EntityInfos.eiFileProcessing.Get_CollumnName<long>(x => x.ArchivationTaskId);
      string idInternalKey = EntityInfos.eiFileProcessing.Get_CollumnName<long>(x => x.Id);

      string fileStateInternalKey = EntityInfos.eiFileProcessing.Get_CollumnName<byte>(x => x.State);
      string logStateSuccessfullKey = EntityInfos.eiFileProcessingLog.Get_CollumnName<byte>(x => x.WasSuccessfull);
      string fileStateSuccessfullKey = EntityInfos.eiFileProcessing.Get_CollumnName<byte>(x => x.WasSuccessfull);

      string ColId_LogState = EntityInfos.eiFileProcessingLog.Get_CollumnName<byte>(x => x.State);

      string currOriginalName = EntityInfos.eiFileProcessing.Get_CollumnName<string>(x => x.OriginalFilename);

      var parameters = new List<KeyValuePair<string, object>>();
      var wheres = new List<string>();

      // A set fileName matches anywhere inside the file processing row's OriginalFilename: it is
      // escaped by Other.EscapeTextForLike and wrapped in %, so invoice becomes %invoice%. The
      // clause declares '#' as the LIKE escape character, so that helper's escaping and this
      // ESCAPE must use the same character. A null or empty string adds no filter.
      if (!string.IsNullOrEmpty(fileName))
      {
        string valFileName = Other.EscapeTextForLike(fileName);
        valFileName = "%" + valFileName + "%";
        wheres.Add($"fp.[{currOriginalName}] like @{currOriginalName} ESCAPE '#'");
        parameters.Add(new KeyValuePair<string, object>(currOriginalName, valFileName));
      }

      // The from and to bounds are both inclusive.
      if (utcFrom != null)
      {
        wheres.Add($"fpl.[{createDate}]>=@{createDate}");
        parameters.Add(new KeyValuePair<string, object>(createDate, utcFrom.Value));
      }

      // The upper bound reuses the column but gets its parameter name with 2 appended, because the
      // lower bound already took the bare name. With both bounds set, the query holds @N and @N2
      // for column N; the same key twice would clash.
      if (utcTo != null)
      {
        var valName = createDate + "2";
        wheres.Add($"fpl.[{createDate}]<=@{valName}");
        parameters.Add(new KeyValuePair<string, object>(valName, utcTo.Value));
      }

      if (ataskId != null)
      {        
        wheres.Add($"fp.[{taskInternalKey}]=@{taskInternalKey}");
        parameters.Add(new KeyValuePair<string, object>(taskInternalKey, ataskId.Value));
      }

      if (taskFileId != null)
      {
        wheres.Add($"fp.[{idInternalKey}]=@{idInternalKey}");
        parameters.Add(new KeyValuePair<string, object>(idInternalKey, taskFileId.Value));
      }

      // The enum is cast to byte to match the byte-typed State column, so the parameter compares
      // as a number.
      if (fplStateProcessing != null)
      {
        wheres.Add($"fpl.[{ColId_LogState}]=@{ColId_LogState}");
        parameters.Add(new KeyValuePair<string, object>(ColId_LogState, (byte)fplStateProcessing.Value));
      }

      // The two result flags pick which WasSuccessfull value to keep. Both true adds nothing;
      // error only adds WasSuccessfull = BoolToNumber(false); ok only adds BoolToNumber(true).
      // Both false reaches neither inner branch and also adds nothing, so it behaves the same as
      // asking for all results.
      if (!(resultError == true && resultOk == true))
      {
        if (resultError == true && resultOk == false)
        {
          wheres.Add($"fpl.[{logStateSuccessfullKey}]=@{logStateSuccessfullKey}");
          parameters.Add(new KeyValuePair<string, object>(logStateSuccessfullKey, Convertors.BoolToNumber(false)));
        }
        if (resultError == false && resultOk == true)
        {
          wheres.Add($"fpl.[{logStateSuccessfullKey}]=@{logStateSuccessfullKey}");
          parameters.Add(new KeyValuePair<string, object>(logStateSuccessfullKey, Convertors.BoolToNumber(true)));
        }
      }

      // fp.State gets a 2 suffix on its parameter name while fpl.State uses the bare name. If both
      // tables map State to the same column name, the two keys would otherwise collide. The
      // WasSuccessfull pair below is handled the same way.
      if (fpCurrStateProcessing != null)
      {
        var valName = fileStateInternalKey + "2";
        wheres.Add($"fp.[{fileStateInternalKey}]=@{valName}");
        parameters.Add(new KeyValuePair<string, object>(valName, (byte)fpCurrStateProcessing.Value));
      }

      if (!(currResultError == true && currResultOk == true))
      {
        var valName = fileStateSuccessfullKey + "2";
        if (currResultError == true && currResultOk == false)
        {
          wheres.Add($"fp.[{fileStateSuccessfullKey}]=@{valName}");
          parameters.Add(new KeyValuePair<string, object>(valName, Convertors.BoolToNumber(false)));
        }
        if (currResultError == false && currResultOk == true)
        {
          wheres.Add($"fp.[{fileStateSuccessfullKey}]=@{valName}");
          parameters.Add(new KeyValuePair<string, object>(valName, Convertors.BoolToNumber(true)));
        }
      }

      // take and skip are written into the SQL as numbers rather than as parameters. SQLite
      // accepts OFFSET only after LIMIT, and LIMIT -1 there means no limit. So take 20, skip 40
      // gives LIMIT 20 OFFSET 40; take null, skip 40 gives LIMIT -1 OFFSET 40; take 20, skip null
      // gives LIMIT 20; both null gives no clause.
      string sLimit = string.Empty;
      if (take != null)
      {
        sLimit += "LIMIT " + take.Value;
      }
      if (skip != null)
      {
        sLimit += (take == null ? "LIMIT -1" : "") + " OFFSET " + skip.Value;
      }

      string sWhere = string.Empty;
      if (wheres.Count > 0)
      {
        sWhere = string.Join(" AND ", wheres);
      }

      if (!String.IsNullOrEmpty(sWhere))
      {
        sWhere = "WHERE " + sWhere;
      }

      // Unlike GetAll_WithoutErrors, this list reads ErrorMessage. It also adds the task's Id
      // under the alias ATaskId, read into the list item type.
      string query = $@"SELECT fpl.[{createDate}],fpl.[{EntityInfos.eiFileProcessingLog.Get_CollumnName<string>(x => x.ErrorMessage)}],fpl.[{EntityInfos.eiFileProcessingLog.Get_CollumnName<long>(x => x.FileProcessingId)}],fpl.[{EntityInfos.eiFileProcessingLog.Get_CollumnName<byte>(x => x.State)}],fpl.[{EntityInfos.eiFileProcessingLog.Get_CollumnName<long>(x => x.Id)}],fpl.[{EntityInfos.eiFileProcessingLog.Get_CollumnName<byte>(x => x.WasSuccessfull)}],fpl.[{EntityInfos.eiFileProcessingLog.Get_CollumnName<long>(x => x.FileSize)}],fpl.[{EntityInfos.eiFileProcessingLog.Get_CollumnName<string>(x => x.DocumentValidToUtc)}],at.[{EntityInfos.eiArchivationTask.Get_CollumnName<long>(x => x.Id)}] as ATaskId";

      // The inner joins drop any log whose file processing row, or that row's archivation task, is
      // missing. Paging with skip depends on the ORDER BY; without it, SQLite gives no defined
      // order from one page to the next.
      query += $@" FROM [{EntityInfos.eiFileProcessingLog.GetTableName()}] fpl
                  INNER JOIN [{EntityInfos.eiFileProcessing.GetTableName()}] fp ON fpl.[{EntityInfos.eiFileProcessingLog.Get_CollumnName<long>(x=> x.FileProcessingId)}] = fp.[{EntityInfos.eiFileProcessing.Get_CollumnName<long>(x => x.Id)}]
                  INNER JOIN [{EntityInfos.eiArchivationTask.GetTableName()}] at ON fp.[{EntityInfos.eiFileProcessing.Get_CollumnName<long>(x => x.ArchivationTaskId)}] = at.[{EntityInfos.eiArchivationTask.Get_CollumnName<long>(x => x.Id)}]
                  {sWhere}
                  ORDER BY fpl.[{EntityInfos.eiFileProcessingLog.Get_CollumnName<long>(x => x.Id)}] DESC 
                  {sLimit}";
                    

      var rows = db.db.Query(query, parameters, trans);
      var result = new List<Get_ForGridResultVO>();

      // The mapping for FileProcessingLogListItem is created once per call, before the loop, and
      // reused for every row.
      var entityInfo = EntityInfo<FileProcessingLogListItem>.Create();

      foreach (var row in rows)
      {
        var dbObj = entityInfo.FillFrom_DapperDynamic(new FileProcessingLogListItem(), row);
        result.Add(new Get_ForGridResultVO(dbObj));
      }
      return result.ToArray();
    }


    /// <summary>
    /// Counts the rows Get_ForGrid would return without take and skip. The filter code is the same
    /// line for line, so a filter added or changed in one method must be mirrored in the other, or
    /// page totals will disagree with the pages.
    /// </summary>
    public static int Get_ForGridCount(DBContext db,
            DateTime? utcFrom, DateTime? utcTo,
            long? ataskId, long? taskFileId, string fileName,
            eFileProcessingLogState? fplStateProcessing, bool resultOk, bool resultError,
            eFileProcessingState? fpCurrStateProcessing, bool currResultOk, bool currResultError,
      IDbTransaction trans = null)
    {
      string createDate = EntityInfos.eiFileProcessingLog.Get_CollumnName<string>(x => x.CreateDateUtc);

      string taskInternalKey = EntityInfos.eiFileProcessing.Get_CollumnName<long>(x => x.ArchivationTaskId);
      string idInternalKey = EntityInfos.eiFileProcessing.Get_CollumnName<long>(x => x.Id);

      string fileStateInternalKey = EntityInfos.eiFileProcessing.Get_CollumnName<byte>(x => x.State);
      string logStateSuccessfullKey = EntityInfos.eiFileProcessingLog.Get_CollumnName<byte>(x => x.WasSuccessfull);
      string fileStateSuccessfullKey = EntityInfos.eiFileProcessing.Get_CollumnName<byte>(x => x.WasSuccessfull);

      string ColId_LogState = EntityInfos.eiFileProcessingLog.Get_CollumnName<byte>(x => x.State);

      string currOriginalName = EntityInfos.eiFileProcessing.Get_CollumnName<string>(x => x.OriginalFilename);

      var parameters = new List<KeyValuePair<string, object>>();
      var wheres = new List<string>();

      if (!string.IsNullOrEmpty(fileName))
      {
        string valFileName = Other.EscapeTextForLike(fileName);
        valFileName = "%" + valFileName + "%";
        wheres.Add($"fp.[{currOriginalName}] like @{currOriginalName} ESCAPE '#'");
        parameters.Add(new KeyValuePair<string, object>(currOriginalName, valFileName));
      }

      if (utcFrom != null)
      {
        wheres.Add($"fpl.[{createDate}]>=@{createDate}");
        parameters.Add(new KeyValuePair<string, object>(createDate, utcFrom.Value));
      }

      if (utcTo != null)
      {
        var valName = createDate + "2";
        wheres.Add($"fpl.[{createDate}]<=@{valName}");
        parameters.Add(new KeyValuePair<string, object>(valName, utcTo.Value));
      }

      if (ataskId != null)
      {
        wheres.Add($"fp.[{taskInternalKey}]=@{taskInternalKey}");
        parameters.Add(new KeyValuePair<string, object>(taskInternalKey, ataskId.Value));
      }

      if (taskFileId != null)
      {
        wheres.Add($"fp.[{idInternalKey}]=@{idInternalKey}");
        parameters.Add(new KeyValuePair<string, object>(idInternalKey, taskFileId.Value));
      }

      if (fplStateProcessing != null)
      {
        wheres.Add($"fpl.[{ColId_LogState}]=@{ColId_LogState}");
        parameters.Add(new KeyValuePair<string, object>(ColId_LogState, (byte)fplStateProcessing.Value));
      }

      if (!(resultError == true && resultOk == true))
      {
        if (resultError == true && resultOk == false)
        {
          wheres.Add($"fpl.[{logStateSuccessfullKey}]=@{logStateSuccessfullKey}");
          parameters.Add(new KeyValuePair<string, object>(logStateSuccessfullKey, Convertors.BoolToNumber(false)));
        }
        if (resultError == false && resultOk == true)
        {
          wheres.Add($"fpl.[{logStateSuccessfullKey}]=@{logStateSuccessfullKey}");
          parameters.Add(new KeyValuePair<string, object>(logStateSuccessfullKey, Convertors.BoolToNumber(true)));
        }
      }

      if (fpCurrStateProcessing != null)
      {
        var valName = fileStateInternalKey + "2";
        wheres.Add($"fp.[{fileStateInternalKey}]=@{valName}");
        parameters.Add(new KeyValuePair<string, object>(valName, (byte)fpCurrStateProcessing.Value));
      }

      if (!(currResultError == true && currResultOk == true))
      {
        var valName = fileStateSuccessfullKey + "2";
        if (currResultError == true && currResultOk == false)
        {
          wheres.Add($"fp.[{fileStateSuccessfullKey}]=@{valName}");
          parameters.Add(new KeyValuePair<string, object>(valName, Convertors.BoolToNumber(false)));
        }
        if (currResultError == false && currResultOk == true)
        {
          wheres.Add($"fp.[{fileStateSuccessfullKey}]=@{valName}");
          parameters.Add(new KeyValuePair<string, object>(valName, Convertors.BoolToNumber(true)));
        }
      }



      string sWhere = string.Empty;
      if (wheres.Count > 0)
      {
        sWhere = string.Join(" AND ", wheres);
      }

      // COUNT(*) is aliased as count so the value can be read by that key below.
      string query = "SELECT COUNT(*) as count";
      if (!String.IsNullOrEmpty(sWhere))
      {
        sWhere = "WHERE " + sWhere;
      }


      query += $@" FROM [{EntityInfos.eiFileProcessingLog.GetTableName()}] fpl
                  INNER JOIN [{EntityInfos.eiFileProcessing.GetTableName()}] fp ON fpl.[{EntityInfos.eiFileProcessingLog.Get_CollumnName<long>(x => x.FileProcessingId)}] = fp.[{EntityInfos.eiFileProcessing.Get_CollumnName<long>(x => x.Id)}]
                  INNER JOIN [{EntityInfos.eiArchivationTask.GetTableName()}] at ON fp.[{EntityInfos.eiFileProcessing.Get_CollumnName<long>(x => x.ArchivationTaskId)}] = at.[{EntityInfos.eiArchivationTask.Get_CollumnName<long>(x => x.Id)}]
                  {sWhere}
                  ";

      // COUNT(*) without GROUP BY always returns exactly one row, so rows[0] exists even when
      // nothing matches, and then it holds 0.
      var rows = db.db.Query(query, parameters, trans).ToArray();
      // The dynamic row is read as a dictionary. SQLite returns the count as a 64-bit integer, so
      // the boxed value is unboxed to long first; casting the boxed long straight to int would
      // throw InvalidCastException.
      return (int)(long)(rows[0] as IDictionary<string, object>)["count"];
    }


    /// <summary>
    /// Works like Get_ForGrid, but over at most one log per file processing row, the one chosen by
    /// Get_GrupedIdsAsSourceQuery, and with an extra DocumentValidToUtc range. The filters run
    /// after that choice. If a file's chosen log is a success and only resultError is set, the file
    /// drops out entirely rather than showing an older failed log.
    /// </summary>
    public static Get_ForGridResultVO[] Get_GroupedForGrid(DBContext db,
            DateTime? utcFrom, DateTime? utcTo,
            long? ataskId, long? taskFileId, string fileName,
            eFileProcessingLogState? fplStateProcessing, bool resultOk, bool resultError,
            eFileProcessingState? fpCurrStateProcessing, bool currResultOk, bool currResultError,
            DateTime? utcValidFrom, DateTime? utcValidTo,
      int? take, int? skip,
      IDbTransaction trans = null)
    {
      string createDate = EntityInfos.eiFileProcessingLog.Get_CollumnName<string>(x => x.CreateDateUtc);
      // DocumentValidToUtc is a string property, so the valid-from and valid-to bounds are
      // compared against its stored text.
      string validTo = EntityInfos.eiFileProcessingLog.Get_CollumnName<string>(x => x.DocumentValidToUtc);

      string taskInternalKey = EntityInfos.eiFileProcessing.Get_CollumnName<long>(x => x.ArchivationTaskId);
      string idInternalKey = EntityInfos.eiFileProcessing.Get_CollumnName<long>(x => x.Id);

      string fileStateInternalKey = EntityInfos.eiFileProcessing.Get_CollumnName<byte>(x => x.State);
      string logStateSuccessfullKey = EntityInfos.eiFileProcessingLog.Get_CollumnName<byte>(x => x.WasSuccessfull);
      string fileStateSuccessfullKey = EntityInfos.eiFileProcessing.Get_CollumnName<byte>(x => x.WasSuccessfull);

      string ColId_LogState = EntityInfos.eiFileProcessingLog.Get_CollumnName<byte>(x => x.State);

      string currOriginalName = EntityInfos.eiFileProcessing.Get_CollumnName<string>(x => x.OriginalFilename);

      var parameters = new List<KeyValuePair<string, object>>();
      var wheres = new List<string>();

      if (!string.IsNullOrEmpty(fileName))
      {
        string valFileName = Other.EscapeTextForLike(fileName);
        valFileName = "%" + valFileName + "%";
        wheres.Add($"fp.[{currOriginalName}] like @{currOriginalName} ESCAPE '#'");
        parameters.Add(new KeyValuePair<string, object>(currOriginalName, valFileName));
      }

      if (utcFrom != null)
      {
        wheres.Add($"fpl.[{createDate}]>=@{createDate}");
        parameters.Add(new KeyValuePair<string, object>(createDate, utcFrom.Value));
      }

      if (utcTo != null)
      {
        var valName = createDate + "2";
        wheres.Add($"fpl.[{createDate}]<=@{valName}");
        parameters.Add(new KeyValuePair<string, object>(valName, utcTo.Value));
      }

      // The valid bounds follow the create date pattern: both are inclusive, and the upper one
      // uses the 2-suffixed parameter name.
      if (utcValidFrom != null)
      {
        wheres.Add($"fpl.[{validTo}]>=@{validTo}");
        parameters.Add(new KeyValuePair<string, object>(validTo, utcValidFrom.Value));
      }

      if (utcValidTo != null)
      {
        var valName = validTo + "2";
        wheres.Add($"fpl.[{validTo}]<=@{valName}");
        parameters.Add(new KeyValuePair<string, object>(valName, utcValidTo.Value));
      }

      if (ataskId != null)
      {
        wheres.Add($"fp.[{taskInternalKey}]=@{taskInternalKey}");
        parameters.Add(new KeyValuePair<string, object>(taskInternalKey, ataskId.Value));
      }

      if (taskFileId != null)
      {
        wheres.Add($"fp.[{idInternalKey}]=@{idInternalKey}");
        parameters.Add(new KeyValuePair<string, object>(idInternalKey, taskFileId.Value));
      }

      if (fplStateProcessing != null)
      {
        wheres.Add($"fpl.[{ColId_LogState}]=@{ColId_LogState}");
        parameters.Add(new KeyValuePair<string, object>(ColId_LogState, (byte)fplStateProcessing.Value));
      }

      if (!(resultError == true && resultOk == true))
      {
        if (resultError == true && resultOk == false)
        {
          wheres.Add($"fpl.[{logStateSuccessfullKey}]=@{logStateSuccessfullKey}");
          parameters.Add(new KeyValuePair<string, object>(logStateSuccessfullKey, Convertors.BoolToNumber(false)));
        }
        if (resultError == false && resultOk == true)
        {
          wheres.Add($"fpl.[{logStateSuccessfullKey}]=@{logStateSuccessfullKey}");
          parameters.Add(new KeyValuePair<string, object>(logStateSuccessfullKey, Convertors.BoolToNumber(true)));
        }
      }

      if (fpCurrStateProcessing != null)
      {
        var valName = fileStateInternalKey + "2";
        wheres.Add($"fp.[{fileStateInternalKey}]=@{valName}");
        parameters.Add(new KeyValuePair<string, object>(valName, (byte)fpCurrStateProcessing.Value));
      }

      if (!(currResultError == true && currResultOk == true))
      {
        var valName = fileStateSuccessfullKey + "2";
        if (currResultError == true && currResultOk == false)
        {
          wheres.Add($"fp.[{fileStateSuccessfullKey}]=@{valName}");
          parameters.Add(new KeyValuePair<string, object>(valName, Convertors.BoolToNumber(false)));
        }
        if (currResultError == false && currResultOk == true)
        {
          wheres.Add($"fp.[{fileStateSuccessfullKey}]=@{valName}");
          parameters.Add(new KeyValuePair<string, object>(valName, Convertors.BoolToNumber(true)));
        }
      }

      string sLimit = string.Empty;
      if (take != null)
      {
        sLimit += "LIMIT " + take.Value;
      }
      if (skip != null)
      {
        sLimit += (take == null ? "LIMIT -1" : "") + " OFFSET " + skip.Value;
      }

      string sWhere = string.Empty;
      if (wheres.Count > 0)
      {
        sWhere = string.Join(" AND ", wheres);
      }

      if (!String.IsNullOrEmpty(sWhere))
      {
        sWhere = "WHERE " + sWhere;
      }

      string query = $@"SELECT fpl.[{createDate}],fpl.[{EntityInfos.eiFileProcessingLog.Get_CollumnName<string>(x => x.ErrorMessage)}],fpl.[{EntityInfos.eiFileProcessingLog.Get_CollumnName<long>(x => x.FileProcessingId)}],fpl.[{EntityInfos.eiFileProcessingLog.Get_CollumnName<byte>(x => x.State)}],fpl.[{EntityInfos.eiFileProcessingLog.Get_CollumnName<long>(x => x.Id)}],fpl.[{EntityInfos.eiFileProcessingLog.Get_CollumnName<byte>(x => x.WasSuccessfull)}],fpl.[{EntityInfos.eiFileProcessingLog.Get_CollumnName<long>(x => x.FileSize)}],fpl.[{EntityInfos.eiFileProcessingLog.Get_CollumnName<string>(x => x.DocumentValidToUtc)}],at.[{EntityInfos.eiArchivationTask.Get_CollumnName<long>(x => x.Id)}] as ATaskId";

      // dfg holds one row per file processing row: its id and the chosen log id. A file with no
      // logs gets a null ProcessFileLogId, which matches no log in the inner join, so such files
      // never appear.
      query += $@" FROM ({Get_GrupedIdsAsSourceQuery()}) dfg
                  INNER JOIN [{EntityInfos.eiFileProcessingLog.GetTableName()}] fpl ON dfg.ProcessFileLogId = fpl.[{EntityInfos.eiFileProcessingLog.Get_CollumnName<long>(x => x.Id)}]  
                  INNER JOIN [{EntityInfos.eiFileProcessing.GetTableName()}] fp ON dfg.id = fp.[{EntityInfos.eiFileProcessing.Get_CollumnName<long>(x => x.Id)}]
                  INNER JOIN [{EntityInfos.eiArchivationTask.GetTableName()}] at ON fp.[{EntityInfos.eiFileProcessing.Get_CollumnName<long>(x => x.ArchivationTaskId)}] = at.[{EntityInfos.eiArchivationTask.Get_CollumnName<long>(x => x.Id)}]
                  {sWhere}
                  ORDER BY fpl.[{EntityInfos.eiFileProcessingLog.Get_CollumnName<long>(x => x.Id)}] DESC 
                  {sLimit}";


      var rows = db.db.Query(query, parameters, trans);
      var result = new List<Get_ForGridResultVO>();

      var entityInfo = EntityInfo<FileProcessingLogListItem>.Create();

      foreach (var row in rows)
      {
        var dbObj = entityInfo.FillFrom_DapperDynamic(new FileProcessingLogListItem(), row);
        result.Add(new Get_ForGridResultVO(dbObj));
      }
      return result.ToArray();
    }


/// <summary>
/// Mozna je dostaneme log, ktery nema posledni stav s errorem!!!
/// Protoze na zpracujici soubor muze byt vsechno ok i v tom pripade, ze dosel k prelomu do GoingToReject a o tom podal log
/// </summary>
    public static int Get_GroupedForGridCount(DBContext db,
            DateTime? utcFrom, DateTime? utcTo,
            long? ataskId, long? taskFileId, string fileName,
            eFileProcessingLogState? fplStateProcessing, bool resultOk, bool resultError,
            eFileProcessingState? fpCurrStateProcessing, bool currResultOk, bool currResultError,
            DateTime? utcValidFrom, DateTime? utcValidTo,
      IDbTransaction trans = null)
    {
      // Counts what Get_GroupedForGrid returns without take and skip, using the same filters and
      // the same grouped source. Changes to the filters or to the FROM clause must be made in both
      // methods.
      string createDate = EntityInfos.eiFileProcessingLog.Get_CollumnName<string>(x => x.CreateDateUtc);
      string validTo = EntityInfos.eiFileProcessingLog.Get_CollumnName<string>(x => x.DocumentValidToUtc);

      string taskInternalKey = EntityInfos.eiFileProcessing.Get_CollumnName<long>(x => x.ArchivationTaskId);
      string idInternalKey = EntityInfos.eiFileProcessing.Get_CollumnName<long>(x => x.Id);

      string fileStateInternalKey = EntityInfos.eiFileProcessing.Get_CollumnName<byte>(x => x.State);
      string logStateSuccessfullKey = EntityInfos.eiFileProcessingLog.Get_CollumnName<byte>(x => x.WasSuccessfull);
      string fileStateSuccessfullKey = EntityInfos.eiFileProcessing.Get_CollumnName<byte>(x => x.WasSuccessfull);

      string ColId_LogState = EntityInfos.eiFileProcessingLog.Get_CollumnName<byte>(x => x.State);

      string currOriginalName = EntityInfos.eiFileProcessing.Get_CollumnName<string>(x => x.OriginalFilename);

      var parameters = new List<KeyValuePair<string, object>>();
      var wheres = new List<string>();

      if (!string.IsNullOrEmpty(fileName))
      {
        string valFileName = Other.EscapeTextForLike(fileName);
        valFileName = "%" + valFileName + "%";
        wheres.Add($"fp.[{currOriginalName}] like @{currOriginalName} ESCAPE '#'");
        parameters.Add(new KeyValuePair<string, object>(currOriginalName, valFileName));
      }

      if (utcFrom != null)
      {
        wheres.Add($"fpl.[{createDate}]>=@{createDate}");
        parameters.Add(new KeyValuePair<string, object>(createDate, utcFrom.Value));
      }

      if (utcTo != null)
      {
        var valName = createDate + "2";
        wheres.Add($"fpl.[{createDate}]<=@{valName}");
        parameters.Add(new KeyValuePair<string, object>(valName, utcTo.Value));
      }

      if (utcValidFrom != null)
      {
        wheres.Add($"fpl.[{validTo}]>=@{validTo}");
        parameters.Add(new KeyValuePair<string, object>(validTo, utcValidFrom.Value));
      }

      if (utcValidTo != null)
      {
        var valName = validTo + "2";
        wheres.Add($"fpl.[{validTo}]<=@{valName}");
        parameters.Add(new KeyValuePair<string, object>(valName, utcValidTo.Value));
      }

      if (ataskId != null)
      {
        wheres.Add($"fp.[{taskInternalKey}]=@{taskInternalKey}");
        parameters.Add(new KeyValuePair<string, object>(taskInternalKey, ataskId.Value));
      }

      if (taskFileId != null)
      {
        wheres.Add($"fp.[{idInternalKey}]=@{idInternalKey}");
        parameters.Add(new KeyValuePair<string, object>(idInternalKey, taskFileId.Value));
      }

      if (fplStateProcessing != null)
      {
        wheres.Add($"fpl.[{ColId_LogState}]=@{ColId_LogState}");
        parameters.Add(new KeyValuePair<string, object>(ColId_LogState, (byte)fplStateProcessing.Value));
      }

      if (!(resultError == true && resultOk == true))
      {
        if (resultError == true && resultOk == false)
        {
          wheres.Add($"fpl.[{logStateSuccessfullKey}]=@{logStateSuccessfullKey}");
          parameters.Add(new KeyValuePair<string, object>(logStateSuccessfullKey, Convertors.BoolToNumber(false)));
        }
        if (resultError == false && resultOk == true)
        {
          wheres.Add($"fpl.[{logStateSuccessfullKey}]=@{logStateSuccessfullKey}");
          parameters.Add(new KeyValuePair<string, object>(logStateSuccessfullKey, Convertors.BoolToNumber(true)));
        }
      }

      if (fpCurrStateProcessing != null)
      {
        var valName = fileStateInternalKey + "2";
        wheres.Add($"fp.[{fileStateInternalKey}]=@{valName}");
        parameters.Add(new KeyValuePair<string, object>(valName, (byte)fpCurrStateProcessing.Value));
      }

      if (!(currResultError == true && currResultOk == true))
      {
        var valName = fileStateSuccessfullKey + "2";
        if (currResultError == true && currResultOk == false)
        {
          wheres.Add($"fp.[{fileStateSuccessfullKey}]=@{valName}");
          parameters.Add(new KeyValuePair<string, object>(valName, Convertors.BoolToNumber(false)));
        }
        if (currResultError == false && currResultOk == true)
        {
          wheres.Add($"fp.[{fileStateSuccessfullKey}]=@{valName}");
          parameters.Add(new KeyValuePair<string, object>(valName, Convertors.BoolToNumber(true)));
        }
      }



      string sWhere = string.Empty;
      if (wheres.Count > 0)
      {
        sWhere = string.Join(" AND ", wheres);
      }

      string query = "SELECT COUNT(*) as count";
      if (!String.IsNullOrEmpty(sWhere))
      {
        sWhere = "WHERE " + sWhere;
      }


      query += $@" FROM ({Get_GrupedIdsAsSourceQuery()}) dfg
                  INNER JOIN [{EntityInfos.eiFileProcessingLog.GetTableName()}] fpl ON dfg.ProcessFileLogId = fpl.[{EntityInfos.eiFileProcessingLog.Get_CollumnName<long>(x => x.Id)}]  
                  INNER JOIN [{EntityInfos.eiFileProcessing.GetTableName()}] fp ON dfg.id = fp.[{EntityInfos.eiFileProcessing.Get_CollumnName<long>(x => x.Id)}]
                  INNER JOIN [{EntityInfos.eiArchivationTask.GetTableName()}] at ON fp.[{EntityInfos.eiFileProcessing.Get_CollumnName<long>(x => x.ArchivationTaskId)}] = at.[{EntityInfos.eiArchivationTask.Get_CollumnName<long>(x => x.Id)}]
                  {sWhere}
               ";

      // As in Get_ForGridCount, the single COUNT row is read by its alias and unboxed as long
      // before narrowing to int.
      var rows = db.db.Query(query, parameters, trans).ToArray();
      return (int)(long)(rows[0] as IDictionary<string, object>)["count"];
    }



    /// <summary>
    /// Builds a subquery listing each file processing row's id together with the Id of its log with
    /// the latest CreateDateUtc. For each outer row, the inner SELECT is correlated on
    /// FileProcessingId and sorted newest first. SQLite uses the first row of a scalar subquery, so
    /// no LIMIT is needed. When logs share the same CreateDateUtc, which of them is chosen is
    /// undefined.
    /// </summary>
    private static string Get_GrupedIdsAsSourceQuery()
    {
      string processingState = EntityInfos.eiFileProcessing.Get_CollumnName<byte>(x => x.State);
      string createDateL = EntityInfos.eiFileProcessingLog.Get_CollumnName<string>(x => x.CreateDateUtc);

      string logId = EntityInfos.eiFileProcessingLog.Get_CollumnName<long>(x => x.Id);
      string logProcessingFileId = EntityInfos.eiFileProcessingLog.Get_CollumnName<long>(x => x.FileProcessingId);

      string fileId = EntityInfos.eiFileProcessing.Get_CollumnName<long>(x => x.Id);




      string logTable = EntityInfos.eiFileProcessingLog.GetTableName();
      string fileTable = EntityInfos.eiFileProcessing.GetTableName();

      // The outer column is written as the literal id, and both grouped methods join on dfg.id, so
      // that name and the callers must stay in step. For example, file 5 with log 10 created
      // earlier and log 12 created later yields the row 5, 12.
      var query = $@"
            SELECT id,
            (
            SELECT [{logTable}].[{logId}]  from [{logTable}] Where [{logTable}].[{logProcessingFileId}] = [{fileTable}].[{fileId}] order by [{logTable}].[{createDateL}] desc
            ) as ProcessFileLogId
            FROM [{fileTable}]
                "; // kvuli stavu na processing fileId a nemusel mit posledni fileProcessingLog stav error !!

      return query;
    }
    #endregion JoinFunctions By RENBERA
  }
}
