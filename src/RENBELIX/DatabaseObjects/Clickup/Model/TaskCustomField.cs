/*
 * Joins a task to a custom field, both by string keys, under an integer surrogate key.
 */
using System.ComponentModel.DataAnnotations;

namespace EvveRo.RENBELIX.DatabaseObjects.Clickup.Model
{
    public class TaskCustomField
    {
        [Key]
        public int TaskCustomField_Key { get; set; }
        public string Task_Key { get; set; }
        public string CustomField_Key { get; set; }
    }

}
