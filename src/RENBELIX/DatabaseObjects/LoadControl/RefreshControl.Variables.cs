/*
 * Keeps a refresh run's shared state as static members of the partial RefreshControl class, with
 * helpers that use it. ConvertParameters turns a command template into SQL by substituting
 * MacroArgument/MacroValue pairs and built-in macros, then relaxing NOT NULL columns. GetLogDetail
 * runs LogDetailCommand on the metadata connection, masks data source credentials in the text and
 * writes it to the log. Complement and ThisAbnormalLoad read one zLog_ObjectStats row to describe
 * or flag its counts, turning any error into an empty string or false. Being static, every member
 * has one copy shared by all callers in the process.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;

using EvveRo.RENBELIX;
using EvveRo.RENBELIX.Model;
using EvveRo.RENBELIX.DatabaseObjects;


using ds.tools.lib;

namespace EvveRo.RENBELIX.DatabaseObjects.LoadControl
{
    public static partial class RefreshControl
    {
        #region Static_Local_Variables_And_Atributes
        public static Dictionary<int, string> DependentControl = new Dictionary<int, string>();
        public static Dictionary<int, DSRefeshsteps> DicRefreshSteps { get; set; } = new Dictionary<int, DSRefeshsteps>();

        /// <summary>
        /// ComandResult is the text GetLogDetail hands to DSUtilLog, after calling
        /// MergeMessageResult, when writing the log fails.
        /// </summary>
        public static string ComandResult { get; set; } = string.Empty;
        public static string ComandSourceError { get; set; } = string.Empty;
        public static bool ComandAbort { get; set; } = false;

        /// <summary>
        /// SQL that GetLogDetail runs to collect log lines. While it is empty, GetLogDetail reads
        /// nothing, leaves DSMail.LogDetail empty and writes no log.
        /// </summary>
        public static string LogDetailCommand = string.Empty;
        public static string RefreshCloseCommand = string.Empty;
        public static string Execute_Return_Error = string.Empty;

        public static int Sequential = 0;
        private static int Table_COUNT = 0;

        public static bool JustCheckCreate = false;

        public static int ObjectMaxTitle { get; set; } = 0;
        public static int ObjectSpace { get; set; } = 0;

        public static int LockStatement_Key { get; set; } = 0;
        public static int RefreshTypeLoadJob { get; set; } = 0;
        public static bool Save_Column_Definitions { get; set; } = false;

        public static bool StructuralInspector { get; set; } = false;
        
        // Variáveis SQL

        public static int Parcial_BlockCounter { get; set; } = 0;
        
        /// <summary>
        /// Both timers start at the DateTime.Now of the class's static initialization, not of a
        /// particular refresh.
        /// </summary>
        public static DateTime TimerUnlock { get; set; } = DateTime.Now;
        public static DateTime Timerlock { get; set; } = DateTime.Now;
        public static int DSBulkCopy_RowCount { get; set; } = 0;
        public static int SQLBlockSize1K { get; set; } = 1000;
        public static int SQLUPBlockSize { get; set; } = 10;
        public static string TableNameSource = string.Empty;

        public static string Data_Source_Statement { get; set; } = string.Empty;
        public static string ExceptionMessage { get; set; } = string.Empty;

        public static int Work_StatementID = 0;
        private static string LastRemoteStartCheck = string.Empty;
        private static string LastRemoteStartMissing = string.Empty;

        // Executa tarefa normal
        public static int Work_JobType = 0;

        #endregion Static_Local_Variables_And_Atributes

        #region Variables
        /// <summary>
        /// Parameters variables to control transform
        /// </summary>
        public static ArrayList RFSH121Name = new ArrayList();
        public static ArrayList RFSH121ObjId = new ArrayList();
        public static ArrayList RFSH121Type = new ArrayList();
        public static ArrayList RFSH121Parameter = new ArrayList();


        #region Statements_Control
        public static string Job_Key_Active { get; set; } = string.Empty;  // Nome da tarefa ativa
        public static string Job_Name_Active = string.Empty;  // Nome da tarefa ativa
        public static bool Job_SkipMissedRuns = false;

        // property fields        
        public static int AgentProtocolKey   = 0;
        public static int DealingProtocolKey = 0;
        public static int DealingRequestKey  = 0;

        public static string CommandLineBase = string.Empty;
        public static string Job_ID_Step     = string.Empty;

        #endregion Statements_Control

        #region To_Valid_Field_Name
        #endregion To_Valid_Field_Name

        #region Pass_Macro_To_Command
        /// <summary>
        /// MacroArgument and MacroValue are parallel lists read by index in ConvertParameters:
        /// entry c of MacroArgument is replaced by entry c of MacroValue. MacroValue must hold at
        /// least as many entries as MacroArgument or the indexing throws, and a null entry in
        /// either throws on ToString.
        /// </summary>
        public static ArrayList MacroArgument { get; set; } = new ArrayList();
        public static ArrayList MacroValue = new ArrayList();

        /// <summary>
        /// Returns an empty string for a null or empty command. Otherwise it replaces macros,
        /// protects IS NOT NULL, turns every other NOT NULL into NULL, repairs bracket fragments,
        /// and passes the text to DSDualBracket. The bracket step turns 'a_[b]_c' into 'a_b_c', and
        /// turns both x]'|) and x'|) into x').
        /// </summary>
        private static string ConvertParameters(string Direct_Command = "")
        {
            if (String.IsNullOrEmpty(Direct_Command))
                 return "";

            // User macros go first, so a MacroValue containing <@Entity_Key@>, []. or
            // <@RunIDInstance@> is still expanded by the built-in steps below. Also, a later
            // argument can match text inserted by an earlier one.
            for (int c = 0; c < MacroArgument.Count; c++)
                Direct_Command = Direct_Command.Replace(MacroArgument[c].ToString(), MacroValue[c].ToString());

            // Built-in macro: the current entity key from Default.vEntity_Key, inserted as plain
            // text.
            if (Direct_Command.Contains("<@Entity_Key@>"))
                Direct_Command = Direct_Command.Replace("<@Entity_Key@>", Default.vEntity_Key.ToString());
            
            // Drops an empty bracket qualifier, so '[].Orders' becomes 'Orders'.
            if (Direct_Command.Contains("[]."))
                Direct_Command = Direct_Command.Replace("[].", "");
                        
            // Inserts RunIDInstance_Old wrapped in single quotes, so the macro must stand where a
            // SQL string literal is expected.
            if (Direct_Command.Contains("<@RunIDInstance@>"))
                Direct_Command = Direct_Command.Replace("<@RunIDInstance@>", "'" + DSInstanceControl.RunIDInstance_Old + "'");

            #region . Replace_Not_Null_Conflict .
            // Hides IS NOT NULL behind a placeholder first; otherwise the next step would turn a
            // condition like 'X IS NOT NULL' into 'X IS NULL'.
            if (Direct_Command.Contains("IS NOT NULL"))
            {
                Direct_Command = Direct_Command.Replace("IS NOT NULL", "<%ISNOTNULL%>");
            }

            // Makes column definitions nullable except identity columns. Example: 'ID INT
            // IDENTITY(1,1) NOT NULL, Name VARCHAR(10) NOT NULL WHERE X IS NOT NULL' ends as 'ID
            // INT IDENTITY(1,1) NOT NULL, Name VARCHAR(10) NULL WHERE X IS NOT NULL' once the
            // placeholder is restored. Only the exact text 'IDENTITY(1,1) NULL' gets NOT NULL
            // back.
            if (Direct_Command.Contains("NOT NULL"))
            {
                Direct_Command = Direct_Command.Replace("NOT NULL", "NULL").Replace("IDENTITY(1,1) NULL", "IDENTITY(1,1) NOT NULL");
            }

            #region Line_Replaces

            // Restores the conditions hidden above, after the NOT NULL rewrite has run.
            if (Direct_Command.Contains("<%ISNOTNULL%>"))
                Direct_Command = Direct_Command.Replace("<%ISNOTNULL%>", "IS NOT NULL");

            #endregion Line_Replaces

            #endregion Replace_Not_Null_Conflict

            // Double Brackets Fix Activate
            Direct_Command = Direct_Command.Replace("_[", "_").Replace("]_", "_").Replace("]'|)", "')").Replace("'|)", "')");
            // Double Brackets 
            return DSToolkitBase.DSDualBracket(Direct_Command, false);
        }
        #endregion Pass_Macro_To_Command

        #region Relative_Connections_Dados
        public static int? ObjectId { get; set; } = 0;
        public static int? ObjectType { get; set; } = 0;
        /// <summary>
        /// Object types the refresh display tests ObjectType against: SCR_Audit is a table load.
        /// </summary>
        public enum ObjButton
        {
            SCR_Audit = DSObjectType.Table
        }
        public static int ObjectStats_Key { get; set; } = 0;

        #endregion Relative_Connections_Dados

        #region Analytic_Table_Flag_Columns
        #endregion Analytic_Table_Flag_Columns

        #region Output_Table_Variables
        public static string Output_TableName { get; set; } = string.Empty;

        #endregion Output_Table_Variables

        #region VariablesProcedure_Dados

        #region IsTargetExist
        public static string IsObjectsTargetExist { get; set; } = "SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>' and schema_Name(schema_id) = N'<@CTSCHEMANAME_QUOTE@>'";
        /// <summary>
        /// Alternative probe that resolves the schema-qualified name through OBJECT_ID and only
        /// matches user tables (type U), so views or procedures of the same name do not count.
        /// </summary>
        public static string IsObjectsTargetExist2 { get; set; } = "SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE object_id = OBJECT_ID(N'[<@CTSCHEMANAME_QUOTE@>].[<@CTTBLNAME_QUOTE@>]') AND type in (N'U')";

        #endregion IsTargetExist


        public static string Load_TitleControl { get; set; } = string.Empty;

        public static string Load_Definition_Column_EntityID { get; set; } = string.Empty;
        public static string Load_Name_Column_EntityID { get; set; } = string.Empty;
        public static string Load_Name_Column_TransformedID { get; set; } = string.Empty;
        public static string Load_Content_Column_EntityID { get; set; } = string.Empty;
        public static string Load_Script_Column_EntityID { get; set; } = string.Empty;
        public static string Load_Script_Add_Column_Control { get; set; } = string.Empty;


        public static string Load_MkUnionIDC { get; set; } = string.Empty;
        public static string Load_Definition_Column_UnionID { get; set; } = string.Empty;
        public static string Load_Name_Column_UnionID { get; set; } = string.Empty;
        public static string Load_Content_Column_UnionID { get; set; } = string.Empty;

        public static bool Load_Initial { get; set; } = false;
        public static bool Load_ControlIsConstant { get; set; } = false;
        public static bool Load_ConstantAccuracy { get; set; } = false;

        #endregion VariablesProfile_Dados

        #region Delta_Dados
        // Revisão
        public static string Delta_Script_Value { get; set; } = string.Empty;
        public static string Delta_Value_NullOrEmpty { get; set; } = string.Empty;
        
        public static string Delta_Size { get; set; } = string.Empty;
        public static string Delta_Convert { get; set; } = string.Empty;
        public static string Delta_Cast { get; set; } = string.Empty;
        public static string Delta_DataType_Source = string.Empty;
        public static string Delta_DataType_Target { get; set; } = string.Empty;
        public static string Delta_Conditional_Target_Value { get; set; } = string.Empty;
        public static string Delta_Conditional_Source_Value { get; set; } = string.Empty;
        public static string Delta_ColumnControlValue { get; set; } = string.Empty;
        public static string Delta_Function { get; set; } = string.Empty;
        public static int RowsBefore = 0;
        public static int Count { get; set; } = 0;
        #endregion Delta_Dados

        #region ODBCDataSource_Loader

        public static long Odata_SkipCounter { get; set; } = 0;
        public static string Odata_Query_Option { get; set; } = string.Empty;

        public static long Odata_SkipCounter_T2 { get; set; } = 0;
        public static int Odata_BlockCount { get; set; } = 0;
        public static bool Odata_IsEOF { get; set; } = false;
        public static bool Odata_atExt { get; set; } = false;

        public static string Odata_UserAgent { get; set; } = "";


        public static bool Odata_ActiveSkipMode { get; set; } = false;
        public static bool Odata_ActiveBlockReading { get; set; } = false;
        
        public static bool Odata_ActiveBlock_to_Review { get; set; } = false;

        public static int Odata_DefaultBlockLimit { get; set; } = 100;
        public static int Odata_BlockLimit { get; set; } = 100; // Valor definido pelo ETLPlus na coluna (RowsLimit)
        public static int Odata_RowPageLimit { get; set; } = 100; // Limite de linhas contidas em cada arquivo Ex: json
        /// <summary>
        /// Computed once at type initialization from the two fields declared above it in this file,
        /// giving 100 × 100 = 10000. Later changes to Odata_RowPageLimit or Odata_BlockLimit do not
        /// update it.
        /// </summary>
        public static int Odata_BlockPageLimit { get; set; } = Odata_RowPageLimit * Odata_BlockLimit; // Limite de linhas contidas em cada arquivo
        #endregion ODBCDataSource_Loader
        #endregion Variables

        #region Methods
        #region auxiliar_Functions

        #region Run_Local_SQL_Statement

        /// <summary>
        /// Formats milliseconds as days, hh:mm:ss and milliseconds, then strips leading zero parts
        /// by text replacement. For 3723456 ms the raw text '0 01:02:03s 456ms' loses '0 0' and
        /// becomes '1:02:03s 456ms'. 5250 ms becomes '05s 250ms', and 250 ms becomes ' 250ms' with
        /// a leading space.
        /// </summary>
        public static string FormatDuration(long totalMilliseconds)
        {
            var span = TimeSpan.FromMilliseconds(totalMilliseconds);
            return string.Format("{0} {1:hh\\:mm\\:ss}s {2:D3}ms", span.Days, span, span.Milliseconds).Replace("0 00:00:00s", "").Replace("0 00:00:", "").Replace("0 00:", "").Replace("0 0", "").Replace("0 ", "");
        }

        /// <summary>
        /// Reads the log text for the current run and writes it to the log. DSMail.LogDetail is
        /// reset first, then each row from LogDetailCommand adds its first column plus
        /// DSConstantArea.gAppCstLineSkip. Credentials of the data source from
        /// DSToolkit.CurrentDataSourceDW(0) are then masked, the text is logged with
        /// DSLog.bForceWriteLocalFile, and Default.EditLog is set to 1. Read failures are caught
        /// and reported as error 0902; a failure while masking or logging is reported as 0314A.
        /// </summary>
        public static void GetLogDetail()
        {
            DSMail.LogDetail = string.Empty;
            try // 0902
            {
                if (LogDetailCommand != "")
                {
                    using (SqlConnection con = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                    {
                        try
                        { 
                            con.Open();
                            // A successful open clears the metadata connection's failure flag.
                            MainConnector.MetaDataSystem.ConnectionFailure = false;

                            SqlCommand cmd = new SqlCommand(LogDetailCommand, con);
                            cmd.CommandTimeout = MainConnector.MetaDataSystem.SQLCommandTimeoutSeconds;

                            // Only column 0 of each row is used, and rows are appended in the
                            // order the query returns them.
                            SqlDataReader dr = cmd.ExecuteReader();
                            while (dr.Read())
                            {
                                DSMail.LogDetail += dr.GetValue(0) + DSConstantArea.gAppCstLineSkip;
                            }
                            dr.Close();
                        }
                        catch (System.Exception ex)  // 0902
                        {
                            // The DataWarehouse failure flag gates the message: only the first
                            // failure is reported, then the flag is set, so later failures stay
                            // silent until the flag is reset.
                            if (!MainConnector.DataWarehouse.ConnectionFailure)  // 0458
                            {
                                SetMessageResult("[DS ERROR : 0902," + DSToolkitBase.LineNumber() + "] ETL+ cloud log conflict. Two or more ETL+ are running the same Refresh Schedule at the same time. The data refresh might be ok.", false, Default.GetExceptionInformation(ex));
                                MainConnector.DataWarehouse.ConnectionFailure = true;
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                if (!MainConnector.DataWarehouse.ConnectionFailure) // 0458
                {
                    SetMessageResult("[DS ERROR : 0902," + DSToolkitBase.LineNumber() + "] ETL+ cloud log conflict. Two or more ETL+ are running the same Refresh Schedule at the same time. The data refresh might be ok.", false, Default.GetExceptionInformation(ex));
                    MainConnector.DataWarehouse.ConnectionFailure = true;
                }
            }

            try
            {                
                // Nothing is masked or logged when the query returned no text, so Default.EditLog
                // keeps its previous value.
                if (DSMail.LogDetail != "")
                {
                    DSDatasource myDataSource = DSToolkit.CurrentDataSourceDW(0);
                    if (myDataSource != null)
                    {
                        string Passw = myDataSource.vDataSource_Password == null ? "" : myDataSource.vDataSource_Password.ToString().Trim();
                        string UserN = myDataSource.vDataSource_Username == null ? "" : myDataSource.vDataSource_Username.ToString().Trim();
                        // Strips '[RL 0]' markers and turns '.0]' into ']', so '[ERR 12.0]' reads
                        // '[ERR 12]'.
                        DSMail.LogDetail = DSMail.LogDetail.Replace("[RL 0]", "").Replace(".0]", "]");

                        // Masking only happens when the data source has a password, so with no
                        // password the username is left as is. Even then it only runs if either
                        // value occurs in the text.
                        if (Passw != "")
                        {
                            if (DSMail.LogDetail.Contains(Passw) || DSMail.LogDetail.Contains(UserN))
                            {
                                // String.Replace throws on an empty search string, so an empty
                                // username is not replaced.
                                if (UserN.Length > 0)
                                    DSMail.LogDetail = DSMail.LogDetail.Replace(Passw, "*****").Replace(UserN, "*****");
                                else
                                    DSMail.LogDetail = DSMail.LogDetail.Replace(Passw, "*****");
                                // The masked spots after '@', before ' IP' or ' E', and between
                                // commas get a fixed label instead of asterisks.
                                DSMail.LogDetail = DSMail.LogDetail.Replace("@*****.", "@pelvotor." );
                                DSMail.LogDetail = DSMail.LogDetail.Replace("***** IP", "PelvoTor IP");
                                DSMail.LogDetail = DSMail.LogDetail.Replace("***** E", "PelvoTor E");
                                DSMail.LogDetail = DSMail.LogDetail.Replace(", *****,", ", PelvoTor,");
                            }
                        }
                    }

                    Default.DSlogNow(DSMail.LogDetail, DSLog.bForceWriteLocalFile);

                    Default.EditLog = 1;
                }
            }
            catch (Exception ex)
            {
                MergeMessageResult("[DS ERROR : 0314A." + DSToolkitBase.LineNumber() + "] - Log Generation Failed.", false, "");
                Default.DSUtilLog(ComandResult, Default.GetExceptionInformation(ex), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
            }
        }


        /// <summary>
        /// Returns a text suffix summarizing one zLog_ObjectStats row's changes, only for Type 1;
        /// other types and any exception give an empty string. The ObjectStats_Key parameter hides
        /// the static property of the same name. Example: Updated 0, Deleted 2, Inserted 5,
        /// RowsAfter 10 gives ' = (2 deleted ,5 inserted)'. With Deleted 8 instead, Deleted exceeds
        /// Updated plus Inserted, so 'Error: ' and Message_DeleteMoreInserted follow the closing
        /// parenthesis. All-zero counts leave ' = '.
        /// </summary>
        private static string Complement(int ObjectStats_Key, int Type)
        {
            try
            {
                if (Type == 1) // Deleted/Inserted Before
                    return MainConnector.MetaDataSystem.ExecuteScalar_String(string.Format(@" 
                        SELECT ' = (' +
                      CASE WHEN[RowsUpdated] > RowsAfter  THEN
                             CAST([RowsUpdated] AS VARCHAR(10)) + ' deleted ' ELSE 
                                CASE WHEN[RowsUpdated] > 0  THEN
                                    CAST([RowsUpdated] AS VARCHAR(10)) + ' replaced ' ELSE '' END  END +
                        CASE WHEN[RowsDeleted] > 0 and RowsUpdated < RowsAfter THEN
                            CASE WHEN[RowsUpdated] > 0  THEN',' ELSE '' END +
                            CAST([RowsDeleted] AS VARCHAR(10)) + ' deleted ' ELSE '' END +
                        CASE WHEN[RowsInserted] > 0  THEN
                            CASE WHEN[RowsUpdated] + [RowsDeleted] > 0  THEN',' ELSE '' END + 
                            CAST([RowsInserted] AS VARCHAR(10)) + ' inserted' ELSE '' END + 
                     ')' +
                      CASE WHEN([RowsDeleted] > [RowsUpdated] + [RowsInserted]) or 
                                [RowsDeleted] > RowsAfter or 
                                [RowsUpdated] > RowsAfter  THEN
                                'Error: {0}'
                                 ELSE '' END as Complement  
                   From zLog_ObjectStats
                where[zLog_ObjectStats_Key] = {1}", MainConnector.MetaDataSystem.Message_DeleteMoreInserted, ObjectStats_Key), true).Replace("= ()," ,"").Replace("()","").Replace("= ,","");
                else
                    return "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Compares a name to DSConstantArea.EnvrmFullNam, ignoring case and surrounding spaces; a
        /// null name throws.
        /// </summary>
        public static bool IsDeviceHereName(string DeviceName)
        {
            return DeviceName.ToLower().Trim() == DSConstantArea.EnvrmFullNam.ToLower().Trim();
        }

        /// <summary>
        /// Returns true when the stats row has a suspicious count pattern and the totals do not add
        /// up. The pattern is either updates exceeding both inserts and deletes with deletes at
        /// least equal to inserts, or RowsBefore exceeding RowsAfter. The totals check needs rows
        /// kept, with Updated + Inserted + Kept differing from RowsAfter. Example: Before 10, After
        /// 8, Kept 5, Updated 0, Inserted 2 is abnormal, since 10 &gt; 8 and 0 + 2 + 5 = 7 ≠ 8. Any
        /// exception gives false.
        /// </summary>
        private static bool ThisAbnormalLoad(int ObjectStats_Key)
        {
            try
            {
                return MainConnector.MetaDataSystem.ExecuteScalar($@"            
                    SELECT  1  
                        From zLog_ObjectStats
                            Where [zLog_ObjectStats_Key] = {ObjectStats_Key} and 
                                    (([RowsUpdated] > [RowsInserted] and 
                                            [RowsUpdated] > [RowsDeleted] and 
                                            [RowsDeleted] >= [RowsInserted] ) or
                                    [RowsBefore] > [RowsAfter]) and 
                                        ([RowsKept] > 0 and 
                                        [RowsUpdated] + [RowsInserted] + [RowsKept] <> [RowsAfter])") == 1;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion Run_Local_SQL_Statement

        public static bool IsOdata(DataSource_Type dataSource_Type)
        {
            return dataSource_Type == DataSource_Type.ODATA;
        }
        public static bool IsGSheet(DataSource_Type dataSource_Type)
        {
            return dataSource_Type == DataSource_Type.GSHEET;
        }
        
        #region IsControlTableGeneration
        /// <summary>
        /// Builds the head of a T-SQL IF that tests for a user table. TestObjectTable("dbo",
        /// "Orders") gives IF OBJECT_ID(N'dbo.Orders', 'U') IS NOT NULL, and with Exist false the
        /// test becomes IS NULL. Schema and table are inserted as given, without brackets.
        /// </summary>
        public static string TestObjectTable(string Schema ,string tabela, bool Exist = true)
        {
            return "IF OBJECT_ID(N'" + Schema + "." + tabela + "', 'U') IS " + (Exist ? "NOT" : "") + " NULL";
        }
        #endregion IsControlTableGeneration

        #endregion RefreshControl_auxiliar_Functions
        #endregion Metodos
    }
}
