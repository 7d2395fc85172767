/*
 * Holds a custom field's type settings: an optional integer default and placeholder text, linked
 * by CustomField_Key.
 */
using System.ComponentModel.DataAnnotations;

namespace EvveRo.RENBELIX.DatabaseObjects.Clickup.Model
{
    public class TypeConfig
    {
        [Key]
        public int TypeConfig_Key { get; set; }
        public int? Default { get; set; }
        public string Placeholder { get; set; }
        public string CustomField_Key { get; set; }
    }

}
