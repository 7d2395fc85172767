/*
 * Holds a team keyed by an integer, with its name, color and avatar kept as text.
 */
using System.ComponentModel.DataAnnotations;

namespace EvveRo.RENBELIX.DatabaseObjects.Clickup.Model
{
    public class Team
    {
        [Key]
        public int Team_Key { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
        public string Avatar { get; set; }
    }

}
