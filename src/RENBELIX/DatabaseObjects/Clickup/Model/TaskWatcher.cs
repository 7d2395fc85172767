/*
 * Joins a task, by string key, to a watcher, by nullable long key, under an integer key.
 */
using System.ComponentModel.DataAnnotations;

namespace EvveRo.RENBELIX.DatabaseObjects.Clickup.Model
{
    public class TaskWatcher
    {
        [Key]
        public int TaskWatcher_Key { get; set; }
        public string Task_Key { get; set; }
        public long? Watcher_Key { get; set; }
    }

}
