/*
 * Maps one checklist item from dynamic JSON into an Item record and stores it in a dictionary
 * keyed by the item's id string, with the checklist supplying the checklist and task keys.
 */
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Web.UI.WebControls;
using EvveRo.RENBELIX.DatabaseObjects.Clickup.Model;

namespace EvveRo.RENBELIX.DatabaseObjects;

public partial class RENBELIXClickupLoad
{
    private void ProcessItemDataAsync(Dictionary<string, Item> data, dynamic item,
        dynamic checklist)
    {
        // An id already present is skipped, so the first record stored for an id is kept and later
        // copies are dropped.
        if (!data.ContainsKey(item.id.ToString()))
        {
            var customRecord = new Item();
            customRecord.CheckList_Key = checklist.id;
            customRecord.DateCreated = ConvertTimestampToDateTime(item.date_created);
            customRecord.Item_Key = item.id;
            customRecord.Name = item.name;
            customRecord.Orderindex = item.orderindex;
            customRecord.GroupAssignee = item.group_assignee;
            customRecord.Resolved = item.resolved;
            customRecord.Parent = item.parent;
            customRecord.Task_Key = checklist.task_id;
            // Assignee_Key is set only when assignee is a JSON object with an id; otherwise it
            // keeps its default.
            if (item.assignee != null && item.assignee is JObject)
            {
                var dataAssignee = (JObject)item.assignee;

                if (dataAssignee.ContainsKey("id"))
                {
                    customRecord.Assignee_Key = dataAssignee["id"].ToString();
                }
            }

            data.Add(item.id.ToString(), customRecord);
        }
    }
}
