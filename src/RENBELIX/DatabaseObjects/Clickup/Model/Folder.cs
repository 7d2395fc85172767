/*
 * Holds a folder row keyed by a long, with its name, nullable hidden and access flags and a
 * Task_Key link.
 */
using System.ComponentModel.DataAnnotations;

namespace EvveRo.RENBELIX.DatabaseObjects.Clickup.Model
{
    public class Folder
    {
        [Key]
        public long Folder_Key { get; set; }
        public string Name { get; set; }
        public bool? Hidden { get; set; }
        public bool? Access { get; set; }
        public string Task_Key { get; set; }
    }

}
