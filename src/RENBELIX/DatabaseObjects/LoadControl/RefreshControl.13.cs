using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.RENBELIX.Model;
using System;
using System.Linq;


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
                Data_Source_Statement = stmCurr.Work_LoadStatement.ToString().ToString();
            else
                Data_Source_Statement = "SELECT <@CTCMDMOVE@> From [<@CTTBLNAME@>]";

            //02-2018 :Tratativa garantir unicidade na tabela final para atualizar campos relacionais
            Default.DSColumnIsKey = false;
            // The key flag is false only when both DEFKey and DEFDT are empty. Either one alone
            // sets it.
            if (Default.DSinfo_DEFKey.ToString() == "" && Default.DSinfo_DEFDT.ToString() == "") //Niao tem como validar somente epla chave.
                Default.DSColumnIsKey = false;
            else
                Default.DSColumnIsKey = true;

            // The schema check takes UPDLOCK and HOLDLOCK so that concurrent loads in a
            // transaction cannot both find the schema missing. CREATE SCHEMA is wrapped in EXECUTE
            // because it must be alone in its batch. Nothing is created for an empty name or "dbo"
            // (any case).
            if (!string.IsNullOrEmpty(MainConnector.DSDataWarehouse.TableSchemaName_Out)
                && MainConnector.DSDataWarehouse.TableSchemaName_Out != MainConnector.DSDataWarehouse.DefaultSchemaName_Out)
            {
                // This assignment replaces any earlier command; the switch below appends the
                // staging statements to it.
                DataWarehouse.Direct_Command = string.Format(@"
                        DECLARE @RowsBefore int = {0}; 
                        {1}", RowsBefore
                        , (string.IsNullOrEmpty(MainConnector.DSDataWarehouse.TableSchemaName_Out) || MainConnector.DSDataWarehouse.TableSchemaName_Out.ToLower().Equals("dbo") ? ""
                                : "IF NOT EXISTS (SELECT 1 FROM sys.schemas WITH (UPDLOCK, HOLDLOCK) WHERE name = N'" + DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(MainConnector.DSDataWarehouse.TableSchemaName_Out), false) + "')  \r\n"
                                    + "                                EXECUTE('CREATE SCHEMA [" + MainConnector.DSToolkitBase.DSUnBracket(MainConnector.DSDataWarehouse.TableSchemaName_Out, false) + "] AUTHORIZATION [dbo]');")
                );
            }
            else
            {
                DataWarehouse.Direct_Command = string.Format(@"
                        DECLARE @RowsBefore int = {0}; 
                        {1}", RowsBefore
                        , (string.IsNullOrEmpty(MainConnector.DSDataWarehouse.DefaultSchemaName_Out) || MainConnector.DSDataWarehouse.DefaultSchemaName_Out.ToLower().Equals("dbo") ? ""
                                : "IF NOT EXISTS (SELECT 1 FROM sys.schemas WITH (UPDLOCK, HOLDLOCK) WHERE name = N'" + DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(MainConnector.DSDataWarehouse.DefaultSchemaName_Out), false) + "')  \r\n"
                                    + "                                EXECUTE('CREATE SCHEMA [" + MainConnector.DSToolkitBase.DSUnBracket(MainConnector.DSDataWarehouse.DefaultSchemaName_Out, false) + "] AUTHORIZATION [dbo]');")
                );
            }

            // The entity ID is embedded in SQL literals during the merge, so stray spaces would
            // become part of the stored value.
            Default.vEntity_EntityID = Default.vEntity_EntityID.Trim();
            // Gives the default branch the literal NULL instead of an empty expression, which
            // would leave "Set @DV_LMDT = ;".
            string Delta_Work = (string.IsNullOrEmpty(Delta_ColumnControlValue) ? "NULL" : Delta_ColumnControlValue);

            if (IsGSheet((DataSource_Type)dsd.vDataSource_TypeID) && Work_JobType != (int)LoadCtrlStrategy.Delta)
            {
                //Google Sheets may not have structured columns that isolate loading authority.
                //Until a strict LUPamdn security process (different sheets and applications , only for small tables) 
                //this type of Datasource resource does not allow the use of other LoadTypes or 
                Work_JobType = (int)LoadCtrlStrategy.Delta;
                // Both statement fields receive the forced type, so later steps read Delta rather
                // than the configured type.
                stmCurr.Work_LoadType = stmCurr.vStatement_LoadType = Work_JobType.ToString().Trim();
            }

            // Placeholders here are resolved by ConvertParameters after the switch.
            Output_TableName = "[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp]";

            switch (Work_JobType)
            {
                //Refresh = 0, Delta (Default) = 1,  Upsert = 2, FullKeyRefresh = 3, GrowingFullRefresh = 4            
                case (int)LoadCtrlStrategy.FullRefresh:
                // FullRefresh falls through to Delta. Both rebuild the staging table and leave
                // Delta_Script_Value empty, so no watermark is queried.
                case (int)LoadCtrlStrategy.Delta:
                    // The staging table is dropped and recreated every run, so rows from an
                    // earlier run never carry into this load.
                    DataWarehouse.Direct_Command += @"
                        " + IF_Exist_Object_Table(MainConnector.DSToolkitBase.DSQuotMarks(MainConnector.DSDataWarehouse.TableSchemaName_Out), MainConnector.DSToolkitBase.DSQuotMarks(MainConnector.DSDataWarehouse.TableName_Out) + "_Temp") + @"  
                                    DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp];
                        " + IF_NOT_Exist_Object_Table(MainConnector.DSToolkitBase.DSQuotMarks(MainConnector.DSDataWarehouse.TableSchemaName_Out), MainConnector.DSToolkitBase.DSQuotMarks(MainConnector.DSDataWarehouse.TableName_Out) + "_Temp") + @"
                                    CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] (<@CTCreateTMP@>);";

                    Delta_Script_Value = string.Empty;
                    break;

                // The watermark script reads a leftover _Temp2 if one exists. It drops _Temp2 when
                // the final table gives no value, and otherwise counts its rows before the
                // fallback to the final table.
                case (int)LoadCtrlStrategy.Upsert:
                    DataWarehouse.Direct_Command += @"
                         " + IF_Exist_Object_Table(MainConnector.DSToolkitBase.DSQuotMarks(MainConnector.DSDataWarehouse.TableSchemaName_Out), MainConnector.DSToolkitBase.DSQuotMarks(MainConnector.DSDataWarehouse.TableName_Out) + "_Temp") + @"      
                                    DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp];
                         " + IF_NOT_Exist_Object_Table(MainConnector.DSToolkitBase.DSQuotMarks(MainConnector.DSDataWarehouse.TableSchemaName_Out), MainConnector.DSToolkitBase.DSQuotMarks(MainConnector.DSDataWarehouse.TableName_Out) + "_Temp") + @"
                                    CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] (<@CTCreateTMP@>);";

                    //Consider all non-NULL possibilities (including empty ones) for inclusion in the scenario to study whether it really is an Upsert scenario
                    Delta_Script_Value = @" -- Replace - Determining values ​​saved in the Data Warehouse for assembling the filter at the source.
                                " + MainConnector.DSConstantArea.SQLDATEFORMAT + @"
                                DECLARE @DVC_LMDT Char(" + Delta_Size + @") = NULL,@DV_LMDT " + Delta_DataType_Target + @" = NULL,@DV_Count int = 0 ;
                                IF OBJECT_ID(N'[<@CTSCHEMANAME_QUOTE@>].[<@CTTBLNAME_QUOTE@>_Temp2]', 'U') IS NOT NULL
                                BEGIN
                                    Set @DV_LMDT = (Select top 1 (" + Delta_Function + @") FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>]);
                                    IF (@DV_LMDT " + Delta_Value_NullOrEmpty + @" or @DV_LMDT is null) DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2];
                                    ELSE
                                    BEGIN
                                        Select @DV_Count = count(*) FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] WITH (NOLOCK);";

                    // Without a control value, the watermark stays whatever was read from the
                    // final table.
                    if (!string.IsNullOrEmpty(Delta_ColumnControlValue))
                    {
                        // Within this case the job type is always Upsert, so the choice depends
                        // only on Delta_Function. When it is set, it is evaluated over _Temp2;
                        // otherwise the maximum of the control column is taken.
                        if (Work_JobType == (int)LoadCtrlStrategy.Upsert && !string.IsNullOrEmpty(Delta_Function))
                        {
                            Delta_Script_Value += @"
                                        Set @DV_LMDT = (Select top 1 (" + Delta_Function + @") FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] WITH (NOLOCK));";
                        }
                        else
                        {
                            Delta_Script_Value += @"
                                        Set @DV_LMDT = (Select top 1 (Max(" + MainConnector.DSToolkitBase.DSBracket(stmCurr.Work_DeltaColumnCntrl) + @")) FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] WITH (NOLOCK));";
                        }
                    }

                    // Closes the _Temp2 branch and turns an empty watermark into NULL. If the
                    // value is still empty or NULL and the target exists, it falls back to the
                    // final table. The script ends with a single row of @DVC_LMDT, @DV_LMDT and
                    // @DV_Count. The default branch returns the same three columns, with 0 as the
                    // count.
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
                    break;

                // Same as Upsert, except the _Temp2 watermark is always the maximum of the control
                // column.
                case (int)LoadCtrlStrategy.FullKeyRefresh:
                    DataWarehouse.Direct_Command += @"
                        " + IF_Exist_Object_Table(MainConnector.DSToolkitBase.DSQuotMarks(MainConnector.DSDataWarehouse.TableSchemaName_Out), MainConnector.DSToolkitBase.DSQuotMarks(MainConnector.DSDataWarehouse.TableName_Out) + "_Temp") + @" 
                                    DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp]
                        " + IF_NOT_Exist_Object_Table(MainConnector.DSToolkitBase.DSQuotMarks(MainConnector.DSDataWarehouse.TableSchemaName_Out), MainConnector.DSToolkitBase.DSQuotMarks(MainConnector.DSDataWarehouse.TableName_Out) + "_Temp") + @"
                                    CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] (<@CTCreateTMP@>);";

                    //Consider all non-NULL possibilities (including empty ones) for inclusion in the scenario to study whether it really is an Upsert scenario
                    Delta_Script_Value = @" -- Upsert - Determining values ​​saved in the Data Warehouse for assembling the filter at the source.
                                " + MainConnector.DSConstantArea.SQLDATEFORMAT + @"
                                DECLARE @DVC_LMDT Char(" + Delta_Size + @") = NULL,@DV_LMDT " + Delta_DataType_Target + @" = NULL,@DV_Count int = 0 ;
                                IF OBJECT_ID(N'[<@CTSCHEMANAME_QUOTE@>].[<@CTTBLNAME_QUOTE@>_Temp2]', 'U') IS NOT NULL
                                BEGIN
                                    Set @DV_LMDT = (Select top 1 (" + Delta_Function + @") FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>] WITH (NOLOCK));
                                    IF(@DV_LMDT " + Delta_Value_NullOrEmpty + @"  or @DV_LMDT is null) DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2];
                                    ELSE
                                    BEGIN
                                        Select @DV_Count = count(*) FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] WITH (NOLOCK);";

                    if (!string.IsNullOrEmpty(Delta_ColumnControlValue))
                    {
                        Delta_Script_Value += @"   
                                        Set @DV_LMDT = (Select top 1 Max(" + MainConnector.DSToolkitBase.DSBracket(stmCurr.Work_DeltaColumnCntrl) + @") FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] WITH (NOLOCK));";
                    }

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
                    break;

                case (int)LoadCtrlStrategy.GrowingFullRefresh:
                    DataWarehouse.Direct_Command += @"
                        " + IF_Exist_Object_Table(MainConnector.DSToolkitBase.DSQuotMarks(MainConnector.DSDataWarehouse.TableSchemaName_Out), MainConnector.DSToolkitBase.DSQuotMarks(MainConnector.DSDataWarehouse.TableName_Out) + "_Temp") + @" 
                                DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp];
                        " + IF_NOT_Exist_Object_Table(MainConnector.DSToolkitBase.DSQuotMarks(MainConnector.DSDataWarehouse.TableSchemaName_Out), MainConnector.DSToolkitBase.DSQuotMarks(MainConnector.DSDataWarehouse.TableName_Out) + "_Temp") + @" 
                                CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] (<@CTCreateTMP@>);";

                    Delta_Script_Value = string.Empty;
                    break;

                default:
                    DataWarehouse.Direct_Command += @"
                        " + IF_Exist_Object_Table("<@CTSCHEMANAME_QUOTE@>", "<@CTTBLNAME_QUOTE@>_Temp") + @"
                            DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp];
                        " + IF_Exist_Object_Table("<@CTSCHEMANAME_QUOTE@>", "DST<@CTTBLNAME_QUOTE@>") + @"
                            DROP TABLE [DST<@CTTTMPNAME@>];
                        " + IF_NOT_Exist_Object_Table("<@CTSCHEMANAME_QUOTE@>", "<@CTTBLNAME_QUOTE@>_Temp") + @"
                             CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] (<@CTCreateTMP@>);";

                    // Whatever the final table yields, both variables end up as Delta_Work. This
                    // script therefore returns the configured control value (or NULL), with a
                    // constant 0 in the third column.
                    Delta_Script_Value = @"
                        " + MainConnector.DSConstantArea.SQLDATEFORMAT + @"
                        DECLARE @DVC_LMDT Char(" + Delta_Size + @") = NULL,@DV_LMDT " + Delta_DataType_Target + @" = NULL;
                        " + IF_Exist_Object_Table("<@CTSCHEMANAME_QUOTE@>", "<@CTTBLNAME_QUOTE@>") + @"
                            Set @DV_LMDT = (Select top 1 (" + Delta_Function + @") FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>]);
                        If @DV_LMDT is null Set @DVC_LMDT = Null;
                        Set @DVC_LMDT = " + Delta_Work + @"; Set @DV_LMDT = " + Delta_Work + @"
                        Select @DVC_LMDT,@DV_LMDT,0";
                    break;
            }

            //Ignore for KEY generation (Need to be override by the configuration in the system table)
            if (string.IsNullOrEmpty(Delta_Value_NullOrEmpty))
                DSC.DatabaseObjects.DSCMapping.GetDeltaControl(stmCurr);

            // These scripts are prepended, so they run before the schema and staging statements,
            // and only when the final table exists. Only one is used, and
            // Load_Script_Add_Column_Control takes precedence.
            if (!string.IsNullOrEmpty(Load_Script_Add_Column_Control)) // If auxiliary table control
            {
                DataWarehouse.Direct_Command = @"
                        " + IF_Exist_Object_Table("<@CTSCHEMANAME_QUOTE@>", "<@CTTBLNAME_QUOTE@>") + @"
                        Begin
                            " + Load_Script_Add_Column_Control + @"
                        End
                         " + DataWarehouse.Direct_Command;
            }
            else if (!string.IsNullOrEmpty(Load_Script_Column_EntityID)) // If auxiliary table control
            {
                DataWarehouse.Direct_Command = @"
                        " + IF_Exist_Object_Table("<@CTSCHEMANAME_QUOTE@>", "<@CTTBLNAME_QUOTE@>") + @"
                        Begin
                            " + Load_Script_Column_EntityID + @"
                        End
                         " + DataWarehouse.Direct_Command;
            }

            // Placeholders are resolved only here, after every fragment has been appended. Text
            // added to these four values after this point keeps raw <@...@> markers.
            Delta_Script_Value = ConvertParameters(Delta_Script_Value);
            Output_TableName = ConvertParameters(Output_TableName);
            Data_Source_Statement = ConvertParameters(Data_Source_Statement);
            DataWarehouse.Direct_Command = ConvertParameters(DataWarehouse.Direct_Command);

            //DELTA centering is aligned with the column
            if (IsOdata((DataSource_Type)dsd.vDataSource_TypeID))
                DSC.DatabaseObjects.LoadControl.DSCOdataLoad.AjustControls(ref stmCurr);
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
            // Any exception in the checks leaves the result false, so a statement with missing
            // structures is treated as non-standard.
            bool bRetVal = false;
            try
            {
                // Standard requires both the entity-ID and union-ID column names in the temp
                // structure, compared without brackets, case or commas. It also requires either no
                // conversion with DSLDCVRFLSH set, or matching structures ignoring case, brackets
                // and spaces.
                bRetVal = DSToolkitBase.DSLowerUnBracket(stmCurr.Work_LoadTempStructure).Contains(DSToolkitBase.DSLowerUnBracket(Load_Name_Column_EntityID).Replace(",", ""))
                       && DSToolkitBase.DSLowerUnBracket(stmCurr.Work_LoadTempStructure).Contains(DSToolkitBase.DSLowerUnBracket(Load_Name_Column_UnionID).Replace(",", ""))
                       && (string.IsNullOrEmpty(Default.DSCNTGetTConvet) && Default.DSLDCVRFLSH || DSToolkitBase.DSUnBracket(stmCurr.Work_LoadTempStructure.ToUpper().Trim(), false).Replace(" ", "") == DSToolkitBase.DSUnBracket(stmCurr.Work_LoadFinalStructureinDW.ToUpper().Trim(), false).Replace(" ", ""));

                // The relaxed comparison above is not enough on its own: the two structure strings
                // must also match exactly, case included, so structures that differ only in case,
                // brackets or spaces never count as standard.
                if (bRetVal)
                    bRetVal = !(stmCurr.Work_LoadTempStructure != stmCurr.Work_LoadFinalStructureinDW);

                // Any alias in the transformations makes the table non-standard. The match is
                // case-sensitive, so a lowercase " as " is not detected.
                if (bRetVal)
                    bRetVal = (!stmCurr.Work_LoadTMP2FinalTransformations.Contains(" AS ") && !stmCurr.Work_LoadTMP2FinalTransformations.Contains(" AS[") && !stmCurr.Work_LoadTMP2FinalTransformations.Contains("]AS ") && !stmCurr.Work_LoadTMP2FinalTransformations.Contains("]AS["));

                // OData sources are never treated as standard, whatever the structures say.
                if (bRetVal && IsOdata((DataSource_Type)dsd.vDataSource_TypeID))
                    bRetVal = false;
            }
            catch { }

            return bRetVal;
        }

        /// <summary>
        /// Merge data from temporary table to final table .
        /// </summary>
        /// <returns></returns>
        public static string MergeTemporaryData(string ContentColumnControl, string ADDColumnControl, string Upsert_Conditional_Inner_Join, string outputname, string Insertname, bool separator, EvveRo.RENBELIX.Model.DSStatement stmCurr)
        {
            string ExecuteThis = "";
            // Without control columns or a join condition there is nothing to match on, and an
            // empty script is returned.
            if (!string.IsNullOrEmpty(stmCurr.Work_CtrlColumnSList) && !string.IsNullOrEmpty(Upsert_Conditional_Inner_Join))
            {
                string wDouble = "";
                string Contentcolumnic = "";

                string wScriptOptionalInsert = "";
                string wScriptOptionalUpdate = "";
                foreach (string field in stmCurr.Work_CtrlColumnSList.Split(',').ToList<string>())
                {
                    // Empty entries from doubled or trailing commas are skipped, so "a,,b" yields
                    // two assignments.
                    if (field.ToString() != "")
                    {
                        wDouble += (string.IsNullOrEmpty(wDouble) ? "" : ",\r\n                                        ") + "TARGET." + DSToolkitBase.DSBracket(field.ToString()) + " = SOURCE." + DSToolkitBase.DSBracket(field.ToString());
                        Contentcolumnic += (string.IsNullOrEmpty(Contentcolumnic) ? "" : ",\r\n                                        ") + "SOURCE." + DSToolkitBase.DSBracket(field.ToString());
                    }
                }

                // Union and entity values are written only when the output is not a _Temp table.
                // Each assignment ends with a comma because it sits directly before the column
                // list in the UPDATE.
                if (!string.IsNullOrEmpty(ADDColumnControl) && !outputname.Contains("_Temp"))
                {
                    if (DSConstantArea.Activate_ColumnUnionId)
                    {
                        wScriptOptionalInsert = "'" + DSDataWarehouse.TableSchemaName_Out.ToString().Trim() + "',";
                        wScriptOptionalUpdate = "TARGET." + Load_Name_Column_UnionID + " = '" + DSDataWarehouse.TableSchemaName_Out.ToString().Trim() + "',";
                    }

                    if (DSConstantArea.Activate_ColumnEntityId)
                    {
                        wScriptOptionalInsert += "'" + Default.vEntity_EntityID.ToString().Trim() + "',";
                        wScriptOptionalUpdate += "TARGET." + Load_Name_Column_EntityID + " = '" + Default.vEntity_EntityID.ToString().Trim() + "',";
                    }
                }

                // When the insert target is itself a _Temp table, the control columns are dropped
                // from both the column list and the SELECT. The fixed-value assignments above were
                // already decided from ADDColumnControl before this clears it.
                if (!string.IsNullOrEmpty(ADDColumnControl) && Insertname.Contains("_Temp"))
                {
                    ADDColumnControl = ContentColumnControl = string.Empty;
                }

                // The UPDATE must run before the INSERT. Otherwise the freshly inserted rows would
                // match the join and be rewritten. SOURCE_Data and TARGET_Data in the join text
                // become the SOURCE and TARGET aliases. When separator is true, EndBatchBlocks
                // ends the UPDATE instead of ";". If several source rows match one key, SQL
                // Server's UPDATE FROM applies only one of them. The NOT EXISTS insert adds every
                // duplicate of a new key. ADDColumnControl and ContentColumnControl are placed
                // directly before the insert columns and transformations, so each must end with a
                // comma when non-empty.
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

            return ExecuteThis;
        }

        /// <summary>
        /// Check if the EXE execution was launched by RequestDealingProcess
        /// </summary>
        /// <param name="sCommandLineBase"></param>
        /// <returns></returns>
        public static int SetAgentProtocolKey(string sCommandLineBase)
        {
            int iAPKey = AgentProtocolKey;
            if (AgentProtocolKey == 0 && !string.IsNullOrEmpty(sCommandLineBase))
            {
                // The chained assignment stores the new key and returns it in one step. A key that
                // is already non-zero is returned without querying. Spaces are stripped on both
                // sides of the comparison and quotes are doubled for the literal. If several rows
                // match, "order by 1 desc" picks the highest key.
                iAPKey = 

                AgentProtocolKey = DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(@"
                            SELECT top 1 [AgentProtocol_Key] FROM [AgentProtocol]  WITH (NOLOCK) 
                                   Where 
                                        REPLACE(trim(RequestCommand),' ','') = '" + sCommandLineBase.Trim().Replace(" ", "").Replace("'", "''") + "' order by 1 desc;");
            }
            return iAPKey;
        }

        /// <summary>
        /// Check if the EXE execution was launched by RequestDealingProcess
        /// </summary>
        /// <param name="sCommandLineBase"></param>
        /// <returns></returns>
        public static int SetDealingProtocolKey(string sCommandLineBase)
        {
            // This differs from SetAgentProtocolKey in two ways. The lookup result is not stored
            // in DealingProtocolKey, and 0 is returned when DealingProtocolKey is already set.
            int iDPKey = 0;
            if (DealingProtocolKey == 0 && !string.IsNullOrEmpty(sCommandLineBase))
            {
                iDPKey = DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(@"
                        SELECT top 1 DealingProtocol_Key FROM DealingProtocol  WITH (NOLOCK)  
                                Where  
                                        REPLACE(trim(RequestCommand),' ','') = '" + sCommandLineBase.Trim().Replace(" ", "").Replace("'", "''") + "' order by 1 desc;");
            }
            return iDPKey;
        }

        /// <summary>
        /// Check if the EXE execution was launched by RequestDealingProcess
        /// </summary>
        /// <param name="iProcessRunID"></param>
        /// <returns></returns>
        public static int SetDealingRequestKey(Int64 iProcessRunID)
        {
            int iDRKey = 0;
            // Only positive run IDs are looked up. The number is concatenated directly, and 0 is
            // returned when no lookup happens.
            if (DealingRequestKey == 0 && iProcessRunID > 0)
            {
                iDRKey = DSC.DatabaseObjects.MainConnector.MetaDataSystem.ExecuteScalar(@"
                        SELECT top 1 DealingRequest_Key FROM DealingRequest  WITH (NOLOCK)  
                                Where ProcessRunID = " + iProcessRunID + @" order by 1 desc;");
            }
            return iDRKey;
        }

    }
}
