/*
 * Joins a task to a checklist, both by string keys, with an integer surrogate key for the row.
 */
using System.ComponentModel.DataAnnotations;

namespace EvveRo.RENBELIX.DatabaseObjects.Clickup.Model
{
    public class TaskCheckList
    {
        [Key]
        public int TaskCheckList_Key { get; set; }
        public string Task_Key { get; set; }
        public string CheckList_Key { get; set; }
    }

}
