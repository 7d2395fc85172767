/*
 * Turns one dynamically typed task object into a TaskClickup record and adds it to a dictionary
 * keyed by the task's id string. Task ids already in the dictionary are skipped. The team object
 * only supplies the team key. Timestamp fields go through ConvertTimestampToDateTime.
 */
using System.Collections.Generic;
using static System.Net.WebRequestMethods;
using System.Security.Cryptography;
using System.Net;
using Newtonsoft.Json;
using System.Threading.Tasks;
using EvveRo.RENBELIX.DatabaseObjects.Clickup.Model;
using System.Data.Common;
using Newtonsoft.Json.Serialization;
using Microsoft.ApplicationInsights.DataContracts;
using EvveRo.RENBELIX.DatabaseObjects.Clickup;
using CsvHelper.Configuration.Attributes;
using Task = System.Threading.Tasks.Task;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;

namespace EvveRo.RENBELIX.DatabaseObjects

{
    public partial class RENBELIXClickupLoad
    {

        /// <summary>
        /// Runs synchronously and returns nothing; its only output is the entry it may add to the
        /// caller-owned tasks dictionary.
        /// </summary>
        private void ProcessTaskDataAsync(Dictionary<string, TaskClickup> tasks, dynamic team, dynamic task)
        {
            // The first record seen for an id wins: a later task with the same id leaves the
            // stored record unchanged.
            if (!tasks.ContainsKey(task.id.ToString()))
            {


                // Fields read via dynamic binding are resolved at run time. Values assigned
                // without ToString, such as Archived, Creator_Key, Space_Key, Status and
                // TimeEstimate, must convert to their property types when assigned.
                TaskClickup tskCk = new TaskClickup()
                {
                    Archived = task.archived,
                    Custom_Key = task.custom_id.ToString(),
                    Creator_Key = task.creator.id,
                    DateClosed = ConvertTimestampToDateTime(task.date_closed),
                    DateCreated = ConvertTimestampToDateTime(task.date_created),
                    DateDone = ConvertTimestampToDateTime(task.date_done),
                    Description = task.description.ToString(),
                    DateUpdated = ConvertTimestampToDateTime(task.date_updated),
                    DueDate = ConvertTimestampToDateTime(task.due_date),
                    Folder_Key = task.folder.id.ToString(),
                    List_Key = task.list.id.ToString(),
                    Name = task.name.ToString(),
                    OrderIndex = task.orderindex.ToString(),
                    Parent = task.parent.ToString(),
                    PermissionLevel = task.permission_level.ToString(),
                    Points = task.points.ToString(),
                    Priority = task.priority.ToString(),
                    Project_Key = task.project.id.ToString(),
                    Space_Key = task.space.id,
                    StartDate = ConvertTimestampToDateTime(task.start_date),
                    Status = task.status.status,
                    Task_Key = task.id.ToString(),
                    Team_Key = team.id.ToString(),
                    TextContent = task.text_content.ToString(),
                    TimeEstimate = task.time_estimate,
                    URL = task.url.ToString()

                };
                // The ContainsKey check above keeps this Add from throwing on a duplicate key.
                tasks.Add(task.id.ToString(), tskCk);
            }
        }

    }
}
