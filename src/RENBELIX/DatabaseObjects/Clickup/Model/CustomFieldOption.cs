/*
 * Links a custom field to an option by their string keys, under an integer surrogate key, with an
 * optional order.
 */
using System.ComponentModel.DataAnnotations;

namespace EvveRo.RENBELIX.DatabaseObjects.Clickup.Model
{
    public class CustomFieldOption
    {
        [Key]
        public int CustomFieldOption_Key { get; set; }
        public string CustomField_Key { get; set; }
        public string Option_Key { get; set; }
        public int? Orderindex { get; set; }
    }

}
