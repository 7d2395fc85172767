/*
 * Json.NET targets for Microsoft Graph replies, each property bound to the JSON field named in its
 * JsonProperty. The list properties start empty, so a reply that lacks the field gives an empty
 * list instead of null. ItemReference and GraphError exist only nested inside their outer reply
 * types.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EvveRo.RENBELIX.Helpers
{
    /// <summary>
    /// The parts of the Microsoft Graph answers ExcelOnlineService reads (workbook ranges,
    /// worksheets, drive items and errors), as Json.NET deserializes them.
    /// </summary>
    public class WorkbookRangeResponse
    {
        /// <summary>
        /// Graph returns range values as a row-major two-dimensional array; cells are object
        /// because a cell may hold a number, a string or a boolean.
        /// </summary>
        [JsonProperty("values")]
        public List<List<object>> Values { get; set; } = new List<List<object>>();

        /// <summary>
        /// Parallel to Values cell for cell, giving each cell's format string.
        /// </summary>
        [JsonProperty("numberFormat")]
        public List<List<object>> NumberFormat { get; set; } = new List<List<object>>();
    }

    public class WorksheetInfo
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    public class WorksheetsResponse
    {
        /// <summary>
        /// Graph wraps collections in a "value" array.
        /// </summary>
        [JsonProperty("value")]
        public List<WorksheetInfo> Value { get; set; } = new List<WorksheetInfo>();
    }

    public class DriveItemResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// parentReference.driveId names the drive that holds the item, needed with Id to address
        /// it.
        /// </summary>
        [JsonProperty("parentReference")]
        public ItemReference ParentReference { get; set; }

        public class ItemReference
        {
            [JsonProperty("driveId")]
            public string DriveId { get; set; }
        }
    }

    public class GraphErrorResponse
    {
        /// <summary>
        /// Present when Graph answers with an error body instead of the requested data.
        /// </summary>
        [JsonProperty("error")]
        public GraphError Error { get; set; }

        public class GraphError
        {
            [JsonProperty("code")]
            public string Code { get; set; }

            [JsonProperty("message")]
            public string Message { get; set; }
        }
    }
}
