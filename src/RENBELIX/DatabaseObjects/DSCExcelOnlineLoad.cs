/*
 * Loads one worksheet of an Excel Online workbook into the data warehouse, driven by a DSStatement
 * and by static state on Default, RefreshControl and DSConstantArea. MappingNativeColumns cuts the
 * statement's SELECT text down to its column list, reads the sheet through GetExcelOnlineMetaData,
 * and registers a SQL Server type for each kept column with DSCMapping.MappingColumns.
 * ExecuteBulkCopy reads the sheet again, drops the same unlisted columns, and writes the rows with
 * SqlBulkCopy into RefreshControl.Output_TableName, reporting the outcome through the ref
 * DSBulkCopyConfirm flag. MountControls wraps RefreshControl.Data_Source_Statement in a delta
 * filter, and DSColumnMapping builds name-based bulk copy mappings.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.DatabaseObjects.Model;

using EvveRo.RENBELIX.Helpers;

using EvveRo.RENBELIX.Model;

using ds.tools.lib;

using System.Threading.Tasks;
using System.Net.Http;
using EvveRo.RENBELIX.DatabaseObjects;
using Newtonsoft.Json;

namespace EvveRo.RENBELIX.DatabaseObjects
{
   #region " CLASS "

   /// <summary>
   /// Has only static members and keeps no fields, so every call works through the statement passed
   /// by ref and the shared static areas.
   /// </summary>
   public class DSCExcelOnlineLoad
   {
      #region " STATIC METADATA -  LOAD  "

      /// <summary>
      /// Fills the column mapping of stmCurr from the live sheet header. Work_StatementTemp is
      /// rewritten in place down to the bare column list, so it no longer holds the query after the
      /// call. A statement that DSCMapping.UnsupportedFunction flags for UNION returns early with
      /// nothing mapped. Errors are reported through RefreshControl.MergeMessageResult and are not
      /// thrown to the caller.
      /// </summary>
      public static void MappingNativeColumns(ref EvveRo.RENBELIX.Model.DSStatement stmCurr)
      {
         try
         {
            string i_columnName = string.Empty;
            string i_typeName = string.Empty;
            string i_type = string.Empty;
            int i_Length = 0;
            int i_Precision = 0;
            int i_Scale = 0;
            string i_param_columnLength_Current = string.Empty;
            string i_param_columnPrecision_Current = string.Empty;
            string i_param_columScale_Current = string.Empty;
            string i_param_columnName = string.Empty;
            string i_param_columnType = string.Empty;
            bool i_param_Key = false;
            string i_param_description = string.Empty;

            int dicCurrIdxColumnMapping = 0; // Index para o MAPEAMENTO

            //   headles collumns data types ==========================

            DSCMapping.GetConnectionStrings(stmCurr.vStatement_DataSource_Key);

            // Substring(6) drops the keyword and Trim drops the space after it, so "SELECT [A],[B]
            // FROM Sheet1" becomes "[A],[B] FROM Sheet1".
            if (stmCurr.Work_StatementTemp.ToUpper().StartsWith("SELECT "))
               stmCurr.Work_StatementTemp = stmCurr.Work_StatementTemp.Substring(6).Trim();

            if (DSCMapping.UnsupportedFunction(stmCurr.Work_StatementTemp, "UNION"))
               return;
            
            // With brackets, "TOP 10 [A],[B] FROM X" is cut at the first "[" and becomes "[A],[B]
            // FROM X". Without brackets, "TOP 10 A,B FROM X" loses "TOP" and then everything
            // before the next space, leaving " A,B FROM X".
            if (stmCurr.Work_StatementTemp.ToUpper().StartsWith("TOP "))
            {
               if (stmCurr.Work_StatementTemp.Contains("["))
               {
                  // isola apenas o que vem depois da primeira colchete, não importando os 
                  // paramentros seguidos do TOP
                  stmCurr.Work_StatementTemp = stmCurr.Work_StatementTemp.ToString().Substring(stmCurr.Work_StatementTemp.ToString().ToUpper().IndexOf("["));
               }
               else
               {
                  //isola primeiro e remove espaços desnecessários
                  stmCurr.Work_StatementTemp = stmCurr.Work_StatementTemp.Substring(3).Trim();

                  // isola paramentros seguidos do TOP
                  stmCurr.Work_StatementTemp = stmCurr.Work_StatementTemp.ToString().Substring(stmCurr.Work_StatementTemp.ToString().ToUpper().IndexOf(" "));
               }
            }

            //Elimina o espaço entre colchete seguido de virgula
            stmCurr.Work_StatementTemp = stmCurr.Work_StatementTemp.Replace("]  ", "] ").Replace("  [", " [");
            // Together with the line above, this gives the "],[" shape that the GETDESCRIPTION
            // retry below relies on: "[A] , [B]" becomes "[A],[B]".
            stmCurr.Work_StatementTemp = stmCurr.Work_StatementTemp.Replace("] ,", "],").Replace(", [", ",[");

            //Guarda o nome físico da visã ou tabela
            RefreshControl.TableNameSource = DSCMapping.TruncateAfterWord(stmCurr.Work_StatementTemp, "FROM");

            //isola apenas os nomes de colunas 
            stmCurr.Work_StatementTemp = DSCMapping.TruncateBeforeWord(stmCurr.Work_StatementTemp, "FROM");

            // Runs once on success (break after DisplayInfoStructure) and once on an unhandled
            // error (break after the error message). It repeats only when the catch below rewrites
            // Work_LoadStatement and calls continue.
            while (true)
            {
               try //try um
               {
                  // Blocks on the async call. GetAwaiter().GetResult() rethrows the original
                  // exception instead of an AggregateException, so the catch below sees the real
                  // message.
                  DataTable schema = GetExcelOnlineMetaData(stmCurr.vStatement_ID, stmCurr.vStatement_DataSource_Key).GetAwaiter().GetResult(); //  dtSchema
                  // Filtra e remove colunas da tabela excel que não fazem parte do statement definido
                  string[] allowedColumns = stmCurr.Work_CtrlColumnSList.Split(',').Select(c => DSToolkitBase.DSUnBracket(c)).ToArray();
                  // Names are gathered first and removed in a second loop, because removing inside
                  // the foreach would change the collection being enumerated.
                  var columnsToRemove = new List<string>();
                  foreach (DataColumn column in schema.Columns)
                  {
                     // The string[] Contains is an exact, case-sensitive match, so a sheet header
                     // that differs from the Work_CtrlColumnSList entry only in letter case is
                     // removed.
                     if (!allowedColumns.Contains(DSToolkitBase.DSUnBracket(column.ToString())))
                     {
                        columnsToRemove.Add(DSToolkitBase.DSUnBracket(column.ToString()));
                     }
                  }
                  foreach (string columnName in columnsToRemove)
                  {
                     schema.Columns.Remove(columnName);
                  }
                foreach (DataColumn col in schema.Columns)
                  {
                     // A substring test on the bracketed name. Columns already present in the
                     // final DW structure are not mapped again, so repeated calls add no
                     // duplicates.
                     if (!stmCurr.Work_LoadFinalStructureinDW.Contains(DSToolkitBase.DSBracket(col.ColumnName.ToString())))
                     {
                        // Every per-column value is reset here so that nothing from the previous
                        // column carries over into this one.
                        i_param_Key = false;
                        i_Scale = i_Precision = i_Length = 0;
                        i_param_description = i_param_columnLength_Current = i_param_columnPrecision_Current = i_param_columScale_Current = string.Empty;

                        i_columnName = col.ColumnName;
                        i_Length = col.MaxLength;
                        i_Precision = 0;
                        i_Scale = 0;
                        i_type = col.DataType.ToString().ToLower();
                        i_typeName = string.Empty;
                        string debugLine = string.Concat(i_columnName.ToString(), " | ", i_type.ToString(), "; ", i_Length.ToString(), "; ", i_Precision.ToString(), ".", i_Scale.ToString(), "  |  ");

                        // Switches on the lowercased full CLR type name. A System.Int32 column
                        // gives "system.int32" and maps to "int", and a System.Boolean column maps
                        // to "bit".
                        switch (i_type)
                        {
                           //https://learn.microsoft.com/en-us/dotnet/api/microsoft.sqlserver.server.sqldbtype?redirectedfrom=MSDN&view=dotnet-plat-ext-6.0
                           case "system.string":
                           case "system.char":
                              // Precision was set to 0 just above, so a string column lands in
                              // this branch: its type becomes VARCHAR(MAX) and its length -1.
                              if ((i_Length > 255) || (i_Precision < 1))
                              {
                                 i_typeName = "varchar(max)";
                                 i_Precision = i_Scale = 0;
                                 i_Length = -1; //IMPORTANTE INFORMAR POR CAUSA DO VARCHAR MAX
                              }
                              else
                              {
                                 i_typeName = "varchar(" + i_Precision.ToString() + ")";
                                 i_Length = i_Precision;
                                 i_Precision = i_Scale = 0;
                              }
                              break;

                           case "system.date":
                           case "system.datetime":
                              i_typeName = "datetime";
                              break;

                           case "system.boolean":
                              i_typeName = "bit";
                              break;

                           // A byte array column maps to IMAGE, and its length is forced to 0 so
                           // that no size is passed on.
                           case "system.byte[]":
                              i_typeName = "image";
                              i_Length = 0;
                              break;

                           case "system.byte":
                              i_typeName = "tinyint";
                              i_Length = 0;
                              break;

                           case "system.int16":
                              i_typeName = "smallint";
                              break;

                           case "system.integer":
                           case "system.int32":
                              // Num.System.Int32 = IDL_Int4_I
                              i_typeName = "int";
                              break;

                           case "system.long":
                           case "system.int64":
                              // Num.System.Int64 = IDL_Int8_L
                              i_typeName = "bigint";
                              break;

                           case "system.single":
                              i_typeName = "real";
                              break;

                           case "system.double":
                              i_typeName = "float";
                              break;

                           case "system.numeric":
                              if (i_Scale > 0)
                              {
                                 i_Length = i_Scale = 6;
                                 i_typeName = "numeric(" + i_Precision.ToString() + ", " + i_Length.ToString() + ")";
                              }
                              else
                              {
                                 i_typeName = "numeric(" + i_Precision.ToString() + ")";
                              }
                              break;

                           // Num.System.Decimal = IDL_Numeric
                           case "system.decimal":
                              if (i_Scale > 0)
                              {
                                 i_typeName = "decimal(" + i_Precision.ToString() + ",6)";
                                 i_Length = i_Scale = 6;
                              }
                              else
                              {
                                 i_typeName = "decimal(" + i_Precision.ToString() + ")";
                              }
                              break;

                           case "system.guid":
                              i_typeName = "uniqueidentifier";
                              i_Precision = 0;
                              break;
                           
                           // Any other type, for example System.TimeSpan, is logged as a warning
                           // and typed as VARCHAR(255), so the column is still mapped.
                           default:
                              i_typeName = "varchar(255)";
                              i_Length = i_Precision;
                              i_Precision = i_Scale = 0;
                              Default.DSUtilLog(string.Format("[DS Warning : 01056,Excel,{0}] Failed during the table mapping column {1} in table {2}, unexpected format({3}).",
                                                               DSToolkitBase.LineNumber(205),
                                                               i_columnName,
                                                               Default.DSinfo_TableName,
                                                               i_type), "", DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on);
                              i_Precision = i_Scale = 0;
                              i_Length = -1; //IMPORTANTE INFORMAR POR CAUSA DO VARCHAR MAX
                              break;
                        }
                        if (i_typeName != "")
                        {
                           // The SQL type is stored uppercased, for example "varchar(max)" becomes
                           // "VARCHAR(MAX)".
                           i_typeName = i_typeName.ToUpper();

                           // =================================================================================================
                           //se a coluna que esta sendo mapeada for a coluna cahve do sql do criterio de selecao de apagamento
                           if (!string.IsNullOrEmpty(stmCurr.ActiveFilterColumnsName) && DSToolkitBase.DSUnBracket(i_columnName.ToUpper()) == DSToolkitBase.DSUnBracket(stmCurr.ActiveFilterColumnsName.ToString().ToUpper()))
                           {
                              // Both names are uppercased and unbracketed before they are
                              // compared, so "[id]" matches "ID". The flag lives in static
                              // Default.DSColumnIsKey and is copied into i_param_Key below.
                              Default.DSColumnIsKey = true;
                           }
                           else
                           {
                              Default.DSColumnIsKey = false;
                           }

                           i_param_columnName = i_columnName.ToString();
                           i_param_columnType = i_typeName.ToString();
                           i_param_columnLength_Current = i_Length.ToString();
                           i_param_columnPrecision_Current = i_Precision.ToString();
                           i_param_columScale_Current = i_Scale.ToString();
                           i_param_Key = Default.DSColumnIsKey;
                           // ======================================================================================

                           i_type = i_type.ToLower().Replace("system.", "").ToLower() + (i_type.ToLower().Contains("string") && !i_type.ToLower().Contains("(") ? string.Format("({0})", i_Length) : "");
                           // Incremented before MappingColumns, so the first mapped column gets
                           // index 1. Skipped columns do not use up an index.
                           dicCurrIdxColumnMapping++;
                           // Has to run before the int.Parse calls on the next line. Text that
                           // still cannot be parsed throws FormatException, which lands in the
                           // catch below.
                           DSCMapping.NormalizeLengthPrecisionScale(ref i_param_columScale_Current, ref i_param_columnPrecision_Current, ref i_param_columnLength_Current);
                           // INCLUI NO MAPEAMENTO
                           DSCMapping.MappingColumns(ref stmCurr, dicCurrIdxColumnMapping, i_param_columnName, i_type, i_param_columnType, int.Parse(i_param_columnLength_Current), int.Parse(i_param_columnPrecision_Current), int.Parse(i_param_columScale_Current), i_param_Key, 0, false);
                           
                        }
                        else
                        {
                           //COLUNA RETORNOU VAZIA PERDE-SE EM 1/3 - SIGNIFICA QUE ALGO ACONTECEU!
                           RefreshControl.MergeMessageResult(string.Format("[DS ERROR : 01056,11,{0}] Failed during the table mapping column {1} in table {2}, unexpected format({3}).",
                                                                            DSToolkitBase.LineNumber(233),
                                                                            i_columnName,
                                                                            Default.DSinfo_TableName,
                                                                            i_type));
                        }
                     }
                  }

                  DSCMapping.DisplayInfoStructure(2);
                  // This break is the only way out of the loop after a successful mapping.
                  break;
               }
               catch (Exception e) // try um
               {
                  // On a GETDESCRIPTION error in a statement with no "*", the column list "A,B"
                  // becomes the token "[A],[B]" and passes through DSDualBracket. The first retry
                  // swaps the raw list in Work_LoadStatement for the token. If the token is
                  // already there, the next retry swaps it for "*". After that the "*" check fails
                  // and the error is reported.
                  if (e.Message.ToUpper().Contains("GETDESCRIPTION") && !stmCurr.Work_LoadStatement.Contains("*"))
                  {
                     string token = "[" + stmCurr.Work_StatementTemp.Replace(",", "],[").Trim() + "]";
                     token = DSToolkitBase.DSDualBracket(token);

                     string tLoad = stmCurr.Work_LoadStatement.ToString();
                     if (tLoad.Contains(stmCurr.Work_StatementTemp) && !stmCurr.Work_LoadStatement.Contains(token))
                     {
                        stmCurr.Work_LoadStatement = tLoad.Replace(stmCurr.Work_StatementTemp, token);
                     }
                     else if (tLoad.Contains(token))
                     {
                        stmCurr.Work_LoadStatement = tLoad.Replace(token, "*");
                     }
                     // The loop retries only when one of the replacements changed the statement;
                     // otherwise it would fail the same way forever.
                     if (stmCurr.Work_LoadStatement != tLoad)
                     {
                        stmCurr.Work_LoadStatement = DSCMapping.Light_Statement(stmCurr.Work_LoadStatement);
                        continue;
                     }
                  }

                  // The full load statement replaces the column list here, so the error message
                  // below shows the whole query.
                  stmCurr.Work_StatementTemp = stmCurr.Work_LoadStatement.ToString();
                  RefreshControl.MergeMessageResult(string.Format("[DS ERROR : 03041.{0}] The query failed during table mapping. :{1}.\r\nInvalid syntax or components: {2}\r\n'{3}'",
                                                                   DSToolkitBase.LineNumber(264),
                                                                   Default.DSinfo_TableName,
                                                                   e.Message,
                                                                   stmCurr.Work_StatementTemp), true);
                  break;
               }
            }
         }
         catch (Exception e)
         {
            RefreshControl.MergeMessageResult(e.Message);

            // Indexing dicDataSource needs the statement's data source key to be present. The
            // connection string is rebuilt only when one is already set.
            if (!string.IsNullOrEmpty(Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_ConnectionStrings))
            {
               Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_ConnectionStrings =
                        DSToolkit.MountConnectionStrings(Default.dicDataSource[stmCurr.vStatement_DataSource_Key]);
            }
         }
      }

     /// <summary>
     /// Returns the used range of one worksheet as a DataTable. The share URL comes from the data
     /// source's connection string and the sheet name from the statement name. Graph credentials
     /// come from the PowerBI analytics settings. If no sheet matches, the result is an empty
     /// DataTable with no columns, and the filtering loops in the callers then do nothing.
     /// </summary>
     internal static async Task<DataTable> GetExcelOnlineMetaData(int stmId, int dskey)
      {
        DataTable dtReturn = new DataTable();
        var analytics = Model.AnalyticsSettings.PopulateAnalytics(Default.vEntity_AnalyticsSettings_PowerBI);
        string spId = analytics.AnalyticsServerURL;
        string user = analytics.AnalyticsServerUser;

        string shareUrl = Default.dicDataSource[dskey].vDataSource_ConnectionStrings;
        string tableName = Default.dicStatement[stmId].vStatement_Name_Statement;

        var token = analytics.RefreshToken;
        var tokenProvider = new GraphTokenProvider(user, spId, token);

        // The using declaration disposes the HttpClient when the method returns, so each call
        // opens a new client.
        using var http = new HttpClient();
        var svc = new ExcelOnlineService(http, tokenProvider);

        // 1) Resolver share link
        var file = await svc.ResolveShareLinkAsync(shareUrl);

        // Listar worksheets do arquivo
        var list = await svc.ListWorksheetsAsync(file);
        // The sheet name is compared without regard to case. An empty statement name selects
        // whichever sheet ListWorksheetsAsync returns first.
        foreach (var sheet in list)
            if (tableName == "" || sheet.Name.ToLower().Equals(tableName.ToLower()))
            {
              // The break keeps only the first matching sheet, even when later sheets match as
              // well.
              dtReturn = ExcelOnlineService.ToDataTable(await svc.ReadUsedRangeAsync(file, sheet.Id), true);
              break;
            }

        return dtReturn;
      }

      /// <summary>
      /// Executes a Bulk Copy command.
      /// </summary>
      /// <param name="LocalComandResult">A string.</param>
      public static void ExecuteBulkCopy(ref EvveRo.RENBELIX.Model.DSStatement stmCurr, string LocalComandResult, string Load_Name_, ref int DSBulkCopyConfirm, string Load_Definition_ColumnCID, string Load_Name_ColumnCID, string Load_Content_ColumnCID)
      {
         // Never set to true here, so the InvalidOperationException handler below always remaps
         // and rethrows.
         bool trying = false;

         try
         {
            // LocalComandResult is a value parameter. Messages built into it reach the caller only
            // through MergeMessageResult and the log calls.
            DSCMapping.GetConnectionStrings(stmCurr.vStatement_DataSource_Key);

            DataTable schema = new DataTable();
            Default.DSUtilLog(string.Format("Command -> {0}", RefreshControl.Data_Source_Statement), "_", DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on);

            try //try dois
            {
               // Nothing is loaded unless DSBulkCopyConfirm is 0 on entry. In this method 1 means
               // loaded and -1 means failed or cancelled. The final cancellation check still runs
               // when the load is skipped.
               if (DSBulkCopyConfirm == 0)
               {
                  schema = GetExcelOnlineMetaData(stmCurr.vStatement_ID, stmCurr.vStatement_DataSource_Key).GetAwaiter().GetResult(); //  dtSchema
                  // Filtra e remove colunas da tabela excel que não fazem parte do statement definido
                  string[] allowedColumns = stmCurr.Work_CtrlColumnSList.Split(',').Select(c => DSToolkitBase.DSUnBracket(c)).ToArray();
                  var columnsToRemove = new List<string>();
                  foreach (DataColumn column in schema.Columns)
                  {
                     if (!allowedColumns.Contains(DSToolkitBase.DSUnBracket(column.ToString())))
                     {
                        columnsToRemove.Add(DSToolkitBase.DSUnBracket(column.ToString()));
                     }
                  }
                  foreach (string columnName in columnsToRemove)
                  {
                     schema.Columns.Remove(columnName);
                  }

                  using (SqlConnection destinationConnection = new SqlConnection(MainConnector.DataWarehouse.ConnectionStrings))
                  {
                     try
                     {
                        // A failed Open is recorded in LocalComandResult and execution goes on, so
                        // the later log calls include this message.
                        destinationConnection.Open();
                     }
                     catch (Exception e)
                     {
                        LocalComandResult = LocalComandResult + String.Format("[DS ERROR : 0307.{0}] {1} - {2}{3}{3}{4}",
                                                                               DSToolkitBase.LineNumber(358),
                                                                               Default.DSinfo_TableName,
                                                                               e.Message,
                                                                               DSConstantArea.gAppCstLineSkip,
                                                                               MainConnector.DataWarehouse.Direct_Command);
                        RefreshControl.MergeMessageResult(LocalComandResult, false);
                     }

                     try
                     {
                        // A pending cancellation throws here. The catch turns it into
                        // DSBulkCopyConfirm = -1, which makes the check below skip the bulk copy.
                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                     }
                     catch
                     {
                        DSBulkCopyConfirm = -1;
                     }
                     finally
                     {
                        if (Default.cancelToken.Token.IsCancellationRequested)
                        {
                           Default.DSUtilLog(string.Format(" Is Cancellation Requested : {0} - Process failed! {1}",
                           stmCurr.vStatement_Name_Statement,
                           ""), "_", DSConstantArea.ETLExecutableName, 1,
                           false,
                           DSLog.bDebug_on,
                           DSConstantArea.ComandLineAtive,
                           true,
                           50000);

                        }
                     }

                     if (DSBulkCopyConfirm == 0)
                     {
                        // TableLock takes a table-level lock for the whole load. BulkCopyTimeout 0
                        // removes the time limit, and the batch size comes from DSConstantArea.
                        using (SqlBulkCopy bulkCopy = new SqlBulkCopy(destinationConnection, SqlBulkCopyOptions.TableLock, null))
                        {
                           bulkCopy.DestinationTableName = RefreshControl.Output_TableName;
                           bulkCopy.BatchSize = DSConstantArea.BulkCopyLinesBatchSize;
                           bulkCopy.BulkCopyTimeout = 0;
                           bulkCopy.EnableStreaming = true;

                           try //try tres
                           {
                              List<SqlBulkCopyColumnMapping> bulkCopyColumnList = new List<SqlBulkCopyColumnMapping>();
                              //========================================================
                              if (RefreshControl.DSColumnMapping(stmCurr, ref bulkCopyColumnList, RefreshControl.Data_Source_Statement, Load_Content_ColumnCID))
                              {
                                 foreach (SqlBulkCopyColumnMapping mapping in bulkCopyColumnList)
                                 {
                                    bulkCopy.ColumnMappings.Add(mapping);
                                 }
                              }

                              // Converte strings vazias em DBNull.Value
                              foreach (DataRow row in schema.Rows)
                              {
                                 foreach (DataColumn col in schema.Columns)
                                 {
                                    if (row[col] is string str && string.IsNullOrEmpty(str))
                                    {
                                       row[col] = DBNull.Value;//ONLINE
                                    }
                                 }
                              }
                              bulkCopy.WriteToServer(schema);//ONLINE
                              // Set only after WriteToServer returns, so any exception leaves the
                              // flag at 0 unless cancellation sets it to -1 later.
                              DSBulkCopyConfirm = 1;

                              // The row count is taken from TableName_Out plus "_Temp" and only in
                              // debug mode, because it needs an extra query.
                              if (DSLog.bDebug_on)
                              {
                                 int ncount = 0;
                                 ncount = MainConnector.DataWarehouse.DSCount(string.Format("{0}{1}", DSDataWarehouse.TableName_Out, "_Temp"),
                                                                              DSDataWarehouse.TableSchemaName_Out ?? "");
                                 RefreshControl.DSBulkCopy_RowCount = ncount;
                                 Default.DSUtilLog(string.Format("Command successfully! {0} rows loaded.", ncount), "_", DSConstantArea.ETLExecutableName, 50, false, DSLog.bDebug_on);
                              }
                           }
                           catch (InvalidOperationException e)
                           {
                              // The mapping is rebuilt before the exception is rethrown. The
                              // exception passes through the finally logging and reaches the outer
                              // catch that handles open failures.
                              if (!trying)
                              {
                                 DSCMapping.Rebuild_Remapping(stmCurr);
                                 throw e;
                              }
                           }
                           catch (Exception e)
                           {
                              LocalComandResult = String.Format("[DS ERROR MSECA: 0312.{0}] {1} - {2}{3}",
                                                                 DSToolkitBase.LineNumber(424),
                                                                 Default.DSinfo_TableName,
                                                                 e.Message,
                                                                 DSConstantArea.gAppCstLineSkip);
                              RefreshControl.MergeMessageResult(LocalComandResult, false, e.Message);

                              // Only an error message containing "1753" aborts the whole process.
                              // Other errors are merged and the run goes on.
                              if (e.Message.Contains("1753"))
                              {
                                 RefreshControl.SetAbortProcess();
                              }
                           }
                           finally //try tres
                           {
                              // Close errors are swallowed so that the cancellation check and the
                              // log below still run.
                              try
                              {
                                 bulkCopy.Close();
                              }
                              catch { }
                              finally
                              {
                                 try
                                 {
                                    Default.cancelToken.Token.ThrowIfCancellationRequested();
                                 }
                                 catch
                                 {
                                    DSBulkCopyConfirm = -1;
                                 }
                                 finally
                                 {
                                    if (Default.cancelToken.Token.IsCancellationRequested)
                                    {
                                       Default.DSUtilLog(string.Format(" Is Cancellation Requested : {0} - Process failed! {1}",
                                                        stmCurr.vStatement_Name_Statement,
                                                        ""), "_", DSConstantArea.ETLExecutableName, 1,
                                                        false,
                                                        DSLog.bDebug_on,
                                                        DSConstantArea.ComandLineAtive,
                                                        true,
                                                        50000);
                                    }
                                 }
                              }

                              #region " PROCESSO DE LOG "

                              // Runs on every exit from the write, including success, so this log
                              // entry does not by itself mean an error.
                              Default.DSUtilLog(string.Format("[DS ERROR : 4304,MSECA] {0}\r\n{1}\r\n{2}", LocalComandResult, stmCurr.Work_LoadTempStructure, stmCurr.Work_LoadFinalStructureinDW),
                                                              string.Format("Statement : {0}\r\nSql structure: Temporary Table({1})\r\n               Data Warehouse ({2}) \r\n               Transformation ({3}) ", RefreshControl.Data_Source_Statement, stmCurr.Work_LoadTempStructure, stmCurr.Work_LoadFinalStructureinDW, stmCurr.Work_LoadTMP2FinalTransformations),
                                                              DSConstantArea.ETLExecutableName, 40, true, DSLog.bDebug_on);
                              #endregion
                           }
                        }
                     }
                  }
               }
            }
            catch (Exception e) //try dois
            {
               // The first failure with DSConstantArea.CommandBehavior set on a data source whose
               // TypeID is not 4 only turns the static flag off and logs it, leaving
               // DSBulkCopyConfirm at 0. Because the flag is shared, later failures go to the else
               // branch.
               if (DSConstantArea.CommandBehavior && Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID != 4)
               {
                  DSConstantArea.CommandBehavior = false;
                  Default.DSUtilLog(string.Format(" Command Behavior  Off{0}", RefreshControl.Data_Source_Statement), Default.GetExceptionInformation(e), DSConstantArea.ETLExecutableName, 39, false, DSLog.bDebug_on);
               }
               else
               {
                  LocalComandResult = String.Format("[DS ERROR MSECA: 0333.{0}] {1} \r\nIt was not possible to open this file, according to the message: \r\n{2}", DSToolkitBase.LineNumber(465), Default.DSinfo_TableName, e.Message);
                  // Only TypeID 4 sources get the extra hint about retrying or switching to the
                  // Flat File loader.
                  if (Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_TypeID == 4)
                  {
                     LocalComandResult += "\r\nTry again later or change the loading module to Flat File!";
                  }
                  RefreshControl.MergeMessageResult(LocalComandResult, true, e.Message);
                  DSBulkCopyConfirm = -1;
               }
            }
         }
         catch (Exception e)
         {
            // Reached for errors outside the inner handlers, for example from
            // GetConnectionStrings. DSBulkCopyConfirm is not changed here.
            LocalComandResult = "[DS ERROR : 0311.8673] " + Default.DSinfo_TableName + " - " + e.Message + DSConstantArea.gAppCstLineSkip;
            RefreshControl.MergeMessageResult(LocalComandResult, false);
         }
         finally
         {
            // This is the last cancellation check. A cancellation requested at any point before
            // this overrides an earlier success and sets the flag to -1.
            try
            {
               Default.cancelToken.Token.ThrowIfCancellationRequested();
            }
            catch
            {
               DSBulkCopyConfirm = -1;
            }
            finally
            {
               if (Default.cancelToken.Token.IsCancellationRequested)
               {
                  Default.DSUtilLog(string.Format(" Is Cancellation Requested : {0} - Process failed! {1}",
                                   stmCurr.vStatement_Name_Statement,
                                   ""), "_", DSConstantArea.ETLExecutableName, 1,
                                   false,
                                   DSLog.bDebug_on,
                                   DSConstantArea.ComandLineAtive,
                                   true,
                                   50000);
               }
            }

            // Logs only when a message exists and the load neither succeeded nor was marked
            // failed, for example after the outermost catch above.
            if (LocalComandResult != "" && DSBulkCopyConfirm == 0)
            {
               #region " PROCESSO DE LOG - FINALLY "

               Default.DSUtilLog(string.Format("[DS ERROR : 4304,MSECA] {0}\r\n{1}\r\n{2}", LocalComandResult, stmCurr.Work_LoadTempStructure, stmCurr.Work_LoadFinalStructureinDW),
                                               string.Format("Statement : {0}\r\nSql structure: Temporary Table({1})\r\n               Data Warehouse ({2}) \r\n               Transformation ({3}) ", RefreshControl.Data_Source_Statement, stmCurr.Work_LoadTempStructure, stmCurr.Work_LoadFinalStructureinDW, stmCurr.Work_LoadTMP2FinalTransformations),
                                               DSConstantArea.ETLExecutableName, 40, true, DSLog.bDebug_on);
               #endregion
            }
         }
      }

      #endregion

      #region " MOUNT CONTROLS  "

      /// <summary>
      /// Wraps Data_Source_Statement as a subquery filtered on DSConstantArea.DeltaColumnCntrl
      /// being at least the last delta value and ordered by that column. The guards are tested in
      /// order, so a type name containing DATE is handled before the numeric checks.
      /// </summary>
      public static void MountControls(ref EvveRo.RENBELIX.Model.DSStatement stmCurr)
      {
         switch (RefreshControl.Delta_DataType_Source.ToUpper())
         {
            // "case string { } when" matches any non-null string whose guard holds. Date values
            // are delimited with # and default to the fixed base date when empty.
            case string { } when RefreshControl.Delta_DataType_Source.ToUpper().Contains("DATE"):
               if (string.IsNullOrEmpty(RefreshControl.Delta_Conditional_Source_Value))
               {
                  RefreshControl.Delta_Conditional_Source_Value = "1900-01-01";
               }
               RefreshControl.Data_Source_Statement = "SELECT * FROM (" + RefreshControl.Data_Source_Statement + ") AS DSRESULT  WHERE [" + DSConstantArea.DeltaColumnCntrl + "] >= #" + RefreshControl.Delta_Conditional_Source_Value + "# ORDER by " + DSConstantArea.DeltaColumnCntrl;
               // A value ending in T00:00:00 loses that time part here. For any other value that
               // still appears whole, the next line replaces its T separator with a space.
               RefreshControl.Data_Source_Statement = RefreshControl.Data_Source_Statement.Replace("T00:00:00#", "#");
               RefreshControl.Data_Source_Statement = RefreshControl.Data_Source_Statement.Replace(RefreshControl.Delta_Conditional_Source_Value, RefreshControl.Delta_Conditional_Source_Value.Replace("T", " "));
               break;
            // Substring tests on the type name, so BIGINT and SMALLINT match "INT". Numeric values
            // are inserted unquoted and default to 0 when empty.
            case string { } when RefreshControl.Delta_DataType_Source.ToUpper().Contains("BIT") || RefreshControl.Delta_DataType_Source.ToUpper().Contains("FLOAT") || RefreshControl.Delta_DataType_Source.ToUpper().Contains("MONEY") || RefreshControl.Delta_DataType_Source.ToUpper().Contains("DECIMAL") || RefreshControl.Delta_DataType_Source.ToUpper().Contains("INT") || RefreshControl.Delta_DataType_Source.ToUpper().Contains("DOUBLE"):
               if (string.IsNullOrEmpty(RefreshControl.Delta_Conditional_Source_Value))
               {
                  RefreshControl.Delta_Conditional_Source_Value = "0";
               }
               RefreshControl.Data_Source_Statement = "SELECT * FROM (" + RefreshControl.Data_Source_Statement + ") AS DSRESULT  WHERE [" + DSConstantArea.DeltaColumnCntrl + "] >= " + RefreshControl.Delta_Conditional_Source_Value + " ORDER by " + DSConstantArea.DeltaColumnCntrl;
               break;
            default:
               // Other types are quoted. An empty value is left as is and gives the filter >= ''.
               RefreshControl.Data_Source_Statement = "SELECT * FROM (" + RefreshControl.Data_Source_Statement + ") AS DSRESULT  WHERE [" + DSConstantArea.DeltaColumnCntrl + "] >= '" + RefreshControl.Delta_Conditional_Source_Value + "' ORDER by " + DSConstantArea.DeltaColumnCntrl;
               break;

         }

      }

      #endregion

      #region " NOMINAL MAPPING  "
      /// <summary>
      /// Adds one bracketed source-to-target mapping for each column entry with Ctrl_Exist set. It
      /// returns true whenever the list is not empty, even if no entry was added, so callers cannot
      /// tell an empty result from a missing list.
      /// </summary>
      public static bool DSColumnMapping(EvveRo.RENBELIX.Model.DSStatement stmCurr, ref List<SqlBulkCopyColumnMapping> bulkCopyColumnList)
      {
         if (stmCurr.vStamentColumnsList.Count > 0)
         {
            Default.DSUtilLog(string.Format("Active nominal column mapping"), "_", DSConstantArea.ETLExecutableName, 50, false, DSLog.bDebug_on);

            foreach (EvveRo.RENBELIX.Model.DSStatementColumns dscMapping in stmCurr.vStamentColumnsList)
            {
               if (dscMapping.Ctrl_Exist)
               {
                  SqlBulkCopyColumnMapping bulkMap = new SqlBulkCopyColumnMapping(DSToolkitBase.DSBracket(dscMapping.SourceColumnName), DSToolkitBase.DSBracket(dscMapping.TargetColumnName));
                  bulkCopyColumnList.Add(bulkMap);
               }
            }
            return true;
         }
         return false;


      }


      #endregion
   }

   #endregion
}
