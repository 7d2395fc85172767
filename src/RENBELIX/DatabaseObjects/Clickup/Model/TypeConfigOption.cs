/*
 * Joins a type configuration, by its integer key, to an option by string key.
 */
using System.ComponentModel.DataAnnotations;

namespace EvveRo.RENBELIX.DatabaseObjects.Clickup.Model
{
    public class TypeConfigOption
    {
        [Key]
        public int TypeConfigOption_Key { get; set; }
        public int TypeConfig_Key { get; set; }
        public string Option_Key { get; set; }
    }

}
