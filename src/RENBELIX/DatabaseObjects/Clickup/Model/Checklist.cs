/*
 * Holds one checklist row, keyed by a string via [Key]. Task_Key ties it to a task, and it carries
 * a name, an order, nullable long Resolved and Unresolved values, and creation data.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EvveRo.RENBELIX.DatabaseObjects.Clickup.Model
{
    public class Checklist
    {
        [Key]
        public string CheckList_Key { get; set; }
        public string Task_Key { get; set; }
        public string Name { get; set; }
        public long? OrderIndex { get; set; }
        public long? Resolved { get; set; }
        public long? Unresolved { get; set; }
        public DateTime? DateCreated { get; set; }
        public long? Creator_Key { get; set; }

    }

}
