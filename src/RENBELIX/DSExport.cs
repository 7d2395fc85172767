/*
 * Builds a T-SQL import script from the selected parts of an entity's metadata and writes it to a
 * timestamped .sql file in the work directory's structure_exported folder. Export reads the JSON
 * selection and writes a declare section. For each checked datasource it adds a find-or-insert
 * block, and for each checked object a Statement insert plus batched StatementColumn inserts. When
 * jobs and the full structure are both requested, it also turns Script rows (via ExportScripts,
 * GenerateInsert and FormatValue) and Job and JobStep rows (via FillJob and FillJobStep) into
 * inserts. Export resets the static counters, stmIdList and scriptNames, and the job-step section
 * reads them, so statements and scripts must be generated before the steps.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using ds.tools.lib;

namespace EvveRo.RENBELIX
{
    /// <summary>
    /// Every member is static, so the shared fields always hold the state of the most recent Export
    /// call.
    /// </summary>
    public class DSExport
    {
        /// <summary>
        /// Counts the checked objects written as Statement inserts in the current Export. Added to
        /// totalScriptCount, it gives the LineID of each job's first exported step.
        /// </summary>
        public static int totalStatementCount = 0;
        /// <summary>
        /// Counts the Script rows read across every type that ExportScripts is called with,
        /// including rows whose INSERT GenerateInsert drops.
        /// </summary>
        public static int totalScriptCount = 0;
        /// <summary>
        /// Holds the vStatement_ID of each exported statement in the order its INSERT was written.
        /// A value's position maps a job step back to its new StatementID, and the list also
        /// filters the JobStep query.
        /// </summary>
        public static List<int> stmIdList = new();
        /// <summary>
        /// Holds the ScriptName of every exported script by "Type:Script_Key", so an exported job
        /// step can name its imported script.
        /// </summary>
        public static Dictionary<string, string> scriptNames = new();

        /// <summary>
        /// Row callback for ExecReaderToList that maps one [Job] row into a DSJob. Nullable numeric
        /// columns become 0 and nullable text columns become null. If any column read throws, the
        /// error is logged and the partly filled job is still returned, with defaults for every
        /// field after the failure.
        /// </summary>
        private static DatabaseObjects.Model.DSJob FillJob(IDataReader reader)
        {
            var jkm = new DatabaseObjects.Model.DSJob();
            try
            {
                jkm.JobKey = reader["Job_Key"] != DBNull.Value ? Convert.ToInt32(reader["Job_Key"]) : 0;
                jkm.Entitykey = reader["Entity_Key"] != DBNull.Value ? Convert.ToInt32(reader["Entity_Key"]) : 0;
                // This column has no DBNull check. DBNull.ToString() returns an empty string, and
                // SafeStr later turns that into NULL in the generated script.
                jkm.AgentKey = reader["Agent_Key"].ToString();
                jkm.NameJob = reader["Name_Job"] != DBNull.Value ? reader["Name_Job"].ToString() : null;
                jkm.EntityID = reader["EntityID"] != DBNull.Value ? reader["EntityID"].ToString() : null;
                jkm.JobType = reader["JobType"] != DBNull.Value ? reader["JobType"].ToString() : null;
                jkm.FrequencyType = reader["Frequency_Type"] != DBNull.Value ? reader["Frequency_Type"].ToString() : null;
                jkm.FrequencyBgDate = reader["Frequency_BgDate"] != DBNull.Value ? reader["Frequency_BgDate"].ToString() : null;
                jkm.FrequencyBgTime = reader["Frequency_BgTime"] != DBNull.Value ? reader["Frequency_BgTime"].ToString() : null;
                jkm.FrequencyInterval = reader["Frequency_Interval"] != DBNull.Value ? reader["Frequency_Interval"].ToString() : null;
                jkm.FrequencyRepeatEvery = reader["Frequency_Repeat_Every"] != DBNull.Value ? Convert.ToInt32(reader["Frequency_Repeat_Every"]) : 0;
                jkm.FrequencyRecurEvery = reader["Frequency_Recur_Every"] != DBNull.Value ? Convert.ToInt32(reader["Frequency_Recur_Every"]) : 0;
                jkm.FrequencyDuration = reader["Frequency_Duration"] != DBNull.Value ? Convert.ToInt32(reader["Frequency_Duration"]) : 0;
                jkm.FrequencyStopRunning = reader["Frequency_Stop_Running"] != DBNull.Value ? Convert.ToInt32(reader["Frequency_Stop_Running"]) : 0;
                jkm.FrequencyMonthlyDay = reader["Frequency_Monthly_Day"] != DBNull.Value ? reader["Frequency_Monthly_Day"].ToString() : null;
                jkm.FrequencyWeekly = reader["Frequency_Weekly"] != DBNull.Value ? reader["Frequency_Weekly"].ToString() : null;
                jkm.FrequencyMonthly = reader["Frequency_Monthly"] != DBNull.Value ? reader["Frequency_Monthly"].ToString() : null;
                jkm.FrequencyDaily = reader["Frequency_Daily"] != DBNull.Value ? reader["Frequency_Daily"].ToString() : null;
                jkm.AllTables = reader["AllTables"] != DBNull.Value ? Convert.ToInt32(reader["AllTables"]) : 0;
                jkm.LoadType = reader["Loadtype"] != DBNull.Value ? Convert.ToInt32(reader["Loadtype"]) : 0;
                // The job query has already turned these date columns into text, so ToString
                // passes that text through unchanged for SafeDate to quote.
                jkm.LatestDateTimeStart = reader["LatestDateTimeStart"].ToString();
                jkm.LatestDateTimeEnd = reader["LatestDateTimeEnd"].ToString();
                jkm.NowDateTimeUpdate = reader["NowDateTimeUpdate"].ToString();
                jkm.NextDateTimeStart = reader["NextDateTimeStart"].ToString();
                jkm.DSAgent = reader["DS_Agent"] != DBNull.Value ? Convert.ToInt32(reader["DS_Agent"]) : 0;
                jkm.DeviceName = reader["DeviceName"] != DBNull.Value ? reader["DeviceName"].ToString() : null;
                jkm.DeviceID = reader["DeviceID"] != DBNull.Value ? reader["DeviceID"].ToString() : null;
                jkm.Status = reader["Status"] != DBNull.Value ? Convert.ToInt32(reader["Status"]) : 0;
                jkm.Enabled = reader["Enabled"] != DBNull.Value ? Convert.ToInt32(reader["Enabled"]) : 0;
                jkm.FrequencyDays = reader["Frequency_Days"] != DBNull.Value ? reader["Frequency_Days"].ToString() : null;
                jkm.UpdatedAt = reader["UpdatedAt"].ToString();
                jkm.CreatedAt = reader["CreatedAt"].ToString();
                jkm.WDAlert = reader["WD_Alert"] != DBNull.Value ? reader["WD_Alert"].ToString() : null;
                jkm.WDLastNotification = reader["WD_LastNotification"].ToString();
                jkm.WDLastRunChecked = reader["WD_LastRunChecked"].ToString();
                jkm.AgentDeviceKey = reader["AgentDevice_Key"].ToString();
                jkm.NextRunDtUi = reader["NextRun_DT_UI"].ToString();
                jkm.LineOwnerID = reader["LineOwnerID"].ToString();
                jkm.RunMissedJobs = reader["RunMissedJobs"] != DBNull.Value ? Convert.ToInt32(reader["RunMissedJobs"]) : 0;
                jkm.EnableSchedule = reader["EnableSchedule"] != DBNull.Value ? Convert.ToInt32(reader["EnableSchedule"]) : 0;

            }
            catch (Exception exception)
            { Default.DSUtilLog($"[DS ERROR: 002,{DSToolkitBase.LineNumber(80)}] - FillJob - {exception.Message}", Default.GetExceptionInformation(exception), DSConstantArea.ETLExecutableName, 1, false, ds.tools.lib.DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0); }
            return jkm;
        }

        /// <summary>
        /// Row callback for the JobStep query that maps one row into a DSJobStep. It uses the same
        /// null defaults as FillJob, and any failure is logged while the partly filled step is
        /// returned.
        /// </summary>
        private static DatabaseObjects.Model.DSJobStep FillJobStep(IDataReader reader)
        {
            var jskm = new DatabaseObjects.Model.DSJobStep();
            try
            {
                jskm.Entity_Key = reader["Entity_Key"] != DBNull.Value ? Convert.ToInt32(reader["Entity_Key"]) : 0;
                jskm.Job_Key = reader["Job_Key"] != DBNull.Value ? Convert.ToInt32(reader["Job_Key"]) : 0;
                // Statement_Key and Statement_ID are kept as strings. Export converts Statement_ID
                // back to an int to find its position in stmIdList.
                jskm.Statement_Key = reader["Statement_Key"] != DBNull.Value ? reader["Statement_Key"].ToString() : null;
                jskm.Script_Key = reader["Script_Key"] != DBNull.Value ? reader["Script_Key"].ToString() : null;
                jskm.LineID = reader["LineID"] != DBNull.Value ? Convert.ToInt32(reader["LineID"]) : 0;
                jskm.Type = reader["Type"] != DBNull.Value ? Convert.ToInt32(reader["Type"]) : 0;
                jskm.Enabled = reader["Enabled"] != DBNull.Value ? Convert.ToInt32(reader["Enabled"]) : 0;
                jskm.Status = reader["Status"] != DBNull.Value ? Convert.ToInt32(reader["Status"]) : 0;
                jskm.UpdatedAt = reader["UpdatedAt"].ToString();
                jskm.CreatedAt = reader["CreatedAt"].ToString();
                jskm.Statement_ID = reader["Statement_ID"] != DBNull.Value ? reader["Statement_ID"].ToString() : null;
                jskm.LineOwnerID = reader["LineOwnerID"] != DBNull.Value ? reader["LineOwnerID"].ToString() : null;

            }
            catch (Exception exception)
            { Default.DSUtilLog($"[DS ERROR: 003,{DSToolkitBase.LineNumber(106)}] - FillJobStep - {exception.Message}", Default.GetExceptionInformation(exception), DSConstantArea.ETLExecutableName, 1, false, ds.tools.lib.DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0); }
            return jskm;
        }

        private static string ExportScripts(int typeScript)
        {
            StringBuilder statements = new();
            // Each call opens its own connection, so Export's ten calls use ten connections one
            // after another.
            using (SqlConnection connection = new SqlConnection(EvveRo.RENBELIX.DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings))
            {
                connection.Open();
                SqlCommand command = new SqlCommand(@"SELECT [Entity_Key]
														  ,[Script_Key]
														  ,[Type]
														  ,[ScriptName]
														  ,[SPName]
														  ,[Desc]
														  ,[SPParameters]
														  ,[Enabled]
														  ,[Status]
														  ,[UpdatedAt]
														  ,[CreatedAt]
														  ,[Tag]
														  ,[Analytics_Key]
														  ,[TagIn]
														  ,[RowMetadata]
														  ,[AgentDevice_Key]
														  ,[Agent_Key]
														  ,[LineOwnerID]
														  ,[ObjectType]
														  ,[ObjectID]
														  ,[PyCode]
														  ,[PyRequirements]
														  ,[timeout]
														FROM [Script] WHERE Entity_Key = @Entity_Key AND [Type] = @Type", connection);
                // The filter uses Default.vEntity_Key, not the entity_key in the exported JSON.
                // The Job query below uses the JSON value instead.
                command.Parameters.AddWithValue("@Entity_Key", Default.vEntity_Key);
                command.Parameters.AddWithValue("@Type", typeScript);

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        totalScriptCount++;
                        // The key joins the type and the old Script_Key. For example, type 3 with
                        // Script_Key 17 gives "3:17", which is the format the job-step lookup
                        // rebuilds from a step's Type and Script_Key.
                        scriptNames[$"{typeScript}:{reader["Script_Key"]}"] = reader["ScriptName"].ToString();
                        // The increment is written before the INSERT, so the first script of a
                        // type gets the seeded maximum plus one.
                        statements.AppendLine($"                        SET @MScript = @MScript + 1;");
                        GenerateInsert(reader, statements, typeScript);
                    }
                }
            }
            // Entity_Key is the first selected column, so each VALUES tuple begins with the
            // literal key. With an entity key of 42, "(42," becomes "(@DS_Entity_Key,", which
            // binds every script to the target entity. The trim removes trailing line breaks and
            // commas.
            return statements.ToString().Replace($"({Default.vEntity_Key},", "(@DS_Entity_Key,").TrimEnd(new char[] { '\r', '\n', ',' });
        }

        private static StringBuilder GenerateInsert(SqlDataReader reader, StringBuilder sb, int typeScript)
        {
            StringBuilder columns = new();
            StringBuilder values = new();

            for (int i = 0; i < reader.FieldCount; i++)
            {
                string columnName = reader.GetName(i);
                columns.Append($"[{columnName}]");

                // Column names are compared in lower case, so a change in the case of a SELECT
                // column does not change this matching.
                if (columnName.ToLower() == "script_key")
                {
                    values.Append($"(@MScript)");
                }
                else if (columnName.ToLower() == "spparameters" && typeScript == (int)DSFormScript.PageType.SubClass)
                {
                    // The first comma-separated field, minus its first character, is the statement
                    // key. For example, "S12,a,b" gives 12. A non-numeric remainder makes
                    // int.Parse throw, and nothing here catches it, so the whole Export fails
                    // through its catch.
                    string[] formsFields = reader[i].ToString().Split(',');
                    int statementKey = int.Parse(formsFields[0].Substring(1, formsFields[0].Length - 1));

                    // Returns before any INSERT is written for this row. ExportScripts has already
                    // counted the row and written its @MScript increment.
                    if (!Default.dicStatement.ContainsKey(statementKey))
                        return sb;

                    string tableName = Default.dicStatement[statementKey].vStatement_Name_Statement;
                    int datasource_key = Default.dicStatement[statementKey].vStatement_DataSource_Key;
                    string schema_name = Default.dicDataSource[datasource_key].vDataSource_Schema;

                    // The first field becomes the qualified table name of that statement. With
                    // schema dbo and table Sales, "S12,a,b" turns into "dbo.Sales,a,b". With no
                    // schema it is just "Sales,a,b".
                    if (string.IsNullOrEmpty(schema_name))
                        formsFields[0] = tableName;
                    else
                        formsFields[0] = schema_name + "." + tableName;

                    values.Append("'" + string.Join(",", formsFields).TrimEnd(new char[] { ',' }) + "'");
                }
                else
                {
                    values.Append(FormatValue(reader[i]));
                }

                // The separator is added only between items, so neither list ends with a comma.
                if (i < reader.FieldCount - 1)
                {
                    columns.Append(", ");
                    values.Append(", ");
                }
            }
            sb.AppendLine($"                        INSERT INTO [Script] ({columns}) VALUES ");
            // The tuple ends with a semicolon but no line break, so the next row's SET text
            // follows on the same line, which T-SQL accepts.
            sb.Append($"                        ({values});");
            return sb;
        }

        /// <summary>
        /// Turns a reader value into a T-SQL literal. Null and DBNull give NULL, DateTime is
        /// rewritten to whole seconds, bool gives 1 or 0, and strings are quoted with embedded
        /// quotes doubled, so it's becomes 'it''s'. Any other type is written unquoted using its
        /// ToString text.
        /// </summary>
        private static string FormatValue(object value)
        {
            if (value == null || value == DBNull.Value)
                return "NULL";

            if (value is DateTime)
                return $"'{DateTime.Parse(value.ToString()):yyyy-MM-dd HH:mm:ss}'";

            if (value is bool)
                return (bool)value ? "1" : "0";

            if (value is string)
                return $"'{value.ToString().Replace("'", "''")}'";

            return value.ToString();
        }

        /// <summary>
        /// Builds the import script for the JSON selection and returns the path of the written
        /// file. On any failure it returns an error text starting "[DS ERROR: 001" instead of a
        /// path. Scripts and jobs are exported only when exportJobs and fullStructure are both
        /// true. fullStructure also picks "all" or "partial" in the file name.
        /// </summary>
        public static string Export(string entityStructureJson, bool exportJobs, bool fullStructure)
        {
            // The shared counters and lists are cleared first because the job-step section reads
            // them, and values left from an earlier call would shift the step numbering and
            // lookups.
            totalStatementCount = 0;
            totalScriptCount = 0;
            stmIdList.Clear();
            scriptNames.Clear();
            string newFilePath = string.Empty;

            // Null or empty text becomes the unquoted keyword NULL. Any other text is quoted with
            // its single quotes doubled.
            string SafeStr(string val)
            {
                if (!string.IsNullOrEmpty(val))
                    return $"'{val.Replace("'", "''")}'";
                return "NULL";
            }

            // The value is wrapped in quotes with no further change. An empty string gives ''.
            string SafeDate(string val)
            {
                return $"'{val}'";
            }

            try
            {
                // A JSON "null" deserializes to null. The first member access then throws and
                // lands in the catch at the end.
                EntityStructure entityStructure = JsonConvert.DeserializeObject<EntityStructure>(entityStructureJson)!;

                StringBuilder sectionBuilderDeclare = new StringBuilder { };
                sectionBuilderDeclare.AppendLine($"BEGIN TRY ");
                // The entity ID is written as the literal placeholder #script_entityID and not as
                // a value. Each statement's SQL text below gets the same placeholder in place of
                // the current entity ID.
                sectionBuilderDeclare.Append("Declare @EntityID varchar(200) = '");
                sectionBuilderDeclare.AppendLine($"#script_entityID'");
                sectionBuilderDeclare.Append(",@DS_UserName varchar(200) = '");
                // A null user_name yields an empty quoted string here, not NULL.
                sectionBuilderDeclare.Append($"{entityStructure.user_name?.Replace("'", "''")}'");
                sectionBuilderDeclare.AppendLine($"");
                sectionBuilderDeclare.Append(",@DS_IDUSE int = ");
                sectionBuilderDeclare.AppendLine($"{entityStructure.user_key}");
                // @DS_Entity_Key starts at 0. Only the checked-entity block below sets it, to the
                // identity of the new [Entity] row.
                sectionBuilderDeclare.AppendLine($",@DS_Entity_Key int = 0");
                sectionBuilderDeclare.AppendLine($",@DS_Entity_StatementDate varchar(30) = ''");
                // @MStatementID and @MScript are running key counters in the generated script.
                // @StpStatementID and @StpScriptKey hold the key looked up for each job step.
                sectionBuilderDeclare.AppendLine($",@MStatementID int = 0");
                sectionBuilderDeclare.AppendLine($",@StpStatementID int = 0");
                sectionBuilderDeclare.AppendLine($",@MScript int = 0");
                sectionBuilderDeclare.AppendLine($",@StpScriptKey int = 0");

                StringBuilder sectionBuilderMain = new StringBuilder { };

                int posicaoDS = 1;
                string connectionString = "";
                // A datasource's position in the list names its script variable @DS_{index}_Key.
                // Statement inserts under it use the same index, so the declare line and the main
                // block must use the same numbering.
                foreach (DatasourceStructure datasource in entityStructure.DatasourceStructures)
                {
                    int index = entityStructure.DatasourceStructures.IndexOf(datasource);
                    // For a checked datasource, the block reuses an existing [DataSource] row with
                    // the same Name in the target entity. Otherwise it inserts a row holding only
                    // Entity_Key, captures its identity, and appends the text
                    // BuildDataSourceUpdateScript returns for that datasource and index.
                    if (datasource.ischecked && datasource.datasource_key != (int)DataSourceType.PelvotorStatus)
                    {
                        Model.DSDatasource nameDataSource = Default.dicDataSource[datasource.datasource_key];
                        // fonte is the name written into the match conditions, so the same
                        // datasource name on import finds the existing row.
                        DatabaseObjects.MetaData.DSMetaData.SetTypeAndSourceName(nameDataSource, out string tipo, out string fonte);
                        sectionBuilderDeclare.AppendLine($",@DS_{index}_Key int = 0");
                        sectionBuilderMain.AppendLine($@"
									IF EXISTS (
										SELECT 1
										FROM [DataSource]
										WHERE [Name] = '{fonte}'
										  AND [Entity_Key] = @DS_Entity_Key
									)
									BEGIN");
                        sectionBuilderMain.AppendLine($@"
										SELECT @DS_{index}_Key = [DataSource_Key]
										FROM [DataSource]
										WHERE [Name] = '{fonte}'
										  AND [Entity_Key] = @DS_Entity_Key;");
                        sectionBuilderMain.AppendLine($@"	
									END
									ELSE
									BEGIN");
                        sectionBuilderMain.AppendLine($@"
										INSERT INTO [DataSource] ([Entity_Key]) VALUES (@DS_Entity_Key);");
                        sectionBuilderMain.AppendLine($@"
										SET @DS_{index}_Key = SCOPE_IDENTITY();");
                        connectionString = DatabaseObjects.MetaData.DSMetaData.BuildDataSourceUpdateScript(nameDataSource, tipo, fonte, index);
                        sectionBuilderMain.AppendLine(connectionString);
                        sectionBuilderMain.AppendLine($@"
									END;");
                    }

                    else if (datasource.datasource_key == (int)DataSourceType.PelvotorStatus)
                    {
                        sectionBuilderDeclare.AppendLine($",@DS_{entityStructure.DatasourceStructures.IndexOf(datasource)}_Key int = 0");
                        sectionBuilderMain.AppendLine($"SET @DS_{entityStructure.DatasourceStructures.IndexOf(datasource)}_Key = 1");
                    }

                    // Objects are scanned under every datasource, checked or not. Only checked
                    // objects are exported.
                    if (datasource.ObjectStructures.Count > 0)
                    {
                        foreach (ObjectStructure objectStructure in datasource.ObjectStructures)
                        {
                            if (objectStructure.ischecked)
                            {
                                totalStatementCount++;
                                // The counter rises before each Statement insert. Each new
                                // StatementID is the entity's seeded maximum plus the object's
                                // position in export order.
                                sectionBuilderMain.AppendLine(@$"
							SET @MStatementID = @MStatementID + 1;				
							INSERT INTO [Statement] (
								[Entity_Key],[StatementID],[Name_Statement],[StatementDate],[LoadType],[LoadPKColumns],
								[LoadCtrlColumn],[Load_ReplaceColumn],[Load_UpsertColumn],[LoadFunction],[LoadOperator],
								[LoadConstant],[Enabled],[Status],[StatementType],[DataSource_Key],[EditingUser_Key],
								[User_Key],[SourceTargetColumns],[SourceTableName],[SourceSchemaName],
								[StructuralModification],[VersionSequential],[isFreeze],[TargetTableName],
								[TargetSchemaName],[LastDataRefreshAt],[TotalRowCount],[Tag],[TagIn],[RowMetadata],[ObjectType],[SQLStatement]
								) VALUES ");

                                // object_id is the key into Default.dicStatement. That statement's
                                // vStatement_ID is appended to stmIdList in the same order as the
                                // @MStatementID increments.
                                var file_statements = Default.dicStatement[objectStructure.object_id];
                                stmIdList.Add(file_statements.vStatement_ID);
                                // Placeholders {10} to {12}, {15} and {16} carry their own quotes
                                // or NULL because their values may be empty; the template quotes
                                // the others. An empty TargetTableName falls back to the statement
                                // name. LoadFunction, EditingUser_Key and VersionSequential get
                                // the fixed values NULL, NULL and 0, and Enabled and Status are
                                // both 1.
                                string insertStatement = string.Format(
                                                             @"(@DS_Entity_Key, @MStatementID, '{0}', @DS_Entity_StatementDate,{1},'{2}','{3}','{4}','{5}',NULL,'','{6}', 
                                            1, 1, {7},@DS_{8}_Key,NULL,{9},{10},{11},{12},
                                            {13},0,{14},{15},{16},'{17}', {18}, '{19}', {20}, '{21}', {22},
											'{23}')",

                                                            [DSToolkitBase.DSQuotMarks(file_statements.vStatement_Name_Statement.Trim()),
                                                        file_statements.vStatement_LoadType.Trim(),
                                                        DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(file_statements.vStatement_LoadUKColumns.Trim()), false),
                                                        DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(file_statements.ActiveFilterColumnsName.Trim()), false),
                                                        DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(file_statements.ReplaceFilterColumnsName.Trim()), false),
                                                        DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(file_statements.UpsertFilterColumnsName.Trim()), false),
                                                        DSToolkitBase.DSQuotMarks(file_statements.LoadConstantDelta.ToString().Trim().Trim()),
                                                        file_statements.vStatement_StatementType.ToString().Trim(),
                                                        index,
                                                        Default.vUser_Key.ToString().Trim(),
                                                        string.IsNullOrEmpty(file_statements.vStatement_SourceTargetColumns)?"NULL":"'" +  DSToolkitBase.DSQuotMarks(file_statements.vStatement_SourceTargetColumns.Trim()) + "'",
                                                        string.IsNullOrEmpty(file_statements.vStatement_DsTableName)?"NULL":"'" +  DSToolkitBase.DSQuotMarks(file_statements.vStatement_DsTableName.Trim()) + "'",
                                                        string.IsNullOrEmpty(file_statements.vStatement_DsSchemaName)?"NULL":"'" +  DSToolkitBase.DSQuotMarks(file_statements.vStatement_DsSchemaName.Trim()) + "'",
                                                        file_statements.Work_UI_IsStructModify ? "1" : "NULL",
                                                        file_statements.Work_Ctrl_isFreeze,
                                                        string.IsNullOrEmpty(file_statements.TargetTableName) ? "'" + DSToolkitBase.DSQuotMarks(file_statements.vStatement_Name_Statement.Trim()) + "'" : "'" +  DSToolkitBase.DSQuotMarks(DSToolkitBase.DSUnBracket(file_statements.TargetTableName, false)) + "'",
                                                        string.IsNullOrEmpty(file_statements.TargetSchemaName) ? "NULL" : "'" +  DSToolkitBase.DSQuotMarks(DSToolkitBase.DSUnBracket(file_statements.TargetSchemaName, false)) + "'",
                                                        file_statements.LastDataRefreshAt,
                                                        file_statements.Work_TotalRowCount,
                                                        file_statements.vStatement_Tag?.Replace("'", "''"),
                                                        file_statements.vStatement_TagIn == false ? 0 : 1,
                                                        file_statements.vStatement_RowMetadata?.Replace("'", "''"),
                                                        file_statements.vStatement_ObjectType,
														DSToolkitBase.DSQuotMarks(file_statements.vStatement_SQLStatement.Trim()).Replace(Default.vEntity_EntityID, "#script_entityID")
                                                        ]);

                                sectionBuilderMain.Append(insertStatement);
                                sectionBuilderMain.AppendLine(";");

                                // i is the 1-based ColumnID. ir counts the rows written so far and
                                // splits them into INSERTs of 250. With 600 columns, headers go
                                // before rows 1, 251 and 501, and semicolons after rows 250, 500
                                // and 600. A statement with no columns writes nothing.
                                int i = 0;
                                int ir = 0;
                                StringBuilder sectionBuilderStatementColumns = new StringBuilder { };
                                foreach (var column in file_statements.vStamentColumnsList)
                                {
                                    i++;
                                    if (ir == 0 || ir % 250 == 0)
                                    {
                                        // Each batch stays well under the 1000-row limit SQL
                                        // Server puts on a single VALUES list.
                                        sectionBuilderStatementColumns.AppendLine(@$"INSERT INTO [StatementColumn] 
                                    ([Entity_Key],[StatementID],[ColumnID],[SourceColumnName],[SourceType],[SourceTypeMirrored],
                                    [SourcePK],[SourcePKSequence],[TempType],[TempForceVMax],[TransformSQL],[Load_ReplaceFilter],
                                    [Load_UpsertFilter],[Load_FilterValue],[Load_FilterOperator],[TargetColumnName],[TargetType],
                                    [TargetPK],[TargetPKSequence],[TargetIsNulls],
                                    [RowMetadata]) 
                                    VALUES ");
                                    }
                                    ir++;
                                    // Every column row points at the statement just inserted
                                    // through @MStatementID. Source, temp and target types are
                                    // lowercased, flags become 1 or 0, and the two Load filters
                                    // are written unquoted.
                                    string values = @$"(@DS_Entity_Key,@MStatementID,{i},'{
                                        DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(column.SourceColumnName), false)}','{
                                        column.SourceType.ToLower()}','{
                                        column.SourceTypeMirrored}',{
                                        (column.SourcePK == false ? 0 : 1)},{
                                        column.SourcePKSequence},'{
                                        column.Temp_Tbl_Type.ToLower()}',{
                                        (column.Temp_Tbl_ForceVMax == false ? 0 : 1)},'{
                                        DSToolkitBase.DSQuotMarks(column.TransformSQL)}',{
                                        column.Load_ReplaceFilter},{
                                        column.Load_UpsertFilter},'{
                                        DSToolkitBase.DSQuotMarks(column.Load_FilterValue)}','{
                                        DSToolkitBase.DSQuotMarks(column.Load_FilterOperator)}',
									'{
                                        DSToolkitBase.DSUnBracket(DSToolkitBase.DSQuotMarks(column.TargetColumnName), false)}','{
                                        column.TargetType.ToLower()}',{
                                        (column.TargetPK == false ? 0 : 1)},{
                                        column.TargetPKSequence},{
                                        (column.TargetIsNulls == false ? 0 : 1)},'{
                                        DSToolkitBase.DSQuotMarks(column.RowMetadata)}')";
                                    sectionBuilderStatementColumns.Append(values);
                                    // A batch ends with a semicolon on every 250th row or on the
                                    // last column. Every other row ends with a comma.
                                    if (ir % 250 == 0 || ir == file_statements.vStamentColumnsList.Count)
                                    {
                                        sectionBuilderStatementColumns.AppendLine(";");
                                    }
                                    else
                                    {
                                        sectionBuilderStatementColumns.AppendLine(",");
                                    }
                                }
                                
                                sectionBuilderMain.Append(sectionBuilderStatementColumns.ToString());

                                posicaoDS++;
                            }
                        }
                    }
                }

                // This block is appended to the declare section only after the datasource loop has
                // added its @DS_{index}_Key lines, so the DECLARE list is complete before the
                // first statement. It copies the [Entity] row keyed by @DS_Entity_Key, with the
                // user, EntityID placeholder and timestamps replaced, then moves @DS_Entity_Key to
                // the new identity.
                if (entityStructure.ischecked)
                {
                    sectionBuilderDeclare.AppendLine(@$"
					 INSERT INTO [Entity]
						([User_Owner_Key],[User_lock_Key],[EditingUser_Key],[User_Key],[DataWarehouse_Key],[Analytics_Key],[Name_Entity],[EntityID],[URL],[SourceSystem],[EntityEmailUsername],[EmailNotificationSubject],[Phone],[EmailNotification],[StatementDate],[RefreshingCpuID],[chargespeed],[0_EntityID],[DebugLevel],[EmailNotificationType],[MetadataETLVersion],[ETL_License],[Enabled],[Page_ETL_SavedAt],[Page_ETL_EditingUser],[Page_Source_SavedAt],[Page_Source_EditingUser],[Page_Job_SavedAt],[Page_Job_EditingUser],[Page_Setting_SavedAt],[Page_Setting_EditingUser],[Page_ClientInfo_SavedAt],[Page_ClientInfo_EditingUser],[UpdatedAt],[CreatedAt],[AnalyticsA_Key],[AnalyticsB_Key],[SetTruncateTable],[SetColumnEntityId],[SetColumnUnionId],[SetColumnTransformedId],[SetTableTransformed])
						SELECT @DS_IDUSE,[User_lock_Key],[EditingUser_Key],[User_Key],[DataWarehouse_Key],[Analytics_Key],[Name_Entity],@EntityID,[URL],[SourceSystem],@DS_UserName,[EmailNotificationSubject],[Phone],@DS_UserName,[StatementDate],[RefreshingCpuID],[chargespeed],[0_EntityID],[DebugLevel],[EmailNotificationType],[MetadataETLVersion],[ETL_License],[Enabled],[Page_ETL_SavedAt],[Page_ETL_EditingUser],[Page_Source_SavedAt],[Page_Source_EditingUser],[Page_Job_SavedAt],[Page_Job_EditingUser],[Page_Setting_SavedAt],[Page_Setting_EditingUser],[Page_ClientInfo_SavedAt],[Page_ClientInfo_EditingUser],getdate(),getdate(),[AnalyticsA_Key],[AnalyticsB_Key],[SetTruncateTable],[SetColumnEntityId],[SetColumnUnionId],[SetColumnTransformedId],[SetTableTransformed]  FROM [Entity] WHERE Entity_Key = @DS_Entity_Key; 
						SET @DS_Entity_Key = SCOPE_IDENTITY();
					 SELECT @MStatementID = COALESCE(MAX(StatementID),0) FROM [Statement] WHERE Entity_Key = @DS_Entity_Key AND VersionSequential = 0;
                ");
                }
                else
                {
                    sectionBuilderDeclare.AppendLine($"SET @DS_Entity_Key = ;");
                    sectionBuilderDeclare.AppendLine($"SET @DS_Entity_StatementDate = ;");
                    // @MStatementID starts at the target entity's highest StatementID among rows
                    // with VersionSequential 0, so new statements are numbered after it.
                    sectionBuilderDeclare.AppendLine($"SELECT @MStatementID = COALESCE(MAX(StatementID), 0) FROM [Statement] WHERE Entity_Key = @DS_Entity_Key AND VersionSequential = 0;");
                }

                StringBuilder sectionBuilderScriptAndJobs = new StringBuilder { };
                // The non-short-circuit & is used, but with two bools it gives the same result as
                // &&.
                if (exportJobs & fullStructure)
                {
                    // Each type restarts @MScript at that type's highest existing Script_Key, so
                    // keys are numbered per type.
                    sectionBuilderScriptAndJobs.AppendLine($@"			SELECT @MScript = (COALESCE(MAX(Script_Key), 0)) FROM [Script] WHERE Entity_Key = @DS_Entity_Key AND [Type] = {(int)DSFormScript.PageType.Statement}");
                    // Each ExportScripts text is written directly after the SELECT that seeds
                    // @MScript for the same type, so its increments continue from that seed.
                    sectionBuilderScriptAndJobs.AppendLine(ExportScripts((int)DSFormScript.PageType.Statement));
                    sectionBuilderScriptAndJobs.AppendLine($@"			SELECT @MScript = (COALESCE(MAX(Script_Key), 0)) FROM [Script] WHERE Entity_Key = @DS_Entity_Key AND [Type] = {(int)DSFormScript.PageType.SQLTask}");
                    sectionBuilderScriptAndJobs.AppendLine(ExportScripts((int)DSFormScript.PageType.SQLTask));
                    sectionBuilderScriptAndJobs.AppendLine($@"			SELECT @MScript = (COALESCE(MAX(Script_Key), 0)) FROM [Script] WHERE Entity_Key = @DS_Entity_Key AND [Type] = {(int)DSFormScript.PageType.PyCode}");
                    sectionBuilderScriptAndJobs.AppendLine(ExportScripts((int)DSFormScript.PageType.PyCode));
                    sectionBuilderScriptAndJobs.AppendLine($@"			SELECT @MScript = (COALESCE(MAX(Script_Key), 0)) FROM [Script] WHERE Entity_Key = @DS_Entity_Key AND [Type] = {(int)DSFormScript.PageType.SubClass}");
                    sectionBuilderScriptAndJobs.AppendLine(ExportScripts((int)DSFormScript.PageType.SubClass));
                    sectionBuilderScriptAndJobs.AppendLine($@"			SELECT @MScript = (COALESCE(MAX(Script_Key), 0)) FROM [Script] WHERE Entity_Key = @DS_Entity_Key AND [Type] = {(int)DSFormScript.PageType.CreateSchema}");
                    sectionBuilderScriptAndJobs.AppendLine(ExportScripts((int)DSFormScript.PageType.CreateSchema));
                    sectionBuilderScriptAndJobs.AppendLine($@"			SELECT @MScript = (COALESCE(MAX(Script_Key), 0)) FROM [Script] WHERE Entity_Key = @DS_Entity_Key AND [Type] = {(int)DSFormScript.PageType.PowerShell}");
                    sectionBuilderScriptAndJobs.AppendLine(ExportScripts((int)DSFormScript.PageType.PowerShell));
                    // [Script].[Type] is the job step's type (ds.tools.lib.DSObjectType, 2 to 10): the
                    // page types above reach 2 to 5, and these are the other script steps' types.
                    sectionBuilderScriptAndJobs.AppendLine($@"			SELECT @MScript = (COALESCE(MAX(Script_Key), 0)) FROM [Script] WHERE Entity_Key = @DS_Entity_Key AND [Type] = {(int)ds.tools.lib.DSObjectType.PowerBI}");
                    sectionBuilderScriptAndJobs.AppendLine(ExportScripts((int)ds.tools.lib.DSObjectType.PowerBI));
                    sectionBuilderScriptAndJobs.AppendLine($@"			SELECT @MScript = (COALESCE(MAX(Script_Key), 0)) FROM [Script] WHERE Entity_Key = @DS_Entity_Key AND [Type] = {(int)ds.tools.lib.DSObjectType.Label}");
                    sectionBuilderScriptAndJobs.AppendLine(ExportScripts((int)ds.tools.lib.DSObjectType.Label));
                    sectionBuilderScriptAndJobs.AppendLine($@"			SELECT @MScript = (COALESCE(MAX(Script_Key), 0)) FROM [Script] WHERE Entity_Key = @DS_Entity_Key AND [Type] = {(int)ds.tools.lib.DSObjectType.Python}");
                    sectionBuilderScriptAndJobs.AppendLine(ExportScripts((int)ds.tools.lib.DSObjectType.Python));
                    sectionBuilderScriptAndJobs.AppendLine($@"			SELECT @MScript = (COALESCE(MAX(Script_Key), 0)) FROM [Script] WHERE Entity_Key = @DS_Entity_Key AND [Type] = {(int)ds.tools.lib.DSObjectType.TSQLScript}");
                    sectionBuilderScriptAndJobs.AppendLine(ExportScripts((int)ds.tools.lib.DSObjectType.TSQLScript));

                    // The date columns are converted with style 126 and the ISO "T" is replaced by
                    // a space. FillJob receives them as ready-made text that SafeDate quotes
                    // unchanged.
                    string query = $@"
						SELECT [Job_Key],[Entity_Key],[Agent_Key],[Name_Job],[EntityID],
							[JobType],[Frequency_Type],[Frequency_BgDate],[Frequency_BgTime],[Frequency_Interval],
							[Frequency_Repeat_Every],[Frequency_Recur_Every],[Frequency_Duration],[Frequency_Stop_Running],
							[Frequency_Monthly_Day],[Frequency_Weekly],[Frequency_Monthly],[Frequency_Daily],[AllTables],
							[Loadtype],
							COALESCE(Replace(convert(char(23), COALESCE([LatestDateTimeStart], '') , 126), 'T', ' '),'') as [LatestDateTimeStart],
							COALESCE(Replace(convert(char(23), COALESCE([LatestDateTimeEnd], '') , 126), 'T', ' '),'') as [LatestDateTimeEnd],
							COALESCE(Replace(convert(char(23), COALESCE([NowDateTimeUpdate], '') , 126), 'T', ' '),'') as [NowDateTimeUpdate],
							COALESCE(Replace(convert(char(23), COALESCE([NextDateTimeStart], '') , 126), 'T', ' '),'') as [NextDateTimeStart],
							[DS_Agent],[DeviceName],[DeviceID],[Status],[Enabled],
							[Frequency_Days],
							COALESCE(Replace(convert(char(23), COALESCE([UpdatedAt], '') , 126), 'T', ' '),'') as [UpdatedAt],
							COALESCE(Replace(convert(char(23), COALESCE([CreatedAt], '') , 126), 'T', ' '),'') as [CreatedAt],
							[WD_Alert],
							COALESCE(Replace(convert(char(23), COALESCE([WD_LastNotification], '') , 126), 'T', ' '),'') as [WD_LastNotification],
							COALESCE(Replace(convert(char(23), COALESCE([WD_LastRunChecked], '') , 126), 'T', ' '),'') as [WD_LastRunChecked],
							[AgentDevice_Key],
							COALESCE(Replace(convert(char(23), COALESCE([NextRun_DT_UI], '') , 126), 'T', ' '),'') as [NextRun_DT_UI],
							[LineOwnerID],[EnableSchedule] ,[RunMissedJobs] 
						FROM [Job] WHERE Entity_Key = @Entity_Key;";

                    string connectionMetadataSystem = DatabaseObjects.MainConnector.MetaDataSystem.ConnectionStrings;

                    // Jobs are read by the entity_key from the JSON, while job steps below are
                    // read by Default.vEntity_Key.
                    var listSetJobs = MetadataSystemBase.ExecReaderToList<DatabaseObjects.Model.DSJob>(query, connectionMetadataSystem, FillJob, new SqlParameter[] { new SqlParameter("@Entity_Key", entityStructure.entity_key) });
                    // With no jobs, neither the Job insert nor any JobStep insert is written.
                    if (listSetJobs.Any())
                    {
                        sectionBuilderScriptAndJobs.AppendLine($@"
						INSERT INTO [Job] ([Job_Key],[Entity_Key],[Agent_Key],[Name_Job],[EntityID],
							[JobType],[Frequency_Type],[Frequency_BgDate],[Frequency_BgTime],[Frequency_Interval],
							[Frequency_Repeat_Every],[Frequency_Recur_Every],[Frequency_Duration],[Frequency_Stop_Running],
							[Frequency_Monthly_Day],[Frequency_Weekly],[Frequency_Monthly],[Frequency_Daily],[AllTables],
							[Loadtype],[LatestDateTimeStart],[LatestDateTimeEnd],[NowDateTimeUpdate],[NextDateTimeStart],
							[DS_Agent],[DeviceName],[DeviceID],[Status],[Enabled],[Frequency_Days],[UpdatedAt],[CreatedAt],
							[WD_Alert],[WD_LastNotification],[WD_LastRunChecked],[AgentDevice_Key],[NextRun_DT_UI],[LineOwnerID],[EnableSchedule] ,[RunMissedJobs]) 
						VALUES");

                        for (int i = 0; i < listSetJobs.Count(); i++)
                        {
                            // Job_Key is left in the script as the placeholder
                            // #script_{i}_jobKey#, where i is the job's position in listSetJobs.
                            // Each step finds its placeholder by looking up its Job_Key in the
                            // same list, so jobs and steps stay paired.
                            string Job_Key = $"#script_{i}_jobKey#";
                            DatabaseObjects.Model.DSJob job = listSetJobs[i];
                            // All jobs go into one multi-row INSERT, so only the last tuple ends
                            // with a semicolon.
                            string sufix = i == (listSetJobs.Count() - 1) ? ";" : ",";
                            sectionBuilderScriptAndJobs.AppendLine(@$"(
							{Job_Key},@DS_Entity_Key,{SafeStr(job.AgentKey)},{SafeStr(job.NameJob)},@EntityID,
							{SafeStr(job.JobType)},{SafeStr(job.FrequencyType)},{SafeStr(job.FrequencyBgDate)},{SafeStr(job.FrequencyBgTime)},{SafeStr(job.FrequencyInterval)},
							{job.FrequencyRepeatEvery},{job.FrequencyRecurEvery},{job.FrequencyDuration},{job.FrequencyStopRunning},
							{SafeStr(job.FrequencyMonthlyDay)},{SafeStr(job.FrequencyWeekly)},{SafeStr(job.FrequencyMonthly)},{SafeStr(job.FrequencyDaily)},{job.AllTables},
							{job.LoadType},{SafeDate(job.LatestDateTimeStart)},{SafeDate(job.LatestDateTimeEnd)},{SafeDate(job.NowDateTimeUpdate)},{SafeDate(job.NextDateTimeStart)},
							{job.DSAgent},{SafeStr(job.DeviceName)},{SafeStr(job.DeviceID)},{job.Status},{job.Enabled},
							{SafeStr(job.FrequencyDays)},{SafeDate(job.UpdatedAt)},{SafeDate(job.CreatedAt)},{SafeStr(job.WDAlert)},
							{SafeDate(job.WDLastNotification)},{SafeDate(job.WDLastRunChecked)},{(string.IsNullOrEmpty(job.AgentDeviceKey) ? "NULL" : job.AgentDeviceKey)},{SafeDate(job.NextRunDtUi)},{SafeStr(job.LineOwnerID)},{job.EnableSchedule},{job.RunMissedJobs}){sufix}");
                        }

                        // Fetches the steps of the exported statements plus every step without a
                        // Statement_ID. When no statement was exported the list is IN (NULL),
                        // which matches no row, so only the steps without a Statement_ID remain.
                        // LineID DESC puts each job's highest old line first.
                        string queryJobsStep = $@"
								SELECT [Entity_Key]
									  ,[Job_Key]
									  ,[Statement_Key]
									  ,[Script_Key]
									  ,[LineID]
									  ,[Type]
									  ,[Enabled]
									  ,[Status]
									  ,[UpdatedAt]
									  ,[CreatedAt]
									  ,[Statement_ID]
									  ,[LineOwnerID]
								  FROM [JobStep] 
								  WHERE Entity_Key = @Entity_Key 
									AND ([Statement_ID] IN ({(stmIdList.Count > 0 ? string.Join(",", stmIdList).TrimEnd(new char[] { ',' }) : "NULL")}) OR Statement_ID IS NULL)
								  ORDER BY Job_Key, LineID DESC";
                        var listSetJobSteps = MetadataSystemBase.ExecReaderToList<DatabaseObjects.Model.DSJobStep>(queryJobsStep, connectionMetadataSystem, FillJobStep, new SqlParameter[] { new SqlParameter("@Entity_Key", Default.vEntity_Key) });
                        var lineID = 0;
                        var jobHasJobStep = 0;
                        // Steps arrive grouped per job by the query's ordering. A new Job_Key
                        // resets the line number.
                        foreach (DatabaseObjects.Model.DSJobStep jobStep in listSetJobSteps)
                        {
                            // jobHasJobStep tracks the job being numbered.
                            if (jobHasJobStep != jobStep.Job_Key)
                            {
                                jobHasJobStep = jobStep.Job_Key;
                                // Each job's first step gets the exported statement count plus
                                // script count minus one, and each later step is one lower. With 3
                                // statements and 4 scripts, a job's steps get 6, 5, 4 and so on.
                                lineID = totalStatementCount + totalScriptCount - 1;
                            }
                            // A statement step takes the StatementID its table got above (the n-th of
                            // stmIdList got the n-th @MStatementID). Every other step takes the newest
                            // script of its type with the exported script's name.
                            if (jobStep.Type == (int)DatabaseObjects.Model.DSJobStep.JobStepType.Statement)
                            {
                                // The offset is counted back from @MStatementID's final value.
                                // With stmIdList [101, 205, 307] and Statement_ID 205, IndexOf
                                // gives 1, so the step uses @MStatementID-1. The step writes that
                                // key into both Statement_Key and Statement_ID, with Type 1 and
                                // Status 0.
                                sectionBuilderScriptAndJobs.AppendLine(@$"
											SET @StpStatementID = @MStatementID-{stmIdList.Count - 1 - stmIdList.IndexOf(Convert.ToInt32(jobStep.Statement_ID))};
											INSERT INTO [JobStep]
												([Entity_Key],[Job_Key],[Statement_Key],[Script_Key],[LineID],[Type],[Enabled],[Status],[UpdatedAt],[CreatedAt],[Statement_ID],[LineOwnerID])
											VALUES (@DS_Entity_Key,#script_{listSetJobs.FindIndex(j => j.JobKey == jobStep.Job_Key)}_jobKey#,@StpStatementID,NULL,{lineID},1,{jobStep.Enabled},0,NULL,GETDATE(),@StpStatementID,'{DSConstantArea.OwnerId}');");
                            }
                            else
                            {
                                // MAX picks the newest matching key, which is the one just
                                // imported when an older script has the same name. If scriptNames
                                // has no entry, SafeStr writes NULL, the comparison matches
                                // nothing, and @StpScriptKey becomes NULL.
                                sectionBuilderScriptAndJobs.AppendLine(@$"
										SET @StpScriptKey = (SELECT MAX(Script_Key) FROM [Script] WHERE Entity_Key = @DS_Entity_Key AND [Type] = {jobStep.Type} AND [ScriptName] = {SafeStr(scriptNames.TryGetValue($"{jobStep.Type}:{jobStep.Script_Key}", out string scriptName) ? scriptName : null)});
										INSERT INTO [JobStep]
											([Entity_Key],[Job_Key],[Statement_Key],[Script_Key],[LineID],[Type],[Enabled],[Status],[UpdatedAt],[CreatedAt],[Statement_ID],[LineOwnerID])
										VALUES (@DS_Entity_Key,#script_{listSetJobs.FindIndex(j => j.JobKey == jobStep.Job_Key)}_jobKey#,NULL,@StpScriptKey,{lineID},{jobStep.Type},{jobStep.Enabled},0,NULL,GETDATE(),NULL,'{DSConstantArea.OwnerId}');");
                            }

                            // Counting down follows the query's LineID DESC order, so the steps
                            // keep their relative order under the new numbers.
                            lineID--;
                        }
                    }
                }

                //Final part - Log and Return
                StringBuilder sectionLog = new StringBuilder { };
                StringBuilder sectionFinalProcess = new StringBuilder { };
                // The name is the entity ID, "all" or "partial", and a timestamp to the second.
                // Two exports of the same entity and mode within one second get the same path, and
                // the later write replaces the earlier file.
                string fileName = $"{Default.vEntity_EntityID}_{(fullStructure ? $"all" : $"partial")}_{DateTime.Now:yyyyMMddHHmmss}.sql";

                if (!Directory.Exists(Path.Combine(Default.PathDirectoryWork, $"structure_exported")))
                    Directory.CreateDirectory(Path.Combine(Default.PathDirectoryWork, $"structure_exported"));

                StringBuilder sectionCatch = new StringBuilder { };
                // The CATCH block logs ERROR_LINE and ERROR_MESSAGE to [zLog_ETL] with the current
                // run IDs and device user. THROW then re-raises the error so the caller of the
                // script still sees the failure. The "\\r\\n" in the C# source becomes the literal
                // characters backslash, r, backslash, n in the logged text.
                sectionCatch.AppendLine($"END TRY");
                sectionCatch.Append("BEGIN CATCH");
                sectionCatch.AppendLine($"  INSERT INTO [zLog_ETL] ([Entity_Key],[EntityID],User_Key,RefreshRunID,ProcessRunID,[Desc],[ResultType],[DeviceUserName]) VALUES ");
                sectionCatch.AppendLine($"  (@DS_Entity_Key,@EntityID,2,'{DSInstanceControl.RunIDInstance_Old}',{DSInstanceControl.DSProcessRunID}," +
					$"'General failure during save process, last changes will be ignored.Contact support@etlvendor.example for assistance." + "\\r\\n [" + "'+RTRIM(CAST(ERROR_LINE() AS NVARCHAR(10))) + '] ' + " +
					"ERROR_MESSAGE() , " +
					$"50,'{Default.gAppEnv_DeviceUserName?.Replace("'", "''")}');");
                sectionCatch.AppendLine($" THROW;");
                sectionCatch.AppendLine($"END CATCH");

                // Sections are joined in a fixed order: declarations with the entity block,
                // datasources and statements, scripts and jobs, the two sections that stay empty,
                // then the CATCH. TRY opens in the declare text and closes in the catch text.
                string result = sectionBuilderDeclare.ToString() + sectionBuilderMain.ToString().TrimEnd(new char[] { ',' }) + sectionBuilderScriptAndJobs.ToString().TrimEnd(new char[] { ',' }) + sectionLog.ToString() + sectionFinalProcess.ToString() + sectionCatch.ToString();
                newFilePath = Path.Combine(Default.PathDirectoryWork, $"structure_exported", fileName);

                // The file is written only after the whole script is built, so a failure earlier
                // leaves no file.
                File.WriteAllText(newFilePath, result);
            }
            catch (Exception exception)
            {
                // On failure the return value is this error text, not a path, so callers must tell
                // the two apart.
                newFilePath = $"[DS ERROR: 001,{DSToolkitBase.LineNumber(541)}] - Export - {exception.Message}";
                Default.DSUtilLog(newFilePath, Default.GetExceptionInformation(exception), DSConstantArea.ETLExecutableName, 1, false, ds.tools.lib.DSLog.bDebug_on, DSConstantArea.ComandLineAtive, false, 0, 0);
            }
            return newFilePath;
        }

    }

}
