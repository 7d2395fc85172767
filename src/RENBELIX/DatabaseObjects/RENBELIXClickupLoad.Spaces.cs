/*
 * Adds a Space to the dictionary for a dynamic space object the first time its id is seen, keyed
 * by the id's string form.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using EvveRo.RENBELIX.DatabaseObjects.Clickup.Model;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using System.Linq.Expressions;
using Tag = EvveRo.RENBELIX.DatabaseObjects.Clickup.Model.Tag;
using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.Configuration.Attributes;
using System.Dynamic;
namespace EvveRo.RENBELIX.DatabaseObjects
{
    public partial class RENBELIXClickupLoad
    {
        private void ProcessSpaceDataAsync(Dictionary<string, Space> data, dynamic space)
        {
            // If the id is already present, the existing entry is left as it is, so a repeated id
            // keeps the first Space.
            if (!data.ContainsKey(space.id.ToString()))
            {
                var s = new Space();
                // Because space is dynamic, this assignment is bound at runtime to Space_Key's
                // declared type.
                s.Space_Key = space.id;
                data.Add(space.id.ToString(), s);                
            }
        }
    }
}
