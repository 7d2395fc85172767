/*
 * Builds link records that pair a task's id with a checklist, watcher or tag id, reading each
 * field by name from dynamically typed task data. The property names are resolved only at run
 * time, so the compiler does not check them.
 */
using EvveRo.RENBELIX.DatabaseObjects.Clickup;
using EvveRo.RENBELIX.DatabaseObjects.Clickup.Model;
using Microsoft.Data.SqlClient;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

namespace EvveRo.RENBELIX.DatabaseObjects
{
    public partial class RENBELIXClickupLoad
    {
        #region Task Extra Data

        /// <summary>
        /// The link gets its own key from checklist.id, while checklist.checklist_id identifies the
        /// checklist it points to.
        /// </summary>
        private void ProcessTaskChecklistDataAsync(Dictionary<string, TaskCheckList> data, dynamic task, dynamic checklist)
        {
            TaskCheckList currentTaskCheckList = new TaskCheckList
            {
                TaskCheckList_Key = checklist.id,
                Task_Key = task.id,
                CheckList_Key = checklist.checklist_id
            };
        }

        /// <summary>
        /// Appends one pair per call, and the list does not check for duplicates, so repeated calls
        /// for the same watcher and task add repeated entries.
        /// </summary>
        private void ProcessTaskWatcherDataAsync(List<TaskWatcher> data, dynamic watcher, dynamic task)
        {
            TaskWatcher currentTaskWatcher = new TaskWatcher
            {
                Task_Key = task.id,
                Watcher_Key = watcher.id
            };

            data.Add(currentTaskWatcher);
        }

        /// <summary>
        /// The link is keyed by tag.id, while tag.tag_id identifies the tag itself.
        /// </summary>
        private void ProcessTaskTagDataAsync(Dictionary<string, TaskTag> data, dynamic task, dynamic tag)
        {
            TaskTag currentTaskTag = new TaskTag
            {
                TaskTag_Key = tag.id,
                Task_Key = task.id,
                Tag_Key = tag.tag_id
            };
        }

        #endregion
    }
}
