/*
 * Joins a task key to a field key, with an integer surrogate key for the row.
 */
using System.ComponentModel.DataAnnotations;

namespace EvveRo.RENBELIX.DatabaseObjects.Clickup.Model
{
    public class SharingPublicField
    {
        [Key]
        public int SharingPublicField_Key { get; set; }
        public string Task_Key { get; set; }
        public string Field_Key { get; set; }
    }

}
