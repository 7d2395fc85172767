/*
 * Builds the SQL scripts and the ordered step list for a data-warehouse load job, keeping its
 * working values in static members of RefreshControl that the methods share. MountControls works
 * on one statement at a time. It assembles the staging-table script in
 * DataWarehouse.Direct_Command, the stored-delta lookup script in Delta_Script_Value, the source
 * SELECT and the output table name. All of these are templates with <@...@> tokens, and each is
 * passed through ConvertParameters only after every fragment has been added. MergeTemporaryData
 * emits an UPDATE followed by an INSERT ... WHERE NOT EXISTS from a source table into a target
 * table. The three Set*Key methods look up protocol or request keys in the metadata database.
 * LoadJob reads the Job row, the statements and the Script rows, then the JobStep rows, into six
 * parallel semicolon-joined lists. It filters and sorts those lists in step, fills DicRefreshSteps
 * and hands off to LoadStepsNow.
 */
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.RENBELIX.Model;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Security.Cryptography;
using System.Windows.Forms;
using ds.tools.lib;


namespace EvveRo.RENBELIX.DatabaseObjects.LoadControl
{
    /// <summary>
    /// Controlling the update frequency using runtime aspects.
    /// </summary>
    public static partial class RefreshControl
    {
        #region Control parameters
        /// <summary>
        /// Configuration and Return Parameters
        /// Stratefict , Standard , Custom , UplaodEXCEL , UpladCSV , API or DB2
        /// SQL Native
        /// REPLICAS   : Delta[Min-Max] -> Refresh (Must be Full)
        /// SAME SHAPE : Delta[Min-Max] -> Upsert  (Must be Full)
        /// STRETEGIC  : Delta[Min-Max,] -> Upsert  (Must be Based on a subtraction measure Max[Max] to Min[Min] - Max[Max])
        /// HISTORICAL : Delta[Min-Max] -> Upsert (simply ignore the old one)
        /// STANDARD   : Delta[Different or Function+(X)] -> Refresh
        /// </summary>
        private static void MountControls(EvveRo.RENBELIX.Model.DSDatasource dsd, EvveRo.RENBELIX.Model.DSStatement stmCurr)
        {
            //Based on SELECT source
            if (stmCurr.Work_LoadStatement.ToString().ToUpper().Contains("SELECT"))
                Data_Source_Statement = stmCurr.Work_LoadStatement.ToString();
            else
                Data_Source_Statement = "SELECT <@CTCMDMOVE@> From [<@CTTBLNAME@>]";

            //02-2018 :Tratativa garantir unicidade na tabela final para atualizar campos relacionais
            Default.DSColumnIsKey = false;
            // The key flag ends up false only when both the key setting and the date setting are
            // empty. Any non-empty value in either one sets it true, so DEFKey "" with DEFDT "X"
            // gives true. The false assignment just above is always replaced by this test.
            if (Default.DSinfo_DEFKey.ToString() == "" && Default.DSinfo_DEFDT.ToString() == "") //Niao tem como validar somente epla chave.
                Default.DSColumnIsKey = false;
            else
                Default.DSColumnIsKey = true;

            // A table schema is used only when it is non-empty and differs from the default output
            // schema. Otherwise the default schema is used in the else branch, so each job gets
            // exactly one of the two schema preambles.
            if (!string.IsNullOrEmpty(DSDataWarehouse.TableSchemaName_Out)
                && DSDataWarehouse.TableSchemaName_Out != DSDataWarehouse.DefaultSchemaName_Out)
            {
                // Direct_Command is assigned here, not appended, so anything left from the
                // previous statement is discarded. The script starts by declaring @RowsBefore from
                // the RowsBefore value. For a schema that is empty or named dbo in any letter
                // case, nothing is added. Otherwise it adds a sys.schemas check under UPDLOCK and
                // HOLDLOCK and a CREATE SCHEMA wrapped in EXECUTE, because CREATE SCHEMA must be
                // alone in its batch and cannot sit directly inside an IF.
                DataWarehouse.Direct_Command = string.Format(@"
                        DECLARE @RowsBefore int = {0}; 
                        {1}", RowsBefore
                        , (string.IsNullOrEmpty(DSDataWarehouse.TableSchemaName_Out) || DSDataWarehouse.TableSchemaName_Out.ToLower().Equals("dbo") ? ""
                                : "IF NOT EXISTS (SELECT 1 FROM sys.schemas WITH (UPDLOCK, HOLDLOCK) WHERE name = N'" + DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out), false) + "')  \r\n"
                                    + "                                EXECUTE('CREATE SCHEMA [" + DSToolkitBase.DSUnBracket(DSDataWarehouse.TableSchemaName_Out, false) + "] AUTHORIZATION [dbo]');")
                );
            }
            else
            {
                // Same preamble as above, built from the default output schema. It is reached when
                // the table schema is empty or equals the default, so both branches produce the
                // same shape of script.
                DataWarehouse.Direct_Command = string.Format(@"
                        DECLARE @RowsBefore int = {0}; 
                        {1}", RowsBefore
                        , (string.IsNullOrEmpty(DSDataWarehouse.DefaultSchemaName_Out) || DSDataWarehouse.DefaultSchemaName_Out.ToLower().Equals("dbo") ? ""
                                : "IF NOT EXISTS (SELECT 1 FROM sys.schemas WITH (UPDLOCK, HOLDLOCK) WHERE name = N'" + DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(DSDataWarehouse.DefaultSchemaName_Out), false) + "')  \r\n"
                                    + "                                EXECUTE('CREATE SCHEMA [" + DSToolkitBase.DSUnBracket(DSDataWarehouse.DefaultSchemaName_Out, false) + "] AUTHORIZATION [dbo]');")
                );
            }

            // The entity ID is trimmed once here because MergeTemporaryData later writes it into
            // SQL string literals, and stray spaces would become part of the stored value.
            Default.vEntity_EntityID = Default.vEntity_EntityID.Trim();
            // Delta_Work is used only in the default branch of the switch below. When no control
            // value is set it becomes the SQL keyword NULL, so that branch emits "Set @DVC_LMDT =
            // NULL; Set @DV_LMDT = NULL".
            string Delta_Work = (string.IsNullOrEmpty(Delta_ColumnControlValue) ? "NULL" : Delta_ColumnControlValue);

            // A Google Sheets source is forced to the Delta strategy whatever job type was
            // configured. The shared Work_JobType is overwritten before the switch below, so the
            // switch always takes the Delta branch for such sources.
            if (IsGSheet((DataSource_Type)dsd.vDataSource_TypeID) && Work_JobType != (int)LoadCtrlStrategy.Delta)
            {
                //Google Sheets may not have structured columns that isolate loading authority.
                //Until a strict LUPamdn security process (different sheets and applications , only for small tables) 
                //this type of Datasource resource does not allow the use of other LoadTypes or 
                Work_JobType = (int)LoadCtrlStrategy.Delta;
                // The forced type is written back as its numeric text into both the work field and
                // the stored field of the statement. Later steps that read either field then see
                // Delta, not the original setting.
                stmCurr.Work_LoadType = stmCurr.vStatement_LoadType = Work_JobType.ToString().Trim();
            }

            // Every strategy stages rows in a table with the _Temp suffix. The name stays a
            // template until ConvertParameters runs at the end of this method.
            Output_TableName = "[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp]";

            // Each branch appends a drop-and-create of the _Temp table to Direct_Command and sets
            // Delta_Script_Value. FullRefresh and Delta share one branch. Upsert and
            // FullKeyRefresh build a script that reads back the last delta value. Any other value
            // falls to the default branch.
            switch (Work_JobType)
            {
                //Refresh = 0, Delta (Default) = 1,  Upsert = 2, FullKeyRefresh = 3, GrowingFullRefresh = 4            
                case (int)LoadCtrlStrategy.FullRefresh:
                // For full and delta loads the staging table is dropped when it exists and created
                // again from the <@CTCreateTMP@> column list. The schema and table names are
                // passed through DSQuotMarks for the existence guards, and the _Temp suffix is
                // added after quoting.
                case (int)LoadCtrlStrategy.Delta:
                    DataWarehouse.Direct_Command += @"
                        " + IF_Exist_Object_Table(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out), DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp") + @"  
                                    DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp];
                        " + IF_NOT_Exist_Object_Table(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out), DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp") + @"
                                    CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] (<@CTCreateTMP@>);";

                    // An empty delta script means no stored delta value is read back for these
                    // strategies.
                    Delta_Script_Value = string.Empty;
                    break;

                // The Upsert staging DDL matches the full-refresh branch. The difference lies in
                // the delta script built next.
                case (int)LoadCtrlStrategy.Upsert:
                    // The _Temp drop and create is appended after the schema preamble, so the
                    // schema exists before the table that uses it is created.
                    DataWarehouse.Direct_Command += @"
                         " + IF_Exist_Object_Table(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out), DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp") + @"      
                                    DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp];
                         " + IF_NOT_Exist_Object_Table(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out), DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp") + @"
                                    CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] (<@CTCreateTMP@>);";

                    //Consider all non-NULL possibilities (including empty ones) for inclusion in the scenario to study whether it really is an Upsert scenario
                    Delta_Script_Value = @" -- Replace - Determining values ​​saved in the Data Warehouse for assembling the filter at the source.
                                " + DSConstantArea.SQLDATEFORMAT + @"
                                DECLARE @DVC_LMDT Char(" + Delta_Size + @") = NULL,@DV_LMDT " + Delta_DataType_Target + @" = NULL,@DV_Count int = 0 ;
                                IF OBJECT_ID(N'[<@CTSCHEMANAME_QUOTE@>].[<@CTTBLNAME_QUOTE@>_Temp2]', 'U') IS NOT NULL
                                BEGIN
                                    Set @DV_LMDT = (Select top 1 (" + Delta_Function + @") FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>]);
                                    IF (@DV_LMDT " + Delta_Value_NullOrEmpty + @" or @DV_LMDT is null) DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2];
                                    ELSE
                                    BEGIN
                                        Select @DV_Count = count(*) FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] WITH (NOLOCK);";

                    // When a control value exists, @DV_LMDT is replaced by a value read from the
                    // _Temp2 table. This happens inside the ELSE block opened above, so it runs
                    // only when _Temp2 exists and the final table gave a non-empty value.
                    if (!string.IsNullOrEmpty(Delta_ColumnControlValue))
                    {
                        // Inside this branch the job type is always Upsert, so the choice depends
                        // only on whether Delta_Function is set. If it is set, that expression is
                        // evaluated over _Temp2. If not, the code falls back to the MAX of the
                        // statement's delta control column.
                        if (Work_JobType == (int)LoadCtrlStrategy.Upsert && !string.IsNullOrEmpty(Delta_Function))
                        {
                            Delta_Script_Value += @"
                                        Set @DV_LMDT = (Select top 1 (" + Delta_Function + @") FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] WITH (NOLOCK));";
                        }
                        else
                        {
                            // The control column name goes through DSBracket before being placed
                            // inside MAX, so names with spaces or reserved words still form a
                            // valid column reference.
                            Delta_Script_Value += @"
                                        Set @DV_LMDT = (Select top 1 (Max(" + DSToolkitBase.DSBracket(stmCurr.Work_DeltaColumnCntrl) + @")) FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] WITH (NOLOCK));";
                        }
                    }

                    // This closes the _Temp2 blocks and then adds a fallback. If @DV_LMDT is still
                    // null or matches the empty-value fragment, and the target object exists, it
                    // is read from the final table. Delta_Value_NullOrEmpty is a predicate
                    // fragment appended right after the variable name. @DVC_LMDT is then set from
                    // Delta_Convert, and one row (converted value, raw value, _Temp2 row count) is
                    // selected for the caller to read.
                    Delta_Script_Value += @"
                                    END
                                    IF(@DV_LMDT " + Delta_Value_NullOrEmpty + @") Set @DV_LMDT = null;
                                END
                                IF (@DV_LMDT " + Delta_Value_NullOrEmpty + @" or @DV_LMDT is null) AND 
                                        EXISTS(" + IsObjectsTargetExist + @") 
                                        Set @DV_LMDT = (Select top 1 (" + Delta_Function + @") 
                                                            FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>] WITH (NOLOCK));
                                IF (@DV_LMDT " + Delta_Value_NullOrEmpty + @" or 
                                    @DV_LMDT is null)  
                                    Set @DVC_LMDT = Null;

                                Set @DVC_LMDT = " + Delta_Convert + @";
                                Select @DVC_LMDT,@DV_LMDT,@DV_Count";
                    // The Upsert branch ends with Delta_Script_Value holding a complete batch that
                    // returns exactly one three-column row.
                    break;

                // The FullKeyRefresh staging DDL matches the other branches, except that the DROP
                // statement has no terminating semicolon before the next guard.
                case (int)LoadCtrlStrategy.FullKeyRefresh:
                    // This is appended after the schema preamble, in the same way as the other
                    // strategies.
                    DataWarehouse.Direct_Command += @"
                        " + IF_Exist_Object_Table(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out), DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp") + @" 
                                    DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp]
                        " + IF_NOT_Exist_Object_Table(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out), DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp") + @"
                                    CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] (<@CTCreateTMP@>);";

                    //Consider all non-NULL possibilities (including empty ones) for inclusion in the scenario to study whether it really is an Upsert scenario
                    Delta_Script_Value = @" -- Upsert - Determining values ​​saved in the Data Warehouse for assembling the filter at the source.
                                " + DSConstantArea.SQLDATEFORMAT + @"
                                DECLARE @DVC_LMDT Char(" + Delta_Size + @") = NULL,@DV_LMDT " + Delta_DataType_Target + @" = NULL,@DV_Count int = 0 ;
                                IF OBJECT_ID(N'[<@CTSCHEMANAME_QUOTE@>].[<@CTTBLNAME_QUOTE@>_Temp2]', 'U') IS NOT NULL
                                BEGIN
                                    Set @DV_LMDT = (Select top 1 (" + Delta_Function + @") FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>] WITH (NOLOCK));
                                    IF(@DV_LMDT " + Delta_Value_NullOrEmpty + @"  or @DV_LMDT is null) DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2];
                                    ELSE
                                    BEGIN
                                        Select @DV_Count = count(*) FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] WITH (NOLOCK);";

                    // In contrast to the Upsert branch, FullKeyRefresh always takes MAX of the
                    // delta control column from _Temp2 when a control value exists. Delta_Function
                    // is not used for this override.
                    if (!string.IsNullOrEmpty(Delta_ColumnControlValue))
                    {
                        // Like the Upsert override, this sits inside the ELSE block, so _Temp2 is
                        // read only after the final table produced a usable value.
                        Delta_Script_Value += @"   
                                        Set @DV_LMDT = (Select top 1 Max(" + DSToolkitBase.DSBracket(stmCurr.Work_DeltaColumnCntrl) + @") FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] WITH (NOLOCK));";
                    }

                    // The fallback to the final table matches the Upsert branch. The last
                    // statements still always assign @DVC_LMDT from Delta_Convert and return the
                    // same three-column row.
                    Delta_Script_Value += @"
                                    END
                                    IF(@DV_LMDT " + Delta_Value_NullOrEmpty + @" ) Set @DV_LMDT = null;
                                END 
                                IF(@DV_LMDT " + Delta_Value_NullOrEmpty + @"  OR
                                    @DV_LMDT is null) AND 
                                    EXISTS(" + IsObjectsTargetExist + @") 
                                        Set @DV_LMDT = (Select top 1 (" + Delta_Function + @") FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>] WITH (NOLOCK));
                                If @DV_LMDT is null Set @DVC_LMDT = Null;
                                Set @DVC_LMDT = " + Delta_Convert + @";
                                Select @DVC_LMDT,@DV_LMDT,@DV_Count";
                    // After this break Delta_Script_Value holds the FullKeyRefresh lookup script,
                    // still with unresolved <@...@> tokens.
                    break;

                // GrowingFullRefresh builds the same drop-and-create staging script as the full
                // and delta strategies.
                case (int)LoadCtrlStrategy.GrowingFullRefresh:
                    // The names are quoted through DSQuotMarks here, as in the other named
                    // branches.
                    DataWarehouse.Direct_Command += @"
                        " + IF_Exist_Object_Table(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out), DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp") + @" 
                                DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp];
                        " + IF_NOT_Exist_Object_Table(DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableSchemaName_Out), DSToolkitBase.DSQuotMarks(DSDataWarehouse.TableName_Out) + "_Temp") + @" 
                                CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] (<@CTCreateTMP@>);";

                    // As with full and delta loads, no stored delta value is read back for this
                    // strategy.
                    Delta_Script_Value = string.Empty;
                    break;

                // Unlisted job types use token placeholders for the existence guards instead of
                // quoted output names. They also drop a table prefixed with DST before recreating
                // _Temp.
                default:
                    // These guards take the raw <@CTSCHEMANAME_QUOTE@> tokens, which
                    // ConvertParameters meets when it runs over Direct_Command at the end.
                    DataWarehouse.Direct_Command += @"
                        " + IF_Exist_Object_Table("<@CTSCHEMANAME_QUOTE@>", "<@CTTBLNAME_QUOTE@>_Temp") + @"
                            DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp];
                        " + IF_Exist_Object_Table("<@CTSCHEMANAME_QUOTE@>", "DST<@CTTBLNAME_QUOTE@>") + @"
                            DROP TABLE [DST<@CTTTMPNAME@>];
                        " + IF_NOT_Exist_Object_Table("<@CTSCHEMANAME_QUOTE@>", "<@CTTBLNAME_QUOTE@>_Temp") + @"
                             CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] (<@CTCreateTMP@>);";

                    // The default script may read a value from the final table with
                    // Delta_Function. It then unconditionally overwrites both variables with
                    // Delta_Work and returns 0 as the count. The row returned therefore always
                    // carries the configured control value, or NULL when none is set.
                    Delta_Script_Value = @"
                        " + DSConstantArea.SQLDATEFORMAT + @"
                        DECLARE @DVC_LMDT Char(" + Delta_Size + @") = NULL,@DV_LMDT " + Delta_DataType_Target + @" = NULL;
                        " + IF_Exist_Object_Table("<@CTSCHEMANAME_QUOTE@>", "<@CTTBLNAME_QUOTE@>") + @"
                            Set @DV_LMDT = (Select top 1 (" + Delta_Function + @") FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>]);
                        If @DV_LMDT is null Set @DVC_LMDT = Null;
                        Set @DVC_LMDT = " + Delta_Work + @"; Set @DV_LMDT = " + Delta_Work + @"
                        Select @DVC_LMDT,@DV_LMDT,0";
                    // After the switch, Direct_Command always ends with a staging-table drop and
                    // create, whichever branch ran.
                    break;
            }

            //Ignore for KEY generation (Need to be override by the configuration in the system table)
            if (string.IsNullOrEmpty(Delta_Value_NullOrEmpty))
                DSC.DatabaseObjects.DSCMapping.GetDeltaControl(stmCurr);

            // At most one auxiliary column script is added. The column-control script takes
            // precedence over the entity-ID script. Either one is placed before the existing
            // command, guarded by the final table existing and wrapped in Begin and End, so the
            // column change runs before the @RowsBefore declaration and the staging DDL.
            if (!string.IsNullOrEmpty(Load_Script_Add_Column_Control)) // If auxiliary table control
            {
                // Direct_Command is rebuilt with the auxiliary block first and the previously
                // built command appended unchanged after it.
                DataWarehouse.Direct_Command = @"
                        " + IF_Exist_Object_Table("<@CTSCHEMANAME_QUOTE@>", "<@CTTBLNAME_QUOTE@>") + @"
                        Begin
                            " + Load_Script_Add_Column_Control + @"
                        End
                         " + DataWarehouse.Direct_Command;
            }
            else if (!string.IsNullOrEmpty(Load_Script_Column_EntityID)) // If auxiliary table control
            {
                // This is used only when no column-control script is set, and the block is placed
                // in the same way.
                DataWarehouse.Direct_Command = @"
                        " + IF_Exist_Object_Table("<@CTSCHEMANAME_QUOTE@>", "<@CTTBLNAME_QUOTE@>") + @"
                        Begin
                            " + Load_Script_Column_EntityID + @"
                        End
                         " + DataWarehouse.Direct_Command;
            }

            // All four templates are converted only after every fragment is in place. Tokens added
            // by the switch or by the auxiliary prefix therefore go through ConvertParameters
            // along with the rest.
            Delta_Script_Value = ConvertParameters(Delta_Script_Value);
            Output_TableName = ConvertParameters(Output_TableName);
            Data_Source_Statement = ConvertParameters(Data_Source_Statement);
            // Direct_Command is converted last, after the auxiliary prefix was added to it.
            DataWarehouse.Direct_Command = ConvertParameters(DataWarehouse.Direct_Command);

            //DELTA centering is aligned with the column
            if (IsOdata((DataSource_Type)dsd.vDataSource_TypeID))
                DSC.DatabaseObjects.DSCOdataLoad.AjustControls(ref stmCurr);
        }
        #endregion Control parameters      

        /// <summary>
        /// / Standard Table Delta ?
        /// </summary>
        /// <param name="dsd"></param>
        /// <param name="stmCurr"></param>
        /// <returns></returns>
        private static bool IsStandardTable(EvveRo.RENBELIX.Model.DSDatasource dsd, EvveRo.RENBELIX.Model.DSStatement stmCurr)
        {
            // Starts false, and each later check can only keep it true or turn it false.
            bool bRetVal = false;
            // Any exception below is swallowed. bRetVal keeps whatever value it had reached before
            // the failing step, so an error in a later check can still return true.
            try
            {
                // Three conditions must all hold. The temp structure must contain the entity-ID
                // column name and the union-ID column name, both compared in lower case without
                // brackets and with commas stripped. Then either the convert setting must be empty
                // with DSLDCVRFLSH set, or the temp and final structures must match once
                // upper-cased and stripped of brackets and spaces. Inside the parentheses && binds
                // tighter than ||, so DSLDCVRFLSH pairs only with the empty convert setting.
                bRetVal = DSToolkitBase.DSLowerUnBracket(stmCurr.Work_LoadTempStructure).Contains(DSToolkitBase.DSLowerUnBracket(Load_Name_Column_EntityID).Replace(",", ""))
                       && DSToolkitBase.DSLowerUnBracket(stmCurr.Work_LoadTempStructure).Contains(DSToolkitBase.DSLowerUnBracket(Load_Name_Column_UnionID).Replace(",", ""))
                       && (string.IsNullOrEmpty(Default.DSCNTGetTConvet) && Default.DSLDCVRFLSH || DSToolkitBase.DSUnBracket(stmCurr.Work_LoadTempStructure.ToUpper().Trim(), false).Replace(" ", "") == DSToolkitBase.DSUnBracket(stmCurr.Work_LoadFinalStructureinDW.ToUpper().Trim(), false).Replace(" ", ""));

                // The temp and final structure strings must also be exactly equal, with case and
                // spacing kept. This is stricter than the normalised comparison above.
                if (bRetVal)
                    bRetVal = !(stmCurr.Work_LoadTempStructure != stmCurr.Work_LoadFinalStructureinDW);

                // Any column alias in the final transformations disqualifies the table. The check
                // looks for " AS ", " AS[", "]AS " and "]AS[", and it is case-sensitive, so "[a]
                // AS [b]" fails while a lower-case "as" is not detected.
                if (bRetVal)
                    bRetVal = (!stmCurr.Work_LoadTMP2FinalTransformations.Contains(" AS ") && !stmCurr.Work_LoadTMP2FinalTransformations.Contains(" AS[") && !stmCurr.Work_LoadTMP2FinalTransformations.Contains("]AS ") && !stmCurr.Work_LoadTMP2FinalTransformations.Contains("]AS["));

                // OData sources are never treated as standard tables, even when every structural
                // check passed.
                if (bRetVal && IsOdata((DataSource_Type)dsd.vDataSource_TypeID))
                    bRetVal = false;
            }
            catch { }

            // Returns true only when every check passed and none threw before the first
            // assignment.
            return bRetVal;
        }

        /// <summary>
        /// Merge data from temporary table to final table .
        /// </summary>
        /// <returns></returns>
        public static string MergeTemporaryData(string ContentColumnControl, string ADDColumnControl, string Upsert_Conditional_Inner_Join, string outputname, string Insertname, bool separator, EvveRo.RENBELIX.Model.DSStatement stmCurr)
        {
            // Returns an empty string when the statement has no control column list or no join
            // condition, so callers get no SQL at all in those cases.
            string ExecuteThis = "";
            if (!string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList) && !string.IsNullOrEmpty(Upsert_Conditional_Inner_Join))
            {
                string wDouble = "";
                string Contentcolumnic = "";

                string wScriptOptionalInsert = "";
                string wScriptOptionalUpdate = "";
                // Empty entries from the comma split are skipped, so a trailing comma as in "A,B,"
                // adds nothing. Each remaining name adds a "TARGET.x = SOURCE.x" pair to the SET
                // list, joined by a comma and a newline, and each name is passed through
                // DSBracket.
                foreach (string field in stmCurr.Work_CtrlColumnSList.Split(',').ToList<string>())
                {
                    if (field.ToString() != "")
                    {
                        wDouble += (string.IsNullOrEmpty(wDouble) ? "" : ",\r\n                                        ") + "TARGET." + DSToolkitBase.DSBracket(field.ToString()) + " = SOURCE." + DSToolkitBase.DSBracket(field.ToString());
                        Contentcolumnic += (string.IsNullOrEmpty(Contentcolumnic) ? "" : ",\r\n                                        ") + "SOURCE." + DSToolkitBase.DSBracket(field.ToString());
                    }
                }

                // The fixed union-ID and entity-ID values are written only when an extra column
                // list was passed and the source name is not a _Temp table. Each fragment ends in
                // a comma because it is placed directly before the column list in the SQL.
                if (!string.IsNullOrEmpty(ADDColumnControl) && !outputname.Contains("_Temp"))
                {
                    // The union-ID value is the trimmed output schema name, used both as an insert
                    // literal and in a TARGET assignment.
                    if (DSConstantArea.Activate_ColumnUnionId)
                    {
                        wScriptOptionalInsert = "'" + DSDataWarehouse.TableSchemaName_Out.ToString().Trim() + "',";
                        wScriptOptionalUpdate = "TARGET." + Load_Name_Column_UnionID + " = '" + DSDataWarehouse.TableSchemaName_Out.ToString().Trim() + "',";
                    }

                    // The entity ID is added after the union-ID value, so when both flags are on,
                    // the insert literals come in the order schema then entity.
                    if (DSConstantArea.Activate_ColumnEntityId)
                    {
                        wScriptOptionalInsert += "'" + Default.vEntity_EntityID.ToString().Trim() + "',";
                        wScriptOptionalUpdate += "TARGET." + Load_Name_Column_EntityID + " = '" + Default.vEntity_EntityID.ToString().Trim() + "',";
                    }
                }

                // When the insert target is itself a _Temp table, both the extra column list and
                // its values are cleared. The INSERT then lists only the statement's own insert
                // columns and transformations.
                if (!string.IsNullOrEmpty(ADDColumnControl) && Insertname.Contains("_Temp"))
                {
                    ADDColumnControl = ContentColumnControl = string.Empty;
                }

                // The UPDATE runs before the INSERT. If the order were reversed, rows just
                // inserted would be updated again. The INSERT uses the same join condition inside
                // NOT EXISTS, so it adds only source rows with no match. In the join text
                // SOURCE_Data and TARGET_Data are renamed to the SOURCE and TARGET aliases. The
                // two statements are separated by ";" or, when separator is true, by
                // EndBatchBlocks. ADDColumnControl is concatenated directly with the insert
                // columns, so the text passed in must carry its own trailing comma.
                ExecuteThis = @"
                            UPDATE TARGET SET " + wScriptOptionalUpdate + @"
                                    " + wDouble + @" 
                                    FROM " + Insertname + " AS TARGET JOIN " + outputname + " AS SOURCE \r\n" +
                                  "                                      ON (" + Upsert_Conditional_Inner_Join.Replace("SOURCE_Data", "SOURCE").Replace("TARGET_Data", "TARGET") + ")" + (!separator ? ";" : DSConstantArea.EndBatchBlocks) + @"

                            INSERT INTO " + Insertname + @" 
                                (" + ADDColumnControl + @"" + stmCurr.Work_LoadInsertColumns + @")
                            SELECT " + ContentColumnControl + @"" + stmCurr.Work_LoadTMP2FinalTransformations + @" 
                                        FROM " + outputname + @" SOURCE
                                    WHERE NOT EXISTS(
                                        SELECT 1
                                        FROM " + Insertname + @" TARGET
                                        WHERE (" + Upsert_Conditional_Inner_Join.Replace("SOURCE_Data", "SOURCE").Replace("TARGET_Data", "TARGET") + @"));";
            }

            // Empty when the guard at the top failed, otherwise the UPDATE and INSERT pair.
            return ExecuteThis;
        }

        /// <summary>
        /// Check if the EXE execution was launched by RequestDealingProcess
        /// </summary>
        /// <param name="sCommandLineBase"></param>
        /// <returns></returns>
        public static int SetAgentProtocolKey(string sCommandLineBase)
        {
            // Starts from the cached key, so a non-zero AgentProtocolKey, or an empty command
            // line, returns the cached value without querying.
            int iAPKey = AgentProtocolKey;
            // The lookup runs at most once per process while the key remains 0.
            if (AgentProtocolKey == 0 && !string.IsNullOrEmpty(sCommandLineBase))
            {
                // The chained assignment stores the result in both the local variable and the
                // shared AgentProtocolKey, so later calls return it from the cache. The query
                // removes all spaces from both sides and doubles single quotes in the command
                // line. "app.exe  -j 5" is therefore compared as "app.exe-j5". "order by 1 desc"
                // makes TOP 1 pick the highest key among the matches.
                iAPKey = 

                AgentProtocolKey = DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(@"
                            SELECT top 1 [AgentProtocol_Key] FROM [AgentProtocol]  WITH (NOLOCK) 
                                   Where 
                                        REPLACE(trim(RequestCommand),' ','') = '" + sCommandLineBase.Trim().Replace(" ", "").Replace("'", "''") + "' order by 1 desc;");
            }
            // Returns either the cached key or the freshly looked-up one.
            return iAPKey;
        }

        /// <summary>
        /// Check if the EXE execution was launched by RequestDealingProcess
        /// </summary>
        /// <param name="sCommandLineBase"></param>
        /// <returns></returns>
        public static int SetDealingProtocolKey(string sCommandLineBase)
        {
            // Unlike the agent variant, this one starts at 0 rather than at the cached key. It
            // returns 0 when DealingProtocolKey is already set, and it does not store its result
            // in DealingProtocolKey.
            int iDPKey = 0;
            // The query runs only while DealingProtocolKey is 0 and the command line is non-empty.
            if (DealingProtocolKey == 0 && !string.IsNullOrEmpty(sCommandLineBase))
            {
                // Uses the same space-free, quote-doubled comparison as the agent lookup, taking
                // the highest matching DealingProtocol_Key.
                iDPKey = DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(@"
                        SELECT top 1 DealingProtocol_Key FROM DealingProtocol  WITH (NOLOCK)  
                                Where  
                                        REPLACE(trim(RequestCommand),' ','') = '" + sCommandLineBase.Trim().Replace(" ", "").Replace("'", "''") + "' order by 1 desc;");
            }
            // 0 whenever the lookup was skipped.
            return iDPKey;
        }

        /// <summary>
        /// Check if the EXE execution was launched by RequestDealingProcess
        /// </summary>
        /// <param name="iProcessRunID"></param>
        /// <returns></returns>
        public static int SetDealingRequestKey(Int64 iProcessRunID)
        {
            // Starts at 0 and, like the dealing-protocol lookup, does not write the shared
            // DealingRequestKey.
            int iDRKey = 0;
            // Only a positive run ID triggers the lookup. Zero or negative IDs return 0.
            if (DealingRequestKey == 0 && iProcessRunID > 0)
            {
                // The run ID is a 64-bit number formatted straight into the SQL. The highest
                // DealingRequest_Key for that run is returned.
                iDRKey = DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(@"
                        SELECT top 1 DealingRequest_Key FROM DealingRequest  WITH (NOLOCK)  
                                Where ProcessRunID = " + iProcessRunID + @" order by 1 desc;");
            }
            // 0 when the request key was already set or the run ID was not positive.
            return iDRKey;
        }

        // carried over from RefreshControl.7.cs
        /// <summary>
        /// Method to start job execution.
        /// </summary>
        public static bool LoadJob(int Job_Job_Key)
        {
            // Sets UI timer and refresh flags for the whole job. CTL_UI_Refresh_On is cleared
            // again only on the successful path at the end.
            DSTimers.GTurnOffBuildColumnsList(true);
            DSInstanceControl.CTL_UI_Refresh_On = true;

            // "1" is the task type for statements. It is also the one-character prefix that
            // distinguishes statement order keys from script order keys.
            string vEntityAddColumnEtl = "1";
            // Clears the line shown by the UI before the task lists are built.
            RefreshUIDisplay.DSTskEvCpLine = string.Empty;
            string vJobName = String.Empty;
            string vTaskNameList = String.Empty;
            string vTaskNameOrderList = String.Empty;
            string vTaskTypeList = String.Empty;
            string vAllTables = String.Empty;
            // Empty for the first item appended and ";" afterwards, so the six lists are joined
            // with no leading separator.
            string vEndTaskIDPrefix = String.Empty;
            string vTaskParameterList = String.Empty;
            string vTaskNumberList = String.Empty;
            string vTaskCheckdList = String.Empty;
            // Becomes "1" when the job's AllTables flag is set, and is then the initial checked
            // value of every statement task.
            string vForceLoad = "0";
            List<string> vTaskNameList2;
            List<string> vTaskTypeList2;
            List<string> vTaskNameOrderList2;
            List<string> vTaskParameterList2;
            List<string> vTaskNumberList2;
            List<string> vTaskCheckdList2;

            try
            {
                #region define ram area tables 
                // The first connection reads the Job row, the statements and the Script rows. Both
                // readers share this one command object.
                using (var connection = new Microsoft.Data.SqlClient.SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                    try
                    { 
                        // Opened once. Retries below reuse this connection instead of reopening
                        // it.
                        connection.Open();
                        // CommandTimeout 0 lets the metadata queries run with no time limit. Only
                        // Job rows with Status 0 for the current entity and this key are selected.
                        var command = new Microsoft.Data.SqlClient.SqlCommand("", connection)
                        {
                            CommandTimeout = 0,
                            CommandText = string.Format(
                                @"Select [Name_Job], [JobType], COALESCE([Loadtype],0),[AllTables],COALESCE([Enabled],0) as [Enabled], COALESCE([RunMissedJobs],0) as [RunMissedJobs] FROM [Job] WITH (NOLOCK) 
                                                Where Entity_Key = '{0}'  and [Job_Key] = '{1}' and  Status = {2}",
                                Default.vEntity_Key, Job_Job_Key, 0
                            )
                        };

                        // Counts failed attempts at reading the Job row, for the retry logic in
                        // the outer catch.
                        int vTentativas = 0;
                        // Reset before the read, so a missing row leaves the load type at 0 for
                        // the not-found test below.
                        RefreshTypeLoadJob = 0;
                        // Leaves only through the break after a successful pass or through a
                        // return.
                        while (true)
                        {
                            try
                            {
                                // Only the first row is used, because of the break after the
                                // values are copied.
                                var dr = command.ExecuteReader();
                                while (dr.Read())
                                {
                                    // A disabled job stops with error 11900. The check is skipped
                                    // when a UI code argument is present, so a disabled job still
                                    // runs when launched that way.
                                    if (int.Parse(dr["Enabled"].ToString().Trim()) != 1 && string.IsNullOrEmpty(Default.ArgUICode))
                                    {
                                        SetMessageResult("[DS ERROR: 11900] -  Job " + Job_Job_Key.ToString() + ", Disabled: exiting Job.", (false));
                                        Default.DSUtilLog(ComandResult, "_", Default.gAppCnstETLProdNam, 1, true, false, false, false, 0, 0);
                                        return false;
                                    }

                                    // The job name, load type and AllTables flag are taken from
                                    // columns 0, 2 and 3. Column 2 was coalesced to 0 in the
                                    // query.
                                    vJobName = dr.GetValue(0).ToString().Trim();
                                    RefreshTypeLoadJob = int.Parse(dr.GetValue(2).ToString());
                                    vAllTables = dr.GetValue(3).ToString().Trim();
                                    break;
                                }
                                // The reader must be closed before the same command runs the
                                // Script query.
                                dr.Close();

                                // The job counts as not found only when both the name is empty and
                                // the load type is 0.
                                if (string.IsNullOrEmpty(vJobName) && RefreshTypeLoadJob == 0)
                                {
                                    SetMessageResult("[DS ERROR: 11800] -  Job " + Job_Job_Key.ToString() + ", initialization failed. Requested resource currently unavailable, check Settings.", (false));
                                    Default.DSUtilLog(ComandResult, "_", Default.gAppCnstETLProdNam, 1, true, false, false, false, 0, 0);
                                    return false;
                                }
                            // Errors from here on are caught by the catches that return, so they
                            // are never retried. Only a failure while reading the Job row reaches
                            // the retry catch, and the task lists are never half built when a
                            // retry starts.
                            try
                            {
                                    // AllTables "1" makes every statement task start checked.
                                    if (vAllTables == "1")
                                    {
                                        vForceLoad = "1";
                                    }

                                    // A running counter that gives each task, statement or script,
                                    // its initial position number.
                                    var vFullTaskList = 0;
                                    List<string> vTaskDetails = new List<string>();
                                    string vDataSourceAlias = string.Empty;

                                    // When more than one data source is loaded, statements whose
                                    // data source key is missing from dicDataSource are skipped.
                                    // The rest are prefixed with the source alias and a dot. With
                                    // a single data source no prefix is added and nothing is
                                    // skipped.
                                    foreach (var stmCurr in Default.dicStatement)
                                    {
                                        if (Default.dicDataSource.Count > 1)
                                        {
                                            int _vStatement_DataSource_Key = stmCurr.Value.vStatement_DataSource_Key;

                                            if (!Default.dicDataSource.ContainsKey(_vStatement_DataSource_Key))
                                                continue;

                                            vDataSourceAlias = Default.dicDataSource[_vStatement_DataSource_Key].vDataSource_Alias.ToString() + ".";
                                        }
                                        // Each entry is "name|id". Semicolons in the name are
                                        // written as "&#59" because ";" separates list items, and
                                        // they are restored when the step is built.
                                        vTaskDetails.Add(vDataSourceAlias + stmCurr.Value.vStatement_Name_Statement.Replace(";", "&#59") + "|" + stmCurr.Value.vStatement_ID);
                                    }
                                    // Sorting by the prefixed name sets the initial order of
                                    // statement tasks before any step order is applied.
                                    vTaskDetails.Sort();

                                    try
                                    {
                                        // Each statement adds one item to all six lists, keeping
                                        // them aligned by index. ID 42 with counter 0 gives order
                                        // key "142", type "1", an empty parameter, the checked
                                        // value vForceLoad and number "10".
                                        foreach (var itemLine in vTaskDetails)
                                        {
                                            string[] vItem = itemLine.Split('|');
                                            vTaskNameList += vEndTaskIDPrefix + vItem[0].Trim();
                                            vTaskNameOrderList += vEndTaskIDPrefix + vEntityAddColumnEtl + vItem[1].Trim();
                                            vTaskTypeList += vEndTaskIDPrefix + vEntityAddColumnEtl;
                                            vTaskParameterList += vEndTaskIDPrefix;
                                            vTaskCheckdList += vEndTaskIDPrefix + vForceLoad;
                                            vTaskNumberList += vEndTaskIDPrefix + vEntityAddColumnEtl + vFullTaskList.ToString();
                                            vFullTaskList += 1;
                                            // After the first item, every append starts with the
                                            // separator.
                                            if (string.IsNullOrEmpty(vEndTaskIDPrefix))
                                                vEndTaskIDPrefix = ";";
                                        }
                                        try
                                        {
                                            // Reuses the command for all active Script rows of the
                                            // entity, ordered by type and key. Script items are
                                            // appended after every statement item.
                                            command.CommandText = string.Format(@"Select [Script_Key],COALESCE([Type],0),COALESCE([ScriptName],''),COALESCE([SPName],''),COALESCE([Desc],''),COALESCE([SPParameters],'') FROM [Script]
                                                Where Entity_Key = '{0}' and Status = {1} ORDER BY Entity_Key,Type,Script_Key;", Default.vEntity_Key, 0);
                                            var drs = command.ExecuteReader();
                                            while (drs.Read())
                                            {
                                                // Script names are encoded the same way as statement
                                                // names.
                                                vTaskNameList += vEndTaskIDPrefix + drs.GetValue(2).ToString().Replace(";", "&#59");
                                                // The order key is the script type followed by the
                                                // key, so type 2 with key 7 gives "27".
                                                vTaskNameOrderList += vEndTaskIDPrefix + drs.GetValue(1) + drs.GetValue(0);
                                                vTaskTypeList += vEndTaskIDPrefix + drs.GetValue(1);

                                                string vSPParameters = "";
                                                // Parameters of type "1" scripts are taken as
                                                // stored. Every other type is passed through
                                                // CheckParameters first.
                                                if (drs.GetValue(1).ToString() == "1") // type <> 0 - Not Check parameter for process search
                                                {
                                                    vSPParameters = drs.GetValue(5).ToString();
                                                }
                                                else
                                                {
                                                    vSPParameters = CheckParameters(drs.GetValue(5).ToString());
                                                }
                                                // Encoded so that semicolons inside parameters
                                                // cannot split the list.
                                                vTaskParameterList += vEndTaskIDPrefix + vSPParameters.Replace(";", "&#59");
                                                // Scripts start unchecked and are enabled only by a
                                                // JobStep row.
                                                vTaskCheckdList += vEndTaskIDPrefix + "0";
                                                // Unlike statements, the script number has no type
                                                // prefix. All numbers are replaced later anyway.
                                                vTaskNumberList += vEndTaskIDPrefix + vFullTaskList.ToString();
                                                vFullTaskList += 1;
                                                if (string.IsNullOrEmpty(vEndTaskIDPrefix))
                                                    vEndTaskIDPrefix = ";";
                                            }
                                            // Closed so the connection is free for later use.
                                            drs.Close();
                                        }
                                        catch (Exception e4)
                                        {
                                            // A failure in the Script query ends the job with a
                                            // false result.
                                            Default.DSUtilLog("[DS ERROR : Job 9185.1] Job not found or inactive at the moment.", Default.GetExceptionInformation(e4).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                                            return false;
                                        }
                                    }
                                    catch (Exception e3)
                                    {
                                        // Covers failures while appending the sorted statement
                                        // tasks.
                                        Default.DSUtilLog("[DS ERROR : Job 9185.2] Job not found or inactive at the moment.", Default.GetExceptionInformation(e3).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                                        return false;
                                    }
                                }
                                catch (Exception e2)
                                {
                                    // Covers failures while building and sorting the statement
                                    // entries.
                                    Default.DSUtilLog("[DS ERROR : Job 9185.3] Job not found or inactive at the moment.", Default.GetExceptionInformation(e2).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                                    return false;
                                }
                                // Reached only after every list is built, which ends the retry
                                // loop.
                                break;
                            }
                            catch (Exception e5)
                            {
                                // Up to three attempts in total, with a 700 ms pause after each
                                // failure. The third failure is logged as 9185.4 and returns
                                // false.
                                vTentativas += 1;
                                System.Threading.Thread.Sleep(700);
                                if (vTentativas < 3) continue;
                                Default.DSUtilLog("[DS ERROR : Job 9185.4] Job not found or inactive at the moment.", Default.GetExceptionInformation(e5).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                                return false;
                            }
                        }
                    }
                    catch (Exception eA)
                    {
                        // Covers a failure to open the connection.
                        Default.DSUtilLog("   [DS ERROR : 0400M ] - " + eA.Message, Default.GetExceptionInformation(eA).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                        return false;
                    }
            }
            catch (Exception eA)
            {
                // Catches anything escaping the using block, including errors while disposing the
                // connection.
                Default.DSUtilLog("[DS ERROR : Job 9185] Job not found or inactive at the moment.", Default.GetExceptionInformation(eA).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                return false;
            }

            #endregion

            #region build tasks and execution lists and divide them as needed
            // Splitting the six strings gives parallel lists. Index i in each one describes the
            // same task, and every later step changes them together.
            vTaskNameList2 = vTaskNameList.Split(';').ToList();
            vTaskNameOrderList2 = vTaskNameOrderList.Split(';').ToList();
            vTaskTypeList2 = vTaskTypeList.Split(';').ToList();
            vTaskParameterList2 = vTaskParameterList.Split(';').ToList();
            vTaskNumberList2 = vTaskNumberList.Split(';').ToList();
            vTaskCheckdList2 = vTaskCheckdList.Split(';').ToList();

            try
            {
                // A separate connection reads the JobStep rows that decide which tasks run and in
                // what order.
                using (var connection = new Microsoft.Data.SqlClient.SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                    try
                    { 
                        connection.Open();

                        // Only enabled JobStep rows with Status 0 are read, ordered by LineID.
                        var command = new Microsoft.Data.SqlClient.SqlCommand("", connection)
                        {
                            CommandTimeout = 0,
                            CommandText = string.Format(@"
                                SELECT [Job_Key],COALESCE([Statement_ID],0) ,COALESCE([Script_Key],0) ,COALESCE([LineID],0) ,COALESCE([Type],0)  FROM [JobStep] WITH (NOLOCK) 
                                       Where JobStep.Entity_Key = {0} and JobStep.Job_Key = {1} and 
                                             JobStep.Status = {2} and [Enabled] = 1 Order by [Entity_Key],[Job_Key],[LineID],[Type],[Statement_ID],[Script_Key]", Default.vEntity_Key, Job_Job_Key, 0)
                        };

                        // The rows are matched against the order keys built above.
                        var dr = command.ExecuteReader();
                        var vTaskPos = 0;
                        // Every number is reset to "-1" and every task to unchecked. The
                        // provisional values set above are discarded, and from here the JobStep
                        // rows decide which tasks are checked.
                        for (int i = 0; i < vTaskNumberList2.Count; i++)
                        {
                            vTaskNumberList2[i] = "-1";
                            vTaskCheckdList2[i] = "0";
                        }

                        var vTaskOrderPos = 0;
                        while (dr.Read())
                        {
                            // The step's LineID becomes the task's sort number.
                            var vTaskNumberOrder = dr.GetValue(3).ToString().Trim();
                            // Type "1" steps are matched by type and Statement_ID, so Statement_ID
                            // 42 looks for "142". Other types are matched by type and Script_Key.
                            if (dr.GetValue(4).ToString().Trim() == "1")
                            {
                                vTaskPos = vTaskNameOrderList2.IndexOf(dr.GetValue(4).ToString() + dr.GetValue(1));
                            }
                            else
                            {
                                vTaskPos = vTaskNameOrderList2.IndexOf(dr.GetValue(4).ToString() + dr.GetValue(2));
                            }

                            // Steps that match no task are ignored.
                            if (vTaskPos >= 0)
                            {
                                if (vAllTables == "1" && vTaskTypeList2[vTaskPos] == "1")
                                {
                                    vTaskCheckdList2[vTaskPos] = "1";
                                }
                                // Tracks the highest matched list index, not the highest LineID.
                                // Unmatched tasks are numbered from there.
                                if (vTaskOrderPos < vTaskPos)
                                    vTaskOrderPos = vTaskPos;

                                // If two steps map to the same task, the LineID from the later row
                                // wins.
                                if (vTaskNumberList2[vTaskPos] != vTaskNumberOrder)
                                    vTaskNumberList2[vTaskPos] = vTaskNumberOrder;

                                // Every matched task is checked, whatever the AllTables flag
                                // holds.
                                vTaskCheckdList2[vTaskPos] = "1";
                            }
                        }

                        // The reader is closed before any further work on this connection.
                        dr.Close();

                        // Tasks with no step row are numbered after the highest matched index.
                        // With three tasks where indexes 0 and 2 matched, index 1 gets "3".
                        for (int i = 0; i < vTaskNumberList2.Count; i++)
                        {
                            if (vTaskNumberList2[i] == "-1")
                            {
                                vTaskOrderPos += 1;
                                vTaskNumberList2[i] = vTaskOrderPos.ToString();
                                // Unmatched statements take the AllTables flag as their checked
                                // value. Unmatched scripts stay unchecked.
                                if (vTaskTypeList2[i] == "1")
                                    vTaskCheckdList2[i] = vAllTables;
                            }
                        }

                        // Holding values for swapping one position across all six lists at once.
                        var vTaskNameSwap = string.Empty;
                        var vTaskLabelSwap = string.Empty;
                        var vTaskTypeSwap = string.Empty;
                        var vTaskNumberSwap = string.Empty;
                        var vTaskCheckSwap = string.Empty;
                        var vTaskParameterSwap = string.Empty;

                        // Walks backwards so that removing index i does not shift the indexes
                        // still to be visited. Each list drops the same position, which keeps the
                        // lists aligned.
                        for (int i = vTaskNumberList2.Count - 1; i >= 0; i--)
                        {
                            if (vTaskCheckdList2[i] != "1")
                            {
                                var newListName = new List<string>(vTaskNameOrderList2);
                                newListName.RemoveAt(i);
                                // Joining and splitting again gives the same items, because
                                // entries never contain a raw ";".
                                vTaskNameOrderList2 = string.Join(";", newListName).Split(';').ToList();

                                var newListType = new List<string>(vTaskTypeList2);
                                newListType.RemoveAt(i);
                                vTaskTypeList2 = string.Join(";", newListType).Split(';').ToList();

                                var newListID = new List<string>(vTaskNameList2);
                                newListID.RemoveAt(i);
                                vTaskNameList2 = string.Join(";", newListID).Split(';').ToList();

                                var newListOrder = new List<string>(vTaskNumberList2);
                                newListOrder.RemoveAt(i);
                                vTaskNumberList2 = string.Join(";", newListOrder).Split(';').ToList();

                                var newListChkd = new List<string>(vTaskCheckdList2);
                                newListChkd.RemoveAt(i);
                                vTaskCheckdList2 = string.Join(";", newListChkd).Split(';').ToList();

                                var newListParameter = new List<string>(vTaskParameterList2);
                                newListParameter.RemoveAt(i);
                                vTaskParameterList2 = string.Join(";", newListParameter).Split(';').ToList();
                            }
                        }

                        // Bubble sort by sort number, and by numeric order key when the numbers
                        // are equal. Every swap moves all six lists together. Numbers 3 and 1
                        // swap. Equal numbers with keys "142" and "27" also swap, so the script
                        // runs first.
                        var swapped = true;
                        while (swapped)
                        {
                            swapped = false;
                            for (var x = 0; x < vTaskNumberList2.Count - 1; x++)
                            {
                                // Both values are parsed as integers each time, so a non-numeric
                                // entry here throws and is caught by the outer catch.
                                if (int.Parse(vTaskNumberList2[x]) > int.Parse(vTaskNumberList2[x + 1]))
                                {
                                    swapped = true;
                                    vTaskTypeSwap = vTaskTypeList2[x + 1];
                                    vTaskNameSwap = vTaskNameOrderList2[x + 1];
                                    vTaskLabelSwap = vTaskNameList2[x + 1];
                                    vTaskNumberSwap = vTaskNumberList2[x + 1];
                                    vTaskCheckSwap = vTaskCheckdList2[x + 1];
                                    vTaskParameterSwap = vTaskParameterList2[x + 1];

                                    vTaskNameOrderList2[x + 1] = vTaskNameOrderList2[x];
                                    vTaskNameList2[x + 1] = vTaskNameList2[x];
                                    vTaskTypeList2[x + 1] = vTaskTypeList2[x];
                                    vTaskNumberList2[x + 1] = vTaskNumberList2[x];
                                    vTaskCheckdList2[x + 1] = vTaskCheckdList2[x];
                                    vTaskParameterList2[x + 1] = vTaskParameterList2[x];

                                    vTaskNameOrderList2[x] = vTaskNameSwap;
                                    vTaskNameList2[x] = vTaskLabelSwap;
                                    vTaskTypeList2[x] = vTaskTypeSwap;
                                    vTaskNumberList2[x] = vTaskNumberSwap;
                                    vTaskCheckdList2[x] = vTaskCheckSwap;
                                    vTaskParameterList2[x] = vTaskParameterSwap;
                                }
                                else if (int.Parse(vTaskNumberList2[x]) == int.Parse(vTaskNumberList2[x + 1]))
                                {
                                    // The tie-break compares whole order keys as numbers, type
                                    // digit included.
                                    if (int.Parse(vTaskNameOrderList2[x]) > int.Parse(vTaskNameOrderList2[x + 1]))
                                    {
                                        swapped = true;
                                        vTaskTypeSwap = vTaskTypeList2[x + 1];
                                        vTaskNameSwap = vTaskNameOrderList2[x + 1];
                                        vTaskLabelSwap = vTaskNameList2[x + 1];
                                        vTaskNumberSwap = vTaskNumberList2[x + 1];
                                        vTaskCheckSwap = vTaskCheckdList2[x + 1];
                                        vTaskParameterSwap = vTaskParameterList2[x + 1];

                                        vTaskNameOrderList2[x + 1] = vTaskNameOrderList2[x];
                                        vTaskNameList2[x + 1] = vTaskNameList2[x];
                                        vTaskTypeList2[x + 1] = vTaskTypeList2[x];
                                        vTaskNumberList2[x + 1] = vTaskNumberList2[x];
                                        vTaskCheckdList2[x + 1] = vTaskCheckdList2[x];
                                        vTaskParameterList2[x + 1] = vTaskParameterList2[x];

                                        vTaskNameOrderList2[x] = vTaskNameSwap;
                                        vTaskNameList2[x] = vTaskLabelSwap;
                                        vTaskTypeList2[x] = vTaskTypeSwap;
                                        vTaskNumberList2[x] = vTaskNumberSwap;
                                        vTaskCheckdList2[x] = vTaskCheckSwap;
                                        vTaskParameterList2[x] = vTaskParameterSwap;
                                    }
                                }
                            }
                        }

                        // After sorting, the numbers are replaced with the positions 0 to n-1.
                        for (int i = 0; i < vTaskNumberList2.Count; i++)
                        {
                            vTaskNumberList2[i] = i.ToString();
                        }

                        // Runs after the lists are final and before any step is built.
                        Default.EnvironmentTablesBuilder();

                        // Falls back to the DSDataWarehouse connection string when the main
                        // connector has none set.
                        if (string.IsNullOrEmpty(MainConnector.DataWarehouse.ConnectionStrings))
                        {
                            MainConnector.DataWarehouse.ConnectionStrings = DSDataWarehouse.ConnectionStrings;
                        }

                        // The job name is stored as the scheduled task name for the rest of the
                        // run.
                        Default.DS_Site_SchTskName = vJobName;
                        // Called before the step dictionary is filled.
                        PingStatement();
                        try
                        {
                            // The step dictionary is shared static state, so it is cleared here to
                            // drop steps left from an earlier run.
                            DicRefreshSteps.Clear();
                            for (int taskCount = 0; taskCount < vTaskNameOrderList2.Count; taskCount++)
                            {
                                try
                                {
                                    // Frozen statements are skipped. Substring(1) drops the
                                    // one-character type prefix, so "142" gives statement 42,
                                    // which assumes the type is a single digit.
                                    if (int.Parse(vTaskTypeList2[taskCount]) == 1 && Default.dicStatement[int.Parse(vTaskNameOrderList2[taskCount].Substring(1))].Work_Ctrl_isFreeze == 1) // Ignore freeze steps.
                                        continue;

                                    // Each checked task becomes one step, with semicolons restored
                                    // in its name and parameter, load type "0" and no error.
                                    DSRefeshsteps dSRefe = new DSRefeshsteps();
                                    dSRefe.ObjectID = int.Parse(vTaskNameOrderList2[taskCount].Substring(1));
                                    dSRefe.ObjectType = int.Parse(vTaskTypeList2[taskCount]);
                                    dSRefe.ObjectName = vTaskNameList2[taskCount].Replace("&#59", ";");
                                    dSRefe.Obj_Parameter = vTaskParameterList2[taskCount].Replace("&#59", ";");
                                    dSRefe.Obj_Checkd = vTaskCheckdList2[taskCount] == "1";
                                    dSRefe.Obj_LoadType = "0";
                                    dSRefe.Ret_MSNError = "";
                                    dSRefe.Return = 0;
                                    // SetDeviceStep receives the step by reference before it is
                                    // stored, so it can change any field.
                                    SetDeviceStep(ref dSRefe);

                                    try
                                    {
                                        // Each statement step resets the status of its data source
                                        // to None. Lookup errors, such as a missing key, are
                                        // ignored.
                                        if (dSRefe.ObjectType == 1)
                                        {
                                            Default.dicDataSource[Default.dicStatement[dSRefe.ObjectID].vStatement_DataSource_Key].vDataSource_Status = DataSourceStatus.None;
                                        }
                                    }
                                    catch { }

                                    try
                                    {
                                        // The key is the type digits followed by the ID, so type 1
                                        // with ID 42 gives 142. A duplicate key throws and is
                                        // swallowed, so only the first step with that key is kept.
                                        DicRefreshSteps.Add(int.Parse(dSRefe.ObjectType + dSRefe.ObjectID.ToString()), dSRefe);
                                    }
                                    catch { }

                                    // Keeps the longest step name, which is used as the title
                                    // width.
                                    ObjectMaxTitle = Math.Max(ObjectMaxTitle, dSRefe.ObjectName.Length);
                                }
                                catch
                                {

                                }
                            }

                            // Load Ping Tables
                            DSTimers.LoadPingTableON();

                            // With no steps, error 4001 is logged. The method still continues to
                            // the end and returns true.
                            if (DicRefreshSteps.Count > 0)
                            {
                                // Runs the steps collected in DicRefreshSteps.
                                LoadStepsNow();
                            }
                            else
                            {
                                // Logged without a false return, so the caller cannot tell this
                                // case from a run with steps.
                                Default.DSUtilLog("[DS ERROR: 4001] Unexpected failure when starting refresh. Review or consult technical support. ", "_", Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);
                            }
                        }
                        catch (Exception eB)
                        {
                            // A failure while building or running the steps returns false before
                            // the release and UI reset at the end.
                            Default.DSUtilLog("   [DS ERROR : 0400M ] - " + eB.Message, Default.GetExceptionInformation(eB).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                            return false;
                        }
                    }
                    catch (Exception eA)
                    {
                        // Covers failures while reading JobStep rows or while sorting.
                        Default.DSUtilLog("   [DS ERROR : 0400M ] - " + eA.Message, Default.GetExceptionInformation(eA).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                        return false;
                    }
            }
            catch (Exception ex)
            {
                // Blanks the percentage display before logging the error.
                RefreshUIDisplay.DSTskDispPerc = " ";
                // When the exception text contains "line", the text from there up to the next
                // gAppCstLineSkip is added to the message, with "line " removed. Otherwise only
                // ex.Message is logged.
                Default.DSUtilLog("[DS ERROR : Job 9270] - " + ex.Message + (ex.ToString().IndexOf("line") < 0 ? "" : ex.ToString().Substring(ex.ToString().IndexOf("line")).Substring(0, ex.ToString().Substring(ex.ToString().IndexOf("line")).ToString().IndexOf(DSConstantArea.gAppCstLineSkip)).Replace("line ", "")), Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive, true, 0, 0);
                return false;
            }

            #endregion

            // Only the success path reaches this release.
            Default.ReleaseAccess_Job();
            RefreshUIDisplay.DSTskDispPerc = " ";

            // Clears the refresh flag set at the start and the forced run ID.
            DSInstanceControl.CTL_UI_Refresh_On = false;
            DSInstanceControl.RunIDInstance_Force = "";
            // Sends a final update for the entity with code 10 and -1, using the previous run
            // instance ID.
            DSSocket.Update(Default.vEntity_Key, DSInstanceControl.RunIDInstance_Old, 10, -1, "", "", "", 0, DSConstantArea.EnvrmDeviceKey);
            // True means the steps were built and handed off. It does not report the result of the
            // steps themselves.
            return true;
        }
    }
}
