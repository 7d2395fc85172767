/*
 * Holds one option of a custom field, keyed by its string Option_Key, with name, color, optional
 * order and the owning CustomField_Key.
 */
using System.ComponentModel.DataAnnotations;

namespace EvveRo.RENBELIX.DatabaseObjects.Clickup.Model
{
    public class OptionTable
    {
        [Key]
        public string Option_Key { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
        public int? Orderindex { get; set; }

        public string CustomField_Key { get; set; }
    }

}
