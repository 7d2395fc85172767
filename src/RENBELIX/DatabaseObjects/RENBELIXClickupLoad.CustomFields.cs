/*
 * Builds CustomField records from dynamic JSON field and task objects and collects them in a
 * dictionary keyed by the field's id string, so each id is stored once. Creation timestamps are
 * turned from Unix milliseconds into a nullable DateTime.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

using EvveRo.RENBELIX.DatabaseObjects.Clickup.Model;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Windows.Forms;

namespace EvveRo.RENBELIX.DatabaseObjects
{
    public partial class RENBELIXClickupLoad
    {
        private void ProcessCustomFieldDataAsync(
            Dictionary<string, CustomField> data,
            dynamic field,
            dynamic task
        )
        {
            // The first task that carries a given field id wins, so Task_Key records that task and
            // later duplicates are ignored.
            if (!data.ContainsKey(field.id.ToString()))
            {
                var cf = new CustomField();

                cf.CustomField_Key = field.id;
                cf.Name = field.name;
                cf.Type = field.type;
                cf.DateCreated = ConvertTimestampToDateTime(field.date_created);
                cf.HideFromGuests = field.hide_from_guests;
                cf.Required = field.required;
                cf.Task_Key = task.id;

                var a = cf;

                data.Add(field.id.ToString(), a);
            }
        }

        /// <summary>
        /// The result is the UTC clock time with Kind Unspecified, since it comes from
        /// DateTimeOffset.DateTime.
        /// </summary>
        private static DateTime? ConvertTimestampToDateTime(JValue timestampValue)
        {
            // Check if the value is null or equivalent to null
            if (timestampValue == null || timestampValue.Value == null)
            {
                return null; // Return null if the value is null
            }

            // Convert milliseconds to DateTime
            return DateTimeOffset.FromUnixTimeMilliseconds(Convert.ToInt64(timestampValue)).DateTime;
        }
    }
}
