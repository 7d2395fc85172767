/*
 * Joins a task to a tag by string keys, with an integer surrogate key.
 */
using System.ComponentModel.DataAnnotations;

namespace EvveRo.RENBELIX.DatabaseObjects.Clickup.Model
{
    public class TaskTag
    {
        [Key]
        public int TaskTag_Key { get; set; }
        public string Task_Key { get; set; }
        public string Tag_Key { get; set; }
    }

}
