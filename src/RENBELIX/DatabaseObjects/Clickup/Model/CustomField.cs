/*
 * Holds one custom field definition keyed by a string, with its name, type text, creation time and
 * nullable hidden and required flags. Task_Key ties it to a task.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EvveRo.RENBELIX.DatabaseObjects.Clickup.Model
{
    public class CustomField
    {
        [Key]
        public string CustomField_Key { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public DateTime? DateCreated { get; set; }
        public bool? HideFromGuests { get; set; }
        public bool? Required { get; set; }

        public string Task_Key { get; set; }

    }

}
