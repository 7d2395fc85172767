/*
 * Each public entry point reads the API afresh through GetTable. GetTable looks up the data
 * source's token and builds a loader for the unbracketed table name. ReadTable walks teams, then
 * their members, spaces, optional folders and tasks, and fills every collection. Only the
 * collection named by the table ends up in _tableData. Because MappingNativeColumns and
 * ExecuteBulkCopy each call GetTable, mapping and copying read the whole API separately. Failures
 * in both entry points are reported through RefreshControl.MergeMessageResult rather than
 * rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Http;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json.Linq;
using ds.tools.lib;
using EvveRo.RENBELIX.DatabaseObjects.Clickup.Model;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using DSStatement = EvveRo.RENBELIX.Model.DSStatement;

namespace EvveRo.RENBELIX.DatabaseObjects
{
    /// <summary>
    /// The ClickUp loader as RefreshControl and DSCMapping call it: one instance reads the
    /// workspaces of the data source's token through the ClickUp API and turns the records of
    /// the statement's table (Team, Member, Space, Folder, Task, TaskAssignee, Tag, TaskWatcher,
    /// Checklist, Item, CustomField, TaskCustomField, OptionTable or LinkedTask) into _tableData.
    /// </summary>
    public partial class RENBELIXClickupLoad
    {
        /// <summary>
        /// Each loader owns its own client, and the token is sent on every request it makes.
        /// </summary>
        private readonly HttpClient _httpClient;
        /// <summary>
        /// The base address of the ClickUp API v2.
        /// </summary>
        private readonly string _url = "https://api.clickup.com/api/v2";
        private readonly string _tableName;
        /// <summary>
        /// ReadTable returns this field after its switch, so the ProcessDictToDataTable or
        /// ProcessListToDataTable call there is what leaves the result in it.
        /// </summary>
        private DataTable _tableData;

        public RENBELIXClickupLoad(string token, string tableName)
        {
            _httpClient = new HttpClient();
            // TryAddWithoutValidation puts the token into Authorization as it is and skips header
            // format checks, so a bare token without a scheme prefix is accepted.
            _httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", token);
            // The table name decides both which collection is returned and whether folders are
            // requested at all.
            _tableName = tableName;
        }

        /// <summary>
        /// Reads every workspace, with its members, spaces and tasks (and the tasks' assignees,
        /// tags, watchers, checklists, custom fields and links), and returns the table named
        /// _tableName. Folders are read only for the Folder table.
        /// </summary>
        private DataTable ReadTable()
        {
            // Records with their own id are kept in dictionaries keyed by that id, while the link
            // records (assignees, tags, watchers and task custom fields) are kept in lists.
            var teams = new Dictionary<string, Team>();
            var members = new Dictionary<string, Clickup.Model.Member>();
            var spaces = new Dictionary<string, Space>();
            var folders = new Dictionary<string, Folder>();
            var tasks = new Dictionary<string, TaskClickup>();
            var checklists = new Dictionary<string, Checklist>();
            var items = new Dictionary<string, Item>();
            var customFields = new Dictionary<string, CustomField>();
            var optionTables = new Dictionary<string, OptionTable>();
            var linkedTasks = new Dictionary<string, LinkedTask>();
            var taskAssignees = new List<TaskAssignee>();
            var tags = new List<Tag>();
            var taskWatchers = new List<TaskWatcher>();
            var taskCustomFields = new List<TaskCustomField>();

            // Each list call yields JSON text that is parsed into a JObject and then walked as
            // dynamic.
            dynamic teamList = JObject.Parse(ListTeamsAsync());
            foreach (dynamic team in teamList.teams)
            {
                ProcessTeamDataAsync(teams, team);
                foreach (dynamic member in team.members)
                    ProcessMemberDataAsync(members, team, member);

                // The team id drives the space, folder and task requests, so each of these is
                // fetched once per team.
                string teamId = team.id.ToString();
                foreach (dynamic space in JObject.Parse(ListSpacesAsync(teamId))["spaces"])
                    ProcessSpaceDataAsync(spaces, space);
                // Folders cost an extra request per team and are fetched only for the Folder
                // table; for any other table the folders dictionary stays empty.
                if (_tableName == "Folder")
                    foreach (dynamic folder in JObject.Parse(ListFoldersAsync(teamId))["folders"])
                        ProcessFolderDataAsync(folders, folder);

                // Every child collection is filled for every task whatever the requested table is,
                // because the choice among them is made only after the loops.
                foreach (dynamic task in JObject.Parse(ListTasksAsync(teamId))["tasks"])
                {
                    ProcessTaskDataAsync(tasks, team, task);
                    ProcessTaskAssigneeDataAsync(taskAssignees, task, task.assignees);
                    ProcessTagDataAsync(tags, task.tags, task);
                    // A property missing from the JSON reads as null through dynamic, so the empty
                    // JArray makes the loop run zero times instead of failing.
                    foreach (dynamic watcher in task.watchers ?? new JArray())
                        ProcessTaskWatcherDataAsync(taskWatchers, watcher, task);
                    foreach (dynamic checklist in task.checklists ?? new JArray())
                    {
                        ProcessChecklistDataAsync(checklists, checklist);
                        foreach (dynamic item in checklist.items ?? new JArray())
                            ProcessItemDataAsync(items, item, checklist);
                    }
                    foreach (dynamic field in task.custom_fields ?? new JArray())
                    {
                        ProcessCustomFieldDataAsync(customFields, field, task);
                        ProcessTaskCustomFieldDataAsync(taskCustomFields, task, field);
                        // Options are read only when a field has a type_config with options, and
                        // each option is passed along with its field.
                        if (field.type_config != null && field.type_config.options != null)
                            foreach (dynamic option in field.type_config.options)
                                ProcessOptionTableDataAsync(optionTables, option, field);
                    }
                    foreach (dynamic linkedTask in task.linked_tasks ?? new JArray())
                        ProcessLinkedTaskDataAsync(linkedTasks, linkedTask);
                }
            }

            // The default branch covers "Task" and any name not listed. For example, a table name
            // of "Projects" would return the task table.
            switch (_tableName)
            {
                case "Team": ProcessDictToDataTable(teams, _tableName); break;
                case "Member": ProcessDictToDataTable(members, _tableName); break;
                case "Space": ProcessDictToDataTable(spaces, _tableName); break;
                case "Folder": ProcessDictToDataTable(folders, _tableName); break;
                case "Checklist": ProcessDictToDataTable(checklists, _tableName); break;
                case "Item": ProcessDictToDataTable(items, _tableName); break;
                case "CustomField": ProcessDictToDataTable(customFields, _tableName); break;
                case "OptionTable": ProcessDictToDataTable(optionTables, _tableName); break;
                case "LinkedTask": ProcessDictToDataTable(linkedTasks, _tableName); break;
                case "TaskAssignee": ProcessListToDataTable(taskAssignees, _tableName); break;
                case "Tag": ProcessListToDataTable(tags, _tableName); break;
                case "TaskWatcher": ProcessListToDataTable(taskWatchers, _tableName); break;
                case "TaskCustomField": ProcessListToDataTable(taskCustomFields, _tableName); break;
                default: ProcessDictToDataTable(tasks, _tableName); break;
            }
            return _tableData;
        }

        /// <summary>The ClickUp table of the statement, read with its data source's token.</summary>
        private static DataTable GetTable(DSStatement stmCurr)
        {
            // The ClickUp token is stored in the data source's password field.
            string token = Default.dicDataSource[stmCurr.vStatement_DataSource_Key].vDataSource_Password;
            // The table name is unbracketed so that it can match the plain names in ReadTable's
            // switch.
            return new RENBELIXClickupLoad(token, DSToolkitBase.DSUnBracket(stmCurr.vStatement_DsTableName)).ReadTable();
        }

        /// <summary>
        /// The API is read whole on every run, so there is no incremental filter to add.
        /// </summary>
        public static void MountControls()
        {
        }

        /// <summary>
        /// Maps each column of the ClickUp table not yet in the DW structure with MappingColumns,
        /// by its .NET type. Errors go to MergeMessageResult.
        /// </summary>
        public static void MappingNativeColumns(ref DSStatement stmCurr)
        {
            try
            {
                // iOrder counts only the columns that get newly mapped, so the first new column is
                // given order 1.
                int iOrder = 0;
                foreach (DataColumn col in GetTable(stmCurr).Columns)
                {
                    // A column is compared in its bracketed form, so "Name" is matched as "[Name]"
                    // against the DW structure.
                    if (stmCurr.Work_LoadFinalStructureinDW.Contains(DSToolkitBase.DSBracket(col.ColumnName)))
                        continue;
                    string sType;
                    // Only the CLR type code decides the SQL type. For example, Int16 and Int32
                    // become INT, Single and Double become FLOAT, and strings or any other type
                    // become VARCHAR(MAX).
                    switch (Type.GetTypeCode(col.DataType))
                    {
                        case TypeCode.Boolean: sType = "BIT"; break;
                        case TypeCode.DateTime: sType = "DATETIME"; break;
                        case TypeCode.Int16:
                        case TypeCode.Int32: sType = "INT"; break;
                        case TypeCode.Int64: sType = "BIGINT"; break;
                        case TypeCode.Single:
                        case TypeCode.Double: sType = "FLOAT"; break;
                        case TypeCode.Decimal: sType = "DECIMAL(38,6)"; break;
                        default: sType = "VARCHAR(MAX)"; break;
                    }
                    iOrder++;
                    // The length passed is -1 for VARCHAR(MAX) and 0 otherwise. The source type
                    // name is lower-cased, so an Int32 column is passed as "int32".
                    DSCMapping.MappingColumns(ref stmCurr, iOrder, col.ColumnName, col.DataType.Name.ToLower(), sType, sType == "VARCHAR(MAX)" ? -1 : 0, 0, 0, false, 0, false);
                }
            }
            catch (Exception ex)
            {
                RefreshControl.MergeMessageResult($"[DS ERROR : 01057.{DSToolkitBase.LineNumber()},ClickUp] Failed during the table mapping {Default.DSinfo_TableName}: {ex.Message}", true);
            }
        }

        /// <summary>
        /// Copies the ClickUp table of stmCurr into Output_TableName. DSBulkCopyConfirm ends as 1
        /// after the rows were written and -1 when the read or the copy failed.
        /// </summary>
        public static void ExecuteBulkCopy(ref DSStatement stmCurr, string LocalComandResult, string Load_Name_, ref int DSBulkCopyConfirm, string Load_Definition_ColumnCID,
                                           string Load_Name_ColumnCID, string Load_Content_ColumnCID)
        {
            try
            {
                // A failed API read throws here and falls to the catch, so it also ends with
                // DSBulkCopyConfirm at -1.
                DataTable dt = GetTable(stmCurr);
                using (SqlConnection destinationConnection = new SqlConnection(MainConnector.DataWarehouse.ConnectionStrings))
                {
                    destinationConnection.Open();
                    // TableLock takes a bulk update lock on the destination for the copy; the null
                    // argument means no external transaction.
                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(destinationConnection, SqlBulkCopyOptions.TableLock, null))
                    {
                        bulkCopy.DestinationTableName = RefreshControl.Output_TableName;
                        bulkCopy.BatchSize = DSConstantArea.BulkCopyLinesBatchSize;
                        // A timeout of 0 lets the copy run with no time limit.
                        bulkCopy.BulkCopyTimeout = 0;
                        bulkCopy.WriteToServer(dt);
                    }
                }
                // The confirm flag is set to 1 only after WriteToServer returns, and the row count
                // is taken from the in-memory table.
                DSBulkCopyConfirm = 1;
                RefreshControl.DSBulkCopy_RowCount = dt.Rows.Count;
            }
            catch (Exception ex)
            {
                DSBulkCopyConfirm = -1;
                // LocalComandResult is passed by value, so the message built here reaches only
                // MergeMessageResult and not the caller.
                LocalComandResult = $"[DS ERROR ClickUp: 0312.{DSToolkitBase.LineNumber()}] {Default.DSinfo_TableName} - {ex.Message}" + DSConstantArea.gAppCstLineSkip;
                RefreshControl.MergeMessageResult(LocalComandResult, false);
            }
        }
    }
}
