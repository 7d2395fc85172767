/*
 * Copies fields from dynamic task records into LinkedTask and TaskAssignee objects and adds them
 * to collections the caller owns and passes in.
 */
using EvveRo.RENBELIX.DatabaseObjects.Clickup.Model;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Requests;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;

namespace EvveRo.RENBELIX.DatabaseObjects
{
    public partial class RENBELIXClickupLoad
    {
        private void ProcessLinkedTaskDataAsync(Dictionary<string, LinkedTask> linkedTasks, dynamic linkedTask)
        {
            // The dictionary is keyed by the task_id string, so only the first link seen for a
            // task is kept; a second link for the same task is silently skipped.
            if (!linkedTasks.ContainsKey(linkedTask.task_id.ToString()))
            {
                LinkedTask linkedTaskItem = new LinkedTask();
                linkedTaskItem.Task_Key = linkedTask.task_id;
                linkedTaskItem.Linked_Key = linkedTask.link_id;

                linkedTasks.Add(linkedTask.task_id.ToString(), linkedTaskItem);
            }
        }

        private void ProcessTaskAssigneeDataAsync(List<TaskAssignee> data, dynamic task, dynamic assignee)
        {
            // A null or empty assignee collection adds nothing; otherwise one row is added per
            // assignee.
            if (assignee != null && (assignee != null && assignee.Count > 0))
            {
                foreach (var item in assignee)
                {
                    TaskAssignee taskAssigneeItem = new TaskAssignee();
                    // If the task has no id, the null-conditional gives a null Task_Key instead of
                    // throwing.
                    taskAssigneeItem.Task_Key = task["id"]?.ToString();
                    taskAssigneeItem.Member_Key = item["id"];

                    data.Add(taskAssigneeItem);
                }
            }
        }
    }
}
