/*
 * Holds one list row keyed by a long, with display text, order, counts, dates, and the folder and
 * space it sits in through Folder_Id and Space_Id. Every field except the key is a string or a
 * nullable type, so absent values can be stored as null.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EvveRo.RENBELIX.DatabaseObjects.Clickup.Model
{
    public class List
    {
        [Key]
        public long List_Key { get; set; }
        public string Name { get; set; }
        public int? OrderIndex { get; set; }
        public string Content { get; set; }
        public string Status { get; set; }
        public string Priority { get; set; }
        public string Assignee { get; set; }
        public int? Task_Count { get; set; }
        public DateTime? Due_Date { get; set; }
        public DateTime? Start_Date { get; set; }
        public long? Folder_Id { get; set; }
        public long? Space_Id { get; set; }
        public bool? Archived { get; set; }
        public bool? Override_Statuses { get; set; }
        public string Permission_Level { get; set; }        
    }

}
