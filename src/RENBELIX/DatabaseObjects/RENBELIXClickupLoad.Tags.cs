/*
 * Flattens one task's dynamic tag collection into Tag rows, appending them to the caller's list
 * and keying each row to the task's id.
 */
using EvveRo.RENBELIX.DatabaseObjects.Clickup.Model;
using System.Collections.Generic;

namespace EvveRo.RENBELIX.DatabaseObjects
{
    public partial class RENBELIXClickupLoad
    {
        private void ProcessTagDataAsync(List<Tag> data, dynamic tag, dynamic task)
        {
            // A null or empty tag collection leaves the list unchanged.
            if (tag != null && tag.Count > 0)
            {
                foreach (dynamic d in tag)
                {
                    // The tag fields use ?. so a missing value becomes null, but task.id is read
                    // without that guard.
                    Tag taggy = new Tag()
                    {
                        Name = d["name"]?.ToString(),
                        TagFg = d["tag_fg"]?.ToString(),
                        TagBg = d["tag_bg"]?.ToString(),
                        Task_Key = task.id.ToString(),
                        Member_Key = d["creator"]?.ToString()
                    };
                    data.Add(taggy);
                }
            }
        }
    }
}
