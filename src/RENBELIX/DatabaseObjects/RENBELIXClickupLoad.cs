using System.Collections.Generic;
using System.Dynamic;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using Newtonsoft.Json.Linq;


namespace EvveRo.RENBELIX.DatabaseObjects
{
    public partial class RENBELIXClickupLoad
    {
        /// <summary>
        /// Builds the empty container the loaders fill: one dictionary per record type, and under
        /// ListDict one list per child record type. Names must be unique within each array, because
        /// adding an existing key to the expando throws; LinkedTask may appear in both because the
        /// two arrays fill different containers.
        /// </summary>
        private dynamic InitializeDataStructure()
        {
            dynamic data = new ExpandoObject(); // Creates a dynamic object

            // List of member types for which dictionaries are needed
            var memberTypes = new string[] { "Team", "Member", "Task", "TimeEntry", "Field" , "Folder", "List", "Space", "Checklist", "CustomField", "OptionTable", "Item", "LinkedTask", "ListDict" };

            // List of member types for which lists are needed inside ListDict
            var dictionaryTypes = new string[] { "TaskAssignee", "Sharing", "TypeConfig", "Tag", "TaskChecklist", "TaskCustomField", "CustomFieldOption" , "LinkedTask", "TaskWatcher" };

            // Add dictionaries to the dynamic object
            foreach (var type in memberTypes)
            {
                ((IDictionary<string, object>)data).Add(type, new Dictionary<string, object>());
            }

            // Add lists to the ListDict entry
            foreach (var type in dictionaryTypes)
            {
                ((IDictionary<string, object>)((IDictionary<string, object>)data)["ListDict"]).Add(type, new List<ExpandoObject>());
            }

            return data;
        }

        private string ListFoldersAsync(string teamId)
        {
            var response = _httpClient.GetAsync(_url + "/team/" + teamId + "/folder").GetAwaiter().GetResult();
            var content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            response.EnsureSuccessStatusCode(); // Ensure success
            return content;
        }

        private string ListListsAsync(string teamId)
        {
            var response = _httpClient.GetAsync(_url + "/team/" + teamId + "/list").GetAwaiter().GetResult();
            var content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            response.EnsureSuccessStatusCode(); // Ensure success
            return content;
        }

        private string ListSpacesAsync(string teamId)
        {
            var response = _httpClient.GetAsync(_url + "/team/" + teamId + "/space").GetAwaiter().GetResult();
            var content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            response.EnsureSuccessStatusCode(); // Ensure success
            return content;
        }

        /// <summary>
        /// GetAwaiter().GetResult() blocks the caller until the request finishes and rethrows the
        /// original exception rather than an AggregateException.
        /// </summary>
        private string ListTeamsAsync()
        {
            var url = this._httpClient;
            var response = _httpClient.GetAsync(_url + "/team").GetAwaiter().GetResult();
            var content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            response.EnsureSuccessStatusCode(); // Ensure success
            return content;
        }
        /// <summary>
        /// Requests pages 0, 1, 2 and so on until a page reports last_page as true. Concat array
        /// handling gathers every page's tasks into one array, while single values such as
        /// last_page keep the value from the last page.
        /// </summary>
        private string ListTasksAsync(string teamId)
        {
            int page = 0;
            JObject result = new JObject(); // To accumulate all task pages
            HttpResponseMessage response;

            while (true)
            {
                // subtasks and include_closed widen the result beyond open top-level tasks.
                response = _httpClient.GetAsync($"{_url}/team/{teamId}/task?subtasks=true&include_closed=true&page={page}").GetAwaiter().GetResult();
                dynamic currentPage = JObject.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());

                // Merge the page into the result, concatenating arrays
                result.Merge(currentPage, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Concat });

                if ((bool)(currentPage.last_page == false))
                {
                    page++; // Prepare for next page fetch
                }
                else
                {
                    break; // No more pages to fetch
                }
            }

            response.EnsureSuccessStatusCode(); // Ensure success of the last request

            return result.ToString();
        }


        /// <summary>
        /// query is appended as is after the '?', so it must already be URL-encoded and carry no
        /// leading '?'.
        /// </summary>
        private string ListTimeEntriesAsync(string teamId, string query)
        {
            // Concatenate query parameters to the URL
            string url = _url + "/team/" + teamId + "/time_entries?" + query;

            // Make the HTTP GET request
            var response = _httpClient.GetAsync(url).GetAwaiter().GetResult();

            // Read the response content
            var content = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();

            // A body that is not a JSON object throws here, before the status check.
            dynamic result = JObject.Parse(content);

            // Ensure success
            response.EnsureSuccessStatusCode();

            return result.ToString();
        }
    }
}
