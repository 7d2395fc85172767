/*
 * Builds the SQL text for one refresh of a statement and checks whether that statement's table
 * counts as standard. MountControls chooses the source SELECT and builds
 * DataWarehouse.Direct_Command, which can create the output schema and drops and recreates the
 * _Temp table. For the delta job types it also builds Script_Delta_Value, which reads the last
 * delta value from the target or _Temp2 table. All results go into shared static fields, and
 * placeholders such as <@CTTBLNAME@> stay in the text until the final ConvertParameters calls.
 * IsStandardTable compares the temporary and final structures and returns false when they differ,
 * alias transformations appear, or the source is an XML file.
 */
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.RENBELIX.Model;
using System;
using static EvveRo.RENBELIX.DSConstantArea;
using static EvveRo.RENBELIX.DSToolkitBase;

namespace EvveRo.RENBELIX.DatabaseObjects.LoadControl
{
    using DataWarehouse = global::EvveRo.RENBELIX.DatabaseObjects.MainConnector.DataWarehouse;

    public static partial class RefreshControl
    {
        /// <summary>
        /// Sets shared state for the current statement: Data_Source_Statement,
        /// Default.DSColumnIsKey, Work_JobType, Output_TableName, Script_Delta_Value and
        /// DataWarehouse.Direct_Command. Each script fragment must be appended before the
        /// ConvertParameters calls at the end, since only those calls resolve the placeholders.
        /// </summary>
        private static void MountControls(DSDatasource dsd, DSStatement stmCurr)
        {
            // CentralController :: Statement start
            if (stmCurr.Work_LoadStatement.ToString().ToUpper().Contains("SELECT"))
                Data_Source_Statement = stmCurr.Work_LoadStatement.ToString();
            else
                Data_Source_Statement = "SELECT <@CTCMDMOVE@> From [<@CTTBLNAME@>]";

            // Control Delta Column WorkArea
            Default.DSColumnIsKey = false;
            // The false set just above is always overwritten here: if DEFKey is "" and DEFDT is
            // "Date", DSColumnIsKey becomes true; only when both are empty strings does it stay
            // false.
            if (Default.DSinfo_DEFKey.ToString() == "" && Default.DSinfo_DEFDT.ToString() == "")
                Default.DSColumnIsKey = false;
            else
                Default.DSColumnIsKey = true;

            // CentralController : schema creation
            DataWarehouse.Direct_Command = @"
                        DECLARE @RowsBefore int = 0; 
                        " + (String.IsNullOrEmpty(DSDataWarehouse.DefaultSchemaName_Out) || DSDataWarehouse.DefaultSchemaName_Out.ToLower().Equals("dbo") ? "" :
                        @"IF NOT EXISTS(SELECT name FROM sys.schemas WHERE name = N'" + DSUnBracket(DSQuotMarks(DSDataWarehouse.DefaultSchemaName_Out)) + @"')  
                                EXECUTE('CREATE SCHEMA [" + DSUnBracket(DSDataWarehouse.DefaultSchemaName_Out) + "] AUTHORIZATION [dbo]');");

            // Control for Empty Value
            Default.vEntity_EntityID = Default.vEntity_EntityID.Trim();

            // Saving the original DeltaValue
            String defValue = String.IsNullOrEmpty(Delta_ColumnControlValue) ? "NULL" : Delta_ColumnControlValue;

            // CSV workaround
            if (dsd.vDataSource_TypeID == (int)EDataSourceType.CSVFile && Work_JobType != (int)EWorkLoadTableType.FullTableRefresh)
            {
                // A CSV source that is not already a full refresh is forced to FullTableRefresh,
                // so the switch below always takes the full-refresh branch for CSV files.
                Work_JobType = (int)EWorkLoadTableType.FullTableRefresh;
                // Both the work and stored load types on the statement get the new type as a
                // trimmed numeric string, so later readers of stmCurr see the same type as
                // Work_JobType.
                stmCurr.Work_LoadType = stmCurr.vStatement_LoadType = Work_JobType.ToString().Trim(); //CSV Trick
            }

            // Setting default output
            Output_TableName = "[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp]";

            // Control Delta Column WorkArea: loaded before the scripts below use it
            if (String.IsNullOrEmpty(Delta_Value_NullOrEmpty))
                DSCMapping.GetDeltaControl(stmCurr);

            // Script loading 
            switch (Work_JobType)
            {
                // Full refresh and function-controlled tables share one branch: the _Temp table is
                // dropped if present and then created from the <@CTCreateTMP@> column list.
                case (int)EWorkLoadTableType.FullTableRefresh:
                case (int)EWorkLoadTableType.TableControlledByFunction:
                    DataWarehouse.Direct_Command += @"
                        IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) 
                                WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME_QUOTE@>') 
                                    DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp];
                        IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) 
                                WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME_QUOTE@>') 
                                    CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] (<@CTCreateTMP@>);";
                    // Script_Delta_Value is shared static state, so it is cleared here and no
                    // delta script from an earlier statement carries over to this one.
                    Script_Delta_Value = String.Empty;
                    break;
                case (int)EWorkLoadTableType.TableAppendFunction:
                    DataWarehouse.Direct_Command += @"
                        IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) 
                                WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME_QUOTE@>')    
                                    DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp];
                        IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) 
                                WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME_QUOTE@>') 
                                    CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] (<@CTCreateTMP@>);";
                    // The delta script declares the raw value @DV_LMDT, its char form @DVC_LMDT
                    // and the row count @DV_Count. When _Temp2 exists, it reads Delta_Function
                    // from the target table and drops _Temp2 if that value is empty or null.
                    // Otherwise it counts the rows in _Temp2. The script ends by selecting one row
                    // of three values.
                    Script_Delta_Value = @"
                                " + SQLDATEFORMAT + @"
                                DECLARE @DVC_LMDT Char(" + Delta_Size + ") = NULL,@DV_LMDT " + Delta_DataType_Target + " = NULL,@DV_Count int = 0 ;" + @"
                                IF OBJECT_ID(N'[<@CTSCHEMANAME_QUOTE@>].[<@CTTBLNAME_QUOTE@>_Temp2]', 'U') IS NOT NULL" + @"
                                BEGIN" + @"
                                   -- Set @DV_LMDT = (Select top 1 (" + Delta_Function + @") FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2]);
                                    Set @DV_LMDT = (Select top 1 (" + Delta_Function + @") FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>]);" + @"
                                    IF (@DV_LMDT " + Delta_Value_NullOrEmpty + @" or @DV_LMDT is null) DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2];" + @"
                                    ELSE" + @"
                                    BEGIN" + @"
                                        Select @DV_Count = count(*) FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] WITH (NOLOCK);";
                    // The value read from _Temp2 replaces the target's value only when a delta
                    // control value is set; with an empty control value, @DV_LMDT keeps what the
                    // target gave.
                    if (!String.IsNullOrEmpty(Delta_ColumnControlValue))
                    {
                        // Inside this case the job-type test always holds, so the choice turns on
                        // Delta_Function alone: when it is non-empty it runs against _Temp2, and
                        // when it is empty the script takes Max of the bracketed delta column.
                        if (Work_JobType == (int)EWorkLoadTableType.TableAppendFunction && !String.IsNullOrEmpty(Delta_Function))
                            Script_Delta_Value += @"
                                        Set @DV_LMDT = (Select top 1 (" + Delta_Function + ") FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] WITH (NOLOCK));";
                        else
                            Script_Delta_Value += @"
                                        Set @DV_LMDT = (Select top 1 (Max(" + DSBracket(stmCurr.Work_DeltaColumnCntrl) + @")) FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] WITH (NOLOCK));";
                    }
                    // Closes both BEGIN blocks, then clears an empty value to null. If the value
                    // is still empty or null and IsObjectsTargetExist finds the target, the script
                    // reads Delta_Function from the target again. Delta_Convert then sets the char
                    // form before the final select.
                    Script_Delta_Value += @"
                                    END
                                    IF(@DV_LMDT " + Delta_Value_NullOrEmpty + @") Set @DV_LMDT = null;
                                END
                                IF (@DV_LMDT " + Delta_Value_NullOrEmpty + @" or @DV_LMDT is null) AND EXISTS(" + IsObjectsTargetExist + @") 
                                        Set @DV_LMDT = (Select top 1 (" + Delta_Function + @") FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>] WITH (NOLOCK));
                                IF (@DV_LMDT " + Delta_Value_NullOrEmpty + @" or @DV_LMDT is null)  Set @DVC_LMDT = Null;
                                Set @DVC_LMDT = " + Delta_Convert + @";
                                Select @DVC_LMDT,@DV_LMDT,@DV_Count";
                    break;
                // Works like the append case, but the refresh from _Temp2 always uses Max of the
                // delta control column rather than Delta_Function.
                case (int)EWorkLoadTableType.TableChangeControlByFunction:
                    DataWarehouse.Direct_Command += @"
                        IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) 
                                WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME_QUOTE@>') 
                                    DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp]
                        IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) 
                                WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME_QUOTE@>') 
                                    CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] (<@CTCreateTMP@>);";
                    Script_Delta_Value = @"
                                " + SQLDATEFORMAT + @"
                                DECLARE @DVC_LMDT Char(" + Delta_Size + ") = NULL,@DV_LMDT " + Delta_DataType_Target + " = NULL,@DV_Count int = 0 ;" + @"
                                IF OBJECT_ID(N'[<@CTSCHEMANAME_QUOTE@>].[<@CTTBLNAME_QUOTE@>_Temp2]', 'U') IS NOT NULL" + @"
                                BEGIN" + @"
                                    --Set @DV_LMDT = (Select top 1 (" + Delta_Function + @") FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] WITH (NOLOCK));
                                    Set @DV_LMDT = (Select top 1 (" + Delta_Function + @") FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>] WITH (NOLOCK));" + @"
                                    IF(@DV_LMDT " + Delta_Value_NullOrEmpty + @"  or @DV_LMDT is null) DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2];" + @"
                                    ELSE" + @"
                                    BEGIN" + @"
                                        Select @DV_Count = count(*) FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] WITH (NOLOCK);";
                    // Only with a non-empty delta control value does the script overwrite @DV_LMDT
                    // with the highest delta column value found in _Temp2.
                    if (!String.IsNullOrEmpty(Delta_ColumnControlValue))
                    {
                        Script_Delta_Value += @"   
                                        Set @DV_LMDT = (Select top 1 Max(" + DSBracket(stmCurr.Work_DeltaColumnCntrl) + @") FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp2] WITH (NOLOCK));";
                    }
                    // Outside the _Temp2 block, the script falls back to the target table when the
                    // value is empty or null. Delta_Convert then produces the char value returned
                    // next to the raw value and the _Temp2 row count.
                    Script_Delta_Value += @"
                                    END
                                    IF(@DV_LMDT " + Delta_Value_NullOrEmpty + @" ) Set @DV_LMDT = null;
                                END 
                                IF(@DV_LMDT " + Delta_Value_NullOrEmpty + @"  OR
                                    @DV_LMDT is null) AND " + @"
                                    EXISTS(" + IsObjectsTargetExist + @") 
                                        Set @DV_LMDT = (Select top 1 (" + Delta_Function + ") FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>] WITH (NOLOCK));" + @"
                                If @DV_LMDT is null Set @DVC_LMDT = Null;
                                Set @DVC_LMDT = " + Delta_Convert + @";
                                Select @DVC_LMDT,@DV_LMDT,@DV_Count";
                    break;
                // Sequence-controlled tables only rebuild _Temp, and the cleared
                // Script_Delta_Value means no delta script is built for them.
                case (int)EWorkLoadTableType.TableControlledBySequence:
                    DataWarehouse.Direct_Command += @"
                        IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) 
                                WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME_QUOTE@>') 
                                DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp];
                        IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) 
                                WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME_QUOTE@>') 
                                CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] (<@CTCreateTMP@>);";
                    Script_Delta_Value = String.Empty;
                    break;
                // Any other job type also drops a table named DST plus <@CTTTMPNAME@>, which is
                // looked up in sysobjects by name alone with no schema filter.
                default:
                    DataWarehouse.Direct_Command += @"
                        IF EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME_QUOTE@>') DROP TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp];
                        IF EXISTS(SELECT name FROM sysobjects WITH (NOLOCK) WHERE name = 'DST<@CTTTMPNAME@>') DROP TABLE [DST<@CTTTMPNAME@>];
                        IF NOT EXISTS(SELECT 1 FROM sys.objects WITH (NOLOCK) WHERE name = N'<@CTTBLNAME_QUOTE@>_Temp' and schema_Name(schema_id) = N'<@CTSCHEMANAME_QUOTE@>') CREATE TABLE[<@CTSCHEMANAME@>].[<@CTTBLNAME@>_Temp] (<@CTCreateTMP@>);";
                    // Both delta variables are overwritten with defValue, which is the delta
                    // control value saved before the switch, or the literal NULL when that value
                    // was empty. The count column is always 0, so the result has the same three
                    // columns as the other delta scripts.
                    Script_Delta_Value = @"
                        " + SQLDATEFORMAT + @"
                        DECLARE @DVC_LMDT Char(" + Delta_Size + ") = NULL,@DV_LMDT " + Delta_DataType_Target + @" = NULL;
                        IF EXISTS(" + IsObjectsTargetExist + @") Set @DV_LMDT = (Select top 1 (" + Delta_Function + @") FROM [<@CTSCHEMANAME@>].[<@CTTBLNAME@>]);
                        If @DV_LMDT is null Set @DVC_LMDT = Null;
                        Set @DVC_LMDT = " + defValue + @"; Set @DV_LMDT = " + defValue + @"
                        Select @DVC_LMDT,@DV_LMDT,0";
                    break;
            }

            // EntityID
            if (!String.IsNullOrEmpty(Load_Script_Add_Column_Control))
            {
                // The add-column script is put in front of the schema and _Temp commands, wrapped
                // in a test that the target exists. It takes precedence, so the EntityID script
                // below is used only when this one is empty.
                DataWarehouse.Direct_Command = @"
                        IF EXISTS(" + IsObjectsTargetExist + @")
                        Begin
                            " + Load_Script_Add_Column_Control + @"
                        End
                         " + DataWarehouse.Direct_Command;
            }
            else if (!String.IsNullOrEmpty(Load_Script_Column_EntityID))
            {
                // Same prepend-and-guard pattern for the EntityID column script, run only when no
                // add-column script was supplied.
                DataWarehouse.Direct_Command = @"
                        IF EXISTS(" + IsObjectsTargetExist + @")
                        Begin
                            " + Load_Script_Column_EntityID + @"
                        End
                         " + DataWarehouse.Direct_Command;
            }

            // Convert Parameters
            Script_Delta_Value = ConvertParameters(Script_Delta_Value);
            // Placeholder resolution runs last on each of the four outputs, so every fragment
            // appended above, including the prepended column scripts, has its tokens replaced.
            Output_TableName = ConvertParameters(Output_TableName);
            Data_Source_Statement = ConvertParameters(Data_Source_Statement);
            DataWarehouse.Direct_Command = ConvertParameters(DataWarehouse.Direct_Command);
        }

        /// <summary>
        /// Decides whether the statement's temporary structure can be treated as identical to the
        /// final one, using a chain of checks where each later check runs only if the earlier ones
        /// passed.
        /// </summary>
        private static bool IsStandardTable(DSDatasource dsd, DSStatement stmCurr)
        {
            bool retorno = false;
            // retorno starts at false, but an exception keeps whatever value it held when thrown.
            // An exception in the alias check, for example, would return the true set by the
            // exact-equality check.
            try
            {   // Verificar se a tabela é standard com base no Statement ou pela estrutura temporária
                // Requires the entity and union ID column names, lowercased, unbracketed and
                // without commas, to appear in the temp structure. It also requires either no
                // conversion with the DSLDCVRFLSH flag set, or temp and final structures equal
                // once uppercased, trimmed, unbracketed and stripped of spaces.
                retorno =
                (
                    DSLowerUnBracket(stmCurr.Work_LoadTempStructure).Contains(DSLowerUnBracket(Load_Name_Column_EntityID).Replace(",", "")) &&
                    DSLowerUnBracket(stmCurr.Work_LoadTempStructure).Contains(DSLowerUnBracket(Load_Name_Column_UnionID).Replace(",", "")) &&
                    ((String.IsNullOrEmpty(Default.DSCNTGetTConvet) &&
                    Default.DSLDCVRFLSH) ||
                    DSUnBracket(stmCurr.Work_LoadTempStructure.ToUpper().Trim()).Replace(" ", "") == DSUnBracket(stmCurr.Work_LoadFinalStructureinDW.ToUpper().Trim()).Replace(" ", ""))
                );

                if (retorno)
                {
                    // A stricter test follows: the two structure strings must match exactly, so a
                    // difference only in case or brackets now fails.
                    retorno = stmCurr.Work_LoadTempStructure == stmCurr.Work_LoadFinalStructureinDW;
                }
                if (retorno)
                {
                    // Any alias pattern in the TMP-to-final transformations, such as " AS " or
                    // "]AS[", marks the table as not standard.
                    retorno = !stmCurr.Work_LoadTMP2FinalTransformations.Contains(" AS ") && !stmCurr.Work_LoadTMP2FinalTransformations.Contains(" AS[") &&
                              !stmCurr.Work_LoadTMP2FinalTransformations.Contains("]AS ") && !stmCurr.Work_LoadTMP2FinalTransformations.Contains("]AS[");
                }
                if (retorno)
                {
                    // XML file sources are never standard, even when every structure check passed.
                    if (dsd.vDataSource_TypeID == (int)EDataSourceType.XMLFile)
                        retorno = false;
                }
            }
            catch 
            {
                // Do nothing
            }

            // True only when every check passed without an exception, or when an exception came
            // after retorno was already true.
            return retorno;
        }

    }
}
