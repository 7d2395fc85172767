/*
 * Builds an in-memory map of option records, keyed by option id text, from dynamic option and
 * field objects.
 */
using EvveRo.RENBELIX.DatabaseObjects.Clickup.Model;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data.SqlClient;
using static EvveRo.RENBELIX.DatabaseObjects.RENBELIXClickupLoad;

namespace EvveRo.RENBELIX.DatabaseObjects
{
    public partial class RENBELIXClickupLoad
    {
        private void ProcessOptionTableDataAsync(Dictionary<string, OptionTable> data, dynamic option, dynamic field)
        {
            // Options already in the map are skipped, so the first record for an id is kept and
            // later duplicates change nothing.
            if (!data.ContainsKey(option.id.ToString()))
            {
                var newRecord = new OptionTable();
                newRecord.Option_Key = option.id;
                newRecord.Name = option.name;
                newRecord.Color = option.color;
                newRecord.Orderindex = option.orderindex;
                // Links the option to its field through the field's id.
                newRecord.CustomField_Key = field.id;
                var tr = newRecord;
                data.Add(option.id.ToString(), tr);
            }
        }
    }
}
