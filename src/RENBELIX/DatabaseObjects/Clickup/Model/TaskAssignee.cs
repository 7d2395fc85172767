/*
 * Joins a task, by string key, to an assigned member, by nullable long key, under an integer
 * surrogate key.
 */
using System.ComponentModel.DataAnnotations;

namespace EvveRo.RENBELIX.DatabaseObjects.Clickup.Model
{
    public class TaskAssignee
    {
        [Key]
        public int TaskAssignee_Key { get; set; }
        public string Task_Key { get; set; }
        public long? Member_Key { get; set; }
    }

}
