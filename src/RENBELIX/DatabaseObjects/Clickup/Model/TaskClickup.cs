/*
 * Holds one task row keyed by its string Task_Key, which the join and child types in this
 * namespace point to through their own Task_Key fields. It carries name, text content,
 * description, status, priority, points and order as text, and lifecycle timestamps plus a time
 * estimate as a long. It also keeps the keys of its list, folder, space, team, project and
 * creator. Dates and numbers are nullable, so missing values map to null rather than to defaults.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EvveRo.RENBELIX.DatabaseObjects.Clickup.Model
{
    public class TaskClickup
    {
        [Key]
        public string Task_Key { get; set; }
        public string Custom_Key { get; set; }
        public string Name { get; set; }
        public string TextContent { get; set; }
        public string Description { get; set; }
        public string Status { get; set; }
        public string OrderIndex { get; set; }
        public DateTime? DateCreated { get; set; }
        public DateTime? DateUpdated { get; set; }
        public DateTime? DateClosed { get; set; }
        public DateTime? DateDone { get; set; }
        public DateTime? DueDate { get; set; }
        public DateTime? StartDate { get; set; }
        public long? TimeEstimate { get; set; }
        public bool? Archived { get; set; }
        public string Parent { get; set; }
        public string Priority { get; set; }
        public string Points { get; set; }
        public long? Space_Key { get; set; }
        public string Team_Key { get; set; }
        public string URL { get; set; }
        public string PermissionLevel { get; set; }
        public string List_Key { get; set; }
        public string Project_Key { get; set; }
        public string Folder_Key { get; set; }
        public long? Creator_Key { get; set; }
    }

}
