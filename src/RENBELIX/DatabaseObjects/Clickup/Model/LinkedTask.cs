/*
 * Pairs Linked_Key, which is the row's key, with a task key.
 */
using System.ComponentModel.DataAnnotations;

namespace EvveRo.RENBELIX.DatabaseObjects.Clickup.Model
{
    public class LinkedTask
    {
        [Key]
        public string Linked_Key { get; set; }
        public string Task_Key { get; set; }
    }

}
