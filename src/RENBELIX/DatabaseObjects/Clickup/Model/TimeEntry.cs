/*
 * Holds one time entry keyed by a long, tied to a member and a task, with a billing flag,
 * description, source and timestamps. Duration is typed as a DateTime, not a span. IsLocked is the
 * only field besides the key that cannot hold null.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EvveRo.RENBELIX.DatabaseObjects.Clickup.Model
{
    public class TimeEntry
    {
        [Key]
        public long TimeEntry_Key { get; set; }
        public long? Wid { get; set; }
        public bool? Billable { get; set; }
        public string Description { get; set; }
        public string Source { get; set; }
        public DateTime? At { get; set; }
        public long? Member_Key { get; set; }
        public string Task_Key { get; set; }
        public DateTime? Duration { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string CustomType { get; set; }
        public bool IsLocked { get; set; }
        public string ApprovalId { get; set; }
    }

}
