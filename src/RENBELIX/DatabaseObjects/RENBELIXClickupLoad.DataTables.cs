using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace EvveRo.RENBELIX.DatabaseObjects
{
    public partial class RENBELIXClickupLoad
    {
        /// <summary>
        /// Scans the top-level entries in order and stops at the first entry whose key equals
        /// _tableName, so any "ListDict" entry after it is never processed.
        /// </summary>
        private void ProcessDataAsync(dynamic data)
        {
            foreach (var item in data)
            {
                if (item.Key != "ListDict")
                {
                    if (item.Key == _tableName)
                    {
                        return;
                    }
                }
                else if (item.Key == "ListDict")
                {
                    foreach (var x in item.Value)
                    {
                        _tableData = ProcessListToDataTable(x);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one column per public property of T and one row per element, then replaces
        /// _tableData. An empty list still yields a table with all the columns and no rows.
        /// </summary>
        public void ProcessListToDataTable<T>(IList<T> data, string tableName)
        {
            var table = new DataTable(tableName);
            var properties = typeof(T).GetProperties();

            foreach (var prop in properties)
            {
                var columnType = prop.PropertyType;
                // DataColumn does not accept Nullable<T> as a column type, so a property such as
                // int? becomes an int column, and its null values are stored as DBNull.
                if (columnType.IsGenericType && columnType.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    columnType = Nullable.GetUnderlyingType(columnType);
                }
                
                table.Columns.Add(prop.Name, columnType);
            }

            foreach (var item in data)
            {
                var row = table.NewRow();
                foreach (var prop in properties)
                {
                    var value = prop.GetValue(item, null);
                    row[prop.Name] = value ?? DBNull.Value;
                }
                table.Rows.Add(row);
            }

            _tableData = table;
        }

        /// <summary>
        /// Columns come from whichever non-null value appears first. Every later value must use the
        /// same keys or properties, or the row assignment throws. Both branches share columnsAdded,
        /// so mixing the two value kinds reuses the first schema. A null value gives a row with
        /// only its key and an empty value, in Key and Value columns.
        /// </summary>
        private void ProcessDictToDataTable<T>(Dictionary<string, T> item, string tableName) where T : class
        {
            var table = new DataTable(tableName);
            var columnsAdded = false;

            foreach (var kvp in item)
            {
                // Check if the value is a dictionary (list item)
                if (kvp.Value is Dictionary<string, object> dictItem)
                {
                    if (!columnsAdded)
                    {
                        foreach (var prop in dictItem)
                        {
                            // A null value in the first item gives an object column. A later value
                            // of another type is converted to the column type if possible, and
                            // otherwise the row assignment throws.
                            var dataType = prop.Value?.GetType() ?? typeof(object);
                            // Handle nullable types
                            if (dataType.IsGenericType && dataType.GetGenericTypeDefinition() == typeof(Nullable<>))
                            {
                                dataType = Nullable.GetUnderlyingType(dataType);
                            }
                            // Handle JToken types that can cause issues
                            if (dataType == typeof(JObject) || dataType == typeof(JArray) || dataType == typeof(JValue))
                            {
                                // Any JSON token column is typed as string, because the row loop
                                // below stores its ToString text. For example, a JArray value is
                                // stored as its JSON text.
                                dataType = typeof(string); // Convert complex JSON objects to string
                            }
                            table.Columns.Add(prop.Key, dataType);
                        }
                        columnsAdded = true;
                    }

                    var row = table.NewRow();
                    foreach (var prop in dictItem)
                    {
                        // Handle JToken objects by converting them to string
                        if (prop.Value is JObject || prop.Value is JArray || prop.Value is JValue)
                        {
                            row[prop.Key] = prop.Value.ToString();
                        }
                        else
                        {
                            row[prop.Key] = prop.Value ?? DBNull.Value;
                        }
                    }
                    table.Rows.Add(row);
                }
                else
                {
                    // Handle object values using reflection
                    var obj = kvp.Value;
                    // A non-null value is read through reflection on its runtime type, not on T.
                    if (obj != null)
                    {
                        var properties = obj.GetType().GetProperties();
                        if (!columnsAdded)
                        {
                            foreach (var prop in properties)
                            {
                                var dataType = prop.PropertyType;
                                // Handle nullable types and JToken types
                                if (dataType.IsGenericType && dataType.GetGenericTypeDefinition() == typeof(Nullable<>))
                                {
                                    dataType = Nullable.GetUnderlyingType(dataType);
                                }
                                // Handle JToken types
                                if (dataType == typeof(JObject) || dataType == typeof(JArray) || dataType == typeof(JValue))
                                {
                                    dataType = typeof(string);
                                }
                                (table.Columns).Add(prop.Name, dataType);
                            }
                            columnsAdded = true;
                        }

                        var row = table.NewRow();
                        foreach (var prop in properties)
                        {
                            var value = prop.GetValue(obj);
                            // Handle JToken objects by converting them to string
                            if (value is JObject || value is JArray || value is JValue)
                            {
                                row[prop.Name] = value.ToString();
                            }
                            else
                            {
                                row[prop.Name] = value ?? DBNull.Value;
                            }
                        }
                        table.Rows.Add(row);
                    }
                    else
                    {
                        // Handle null values: the key and an empty value go in Key and Value
                        // columns, added the first time a null value needs them.
                        if (!table.Columns.Contains("Key")) table.Columns.Add("Key");
                        if (!table.Columns.Contains("Value")) table.Columns.Add("Value");
                        var dr = table.NewRow();
                        dr["Key"] = kvp.Key;
                        dr["Value"] = kvp.Value?.ToString() ?? DBNull.Value.ToString();
                        table.Rows.Add(dr);
                    }
                }
            }
            _tableData = table;
        }

        private DataTable ProcessListToDataTable(dynamic item)
        {
            var table = new DataTable(item.Key);
            // The dynamic conversion fails at run time unless Value really is a
            // List<ExpandoObject>.
            List<ExpandoObject> rows = item.Value;
            var columnsAdded = false;

            // ExpandoObject implements IDictionary<string, object>, so each row's member names act
            // as column keys.
            foreach (IDictionary<string, object> row in rows)
            {
                if (!columnsAdded)
                {
                    foreach (var key in row)
                    {
                        // The column types are fixed by the first row, so a null in that row makes
                        // an object column.
                        var dataType = key.Value?.GetType() ?? typeof(object);
                        // Handle JToken types that can cause issues
                        if (dataType == typeof(JObject) || dataType == typeof(JArray) || dataType == typeof(JValue))
                        {
                            dataType = typeof(string); // Convert complex JSON objects to string
                        }
                        table.Columns.Add(key.Key, dataType);
                    }
                    columnsAdded = true;
                }

                var dr = table.NewRow();
                foreach (var key in row)
                {
                    // Handle JToken objects by converting them to string
                    if (key.Value is JObject || key.Value is JArray || key.Value is JValue)
                    {
                        dr[key.Key] = key.Value.ToString();
                    }
                    else
                    {
                        dr[key.Key] = key.Value ?? DBNull.Value;
                    }
                }
                table.Rows.Add(dr);
            }
            return table;
        }
    }
}
