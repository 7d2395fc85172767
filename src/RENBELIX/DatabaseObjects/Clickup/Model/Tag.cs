/*
 * Holds a tag keyed by its Name, with foreground and background text and string links to a task
 * and a member.
 */
using System.ComponentModel.DataAnnotations;

namespace EvveRo.RENBELIX.DatabaseObjects.Clickup.Model
{
    public class Tag
    {
        [Key]
        public string Name { get; set; }
        public string TagFg { get; set; }
        public string TagBg { get; set; }
        public string Task_Key { get; set; }
        public string Member_Key { get; set; }

        public Tag()
        {
        }
    }

}
