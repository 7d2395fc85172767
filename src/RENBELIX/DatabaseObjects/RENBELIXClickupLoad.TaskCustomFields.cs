using EvveRo.RENBELIX.DatabaseObjects.Clickup;
using EvveRo.RENBELIX.DatabaseObjects.Clickup.Model;
using System.Collections.Generic;
using System.Dynamic;
using System.Text.Json;
using System.Threading.Tasks;

namespace EvveRo.RENBELIX.DatabaseObjects
{
    public partial class RENBELIXClickupLoad
    {

        /// <summary>
        /// Exists scans the whole list on every call, so adding n rows costs about n squared
        /// comparisons.
        /// </summary>
        private void ProcessTaskCustomFieldDataAsync(List<TaskCustomField> data, dynamic task, dynamic field)
        {
            // Check if Task Custom Field exists to prevent duplication
            if (!data.Exists(cf => cf.CustomField_Key == field.id && cf.Task_Key == task.id))
            {
                TaskCustomField c = new TaskCustomField
                {
                    TaskCustomField_Key = field.id,
                    Task_Key = task.id,
                    CustomField_Key = field.custom_field_id
                };

                data.Add(c);
            }
        }

        /// <summary>
        /// Only the first option seen for an option id is kept; a later option with the same id is
        /// skipped even if it belongs to a different field.
        /// </summary>
        private void ProcessCustomFieldOptionDataAsync(List<CustomFieldOption> data, dynamic field, dynamic option)
        {
            // Check if Custom Field Option exists to prevent duplication
            if (!data.Exists(cf => cf.CustomFieldOption_Key == option.id))
            {
                CustomFieldOption c;

                // The field and option members are bound at run time, so a missing member throws
                // when this initializer runs.
                c = new CustomFieldOption
                {
                    CustomFieldOption_Key = option.id,
                    CustomField_Key = field.id,
                    Option_Key = option.key,
                    Orderindex = option.orderindex
                };

                data.Add(c);
            }
        }
    }
}
