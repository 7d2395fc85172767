/*
 * Turns one dynamic checklist record into a Checklist and adds it to a dictionary keyed by the
 * record's id as a string.
 */
using System.Collections.Generic;
using Microsoft.Data.SqlClient;
using EvveRo.RENBELIX.DatabaseObjects.Clickup.Model;

namespace EvveRo.RENBELIX.DatabaseObjects
{
    public partial class RENBELIXClickupLoad

    {
        private void ProcessChecklistDataAsync(Dictionary<string, Checklist> data, dynamic checklist)
        {
            // If an id is already a key, the first entry stays and later records are ignored, so
            // Add never throws on a duplicate.
            if (!data.ContainsKey(checklist.id.ToString()))
            {

                var z = new Checklist
                {
                    CheckList_Key = checklist.id,
                    DateCreated = ConvertTimestampToDateTime(checklist.date_created),
                    Name = checklist.name,
                    Task_Key = checklist.task_id,
                    OrderIndex = checklist.orderindex,
                    Resolved = checklist.resolved,
                    Unresolved = checklist.unresolved,
                    Creator_Key = checklist.creator
                };

                data.Add(checklist.id.ToString(), z);

            }
        }
    }
}
