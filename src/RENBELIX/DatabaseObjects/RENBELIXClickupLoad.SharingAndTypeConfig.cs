/*
 * Maps dynamic JSON fragments for sharing settings and custom-field type configuration into model
 * objects, appending the sharing and type-config rows to lists the caller passes in.
 */
#region Using Directives
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using EvveRo.RENBELIX.DatabaseObjects.Clickup.Model;
#endregion

namespace EvveRo.RENBELIX.DatabaseObjects
{
    public partial class RENBELIXClickupLoad
    {
        private void ProcessSharingDataAsync(List<Clickup.Model.Sharing> data, dynamic sharing)
        {
            Clickup.Model.Sharing list = new Clickup.Model.Sharing();
            // Missing or null public and seo_optimized values default to false, so these flags get
            // a concrete boolean.
            list.PublicColumn = sharing.@public ?? false;
            list.PublicShareExpiresOn = ConvertTimestampToDateTime(sharing.public_share_expires_on);
            list.Token = sharing.token;
            list.SeoOptimized = sharing.seo_optimized ?? false;
            data.Add(list);
        }

        private void ProcessTypeConfigDataAsync(List<Clickup.Model.TypeConfig> data,
                                     dynamic config, dynamic customField)
        {
            JToken placeholder = config["default"];
            // A type-config row is added only when the config carries a default entry; otherwise
            // nothing is appended.
            if (config != null && placeholder != null)
            {
                Clickup.Model.TypeConfig list = new Clickup.Model.TypeConfig();
                list.Default = config?.@default ?? null;
                list.Placeholder = config?.placeholder;
                // CustomField_Key links the row back to the owning custom field's id.
                list.CustomField_Key = customField.id;
                data.Add(list);
            }
        }
        private void ProcessTypeConfigOptions(List<Clickup.Model.TypeConfigOption> data,
                                     dynamic typeconfig, dynamic option)
        {
            Clickup.Model.TypeConfigOption list = new Clickup.Model.TypeConfigOption();
            // The option's id and the type config's id together key the option record.
            list.TypeConfigOption_Key = option.id;
            list.TypeConfig_Key = typeconfig.id;
        }
    }
}
