/*
 * Holds one checklist entry keyed by a string; CheckList_Key and Task_Key tie it to its checklist
 * and task. Assignee, group assignee and parent are kept as text, and Resolved is a nullable flag.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EvveRo.RENBELIX.DatabaseObjects.Clickup.Model
{
    public class Item
    {
        [Key]
        public string Item_Key { get; set; }
        public string Name { get; set; }
        public int? Orderindex { get; set; }
        public string Assignee_Key { get; set; }                
        
        public string GroupAssignee { get; set; }
        public bool? Resolved { get; set; }
        public string Parent { get; set; }
        public DateTime? DateCreated { get; set; }
        public string CheckList_Key { get; set; }
        public string Task_Key { get; set; }
    }

}
