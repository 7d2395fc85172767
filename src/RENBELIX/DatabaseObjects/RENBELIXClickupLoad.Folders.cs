/*
 * Adds a ClickUp folder from the API's JSON to the loader's folder dictionary, keyed by the
 * folder's id as a string. It does this only when that id is not already present.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;



namespace EvveRo.RENBELIX.DatabaseObjects
{
    public partial class RENBELIXClickupLoad
    {

        #region "Functions"

        private void ProcessFolderDataAsync(Dictionary<string, global::EvveRo.RENBELIX.DatabaseObjects.Clickup.Model.Folder> data, dynamic folder)
        {
            global::EvveRo.RENBELIX.DatabaseObjects.Clickup.Model.Folder f = default(global::EvveRo.RENBELIX.DatabaseObjects.Clickup.Model.Folder);
            // The first occurrence of an id wins, and later copies are ignored, so a folder seen
            // twice neither overwrites the first nor makes Add throw.
            if (!data.ContainsKey(folder.id.ToString()))
            {
                f = default(global::EvveRo.RENBELIX.DatabaseObjects.Clickup.Model.Folder);
                f = new global::EvveRo.RENBELIX.DatabaseObjects.Clickup.Model.Folder();
                // With dynamic, each JSON token is converted to the model property's type at run
                // time, and a token that cannot convert throws here.
                f.Folder_Key = folder.id;
                f.Name = folder.name;
                f.Hidden = folder.hidden;
                f.Access = folder.access;
                f.Task_Key = folder.task_id;
                data.Add(folder.id.ToString(), f);
            }
        }

        #endregion

    }

}
