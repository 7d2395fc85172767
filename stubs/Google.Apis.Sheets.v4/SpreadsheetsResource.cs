// Stand-in for Google.Apis.Sheets.v4.SpreadsheetsResource (Google Sheets API v4 client):
// spreadsheets.get and spreadsheets.values.get, answered by SheetFolder from the spreadsheet files.
using Google.Apis.Services;
using Google.Apis.Sheets.v4.Data;
using Google.Apis.Util;

namespace Google.Apis.Sheets.v4
{
    public class SpreadsheetsResource
    {
        readonly IClientService service;

        public SpreadsheetsResource(IClientService service)
        {
            this.service = service;
            Values = new ValuesResource();
        }

        public virtual ValuesResource Values { get; }

        public virtual GetRequest Get(string spreadsheetId)
        {
            return new GetRequest(service, spreadsheetId);
        }

        public class GetRequest
        {
            public GetRequest(IClientService service, string spreadsheetId)
            {
                Service = service;
                SpreadsheetId = spreadsheetId;
            }

            public IClientService Service { get; }

            public virtual string SpreadsheetId { get; }

            /// <summary>
            /// The A1 ranges to return; none means every tab.
            /// </summary>
            public virtual Repeatable<string> Ranges { get; set; }

            /// <summary>
            /// True returns the cells of the ranges; otherwise only the tabs' properties.
            /// </summary>
            public virtual bool? IncludeGridData { get; set; }

            public virtual bool? PrettyPrint { get; set; }

            /// <summary>
            /// Both Execute methods here read from SheetFolder and never call the Sheets API, and
            /// Service and PrettyPrint go unused, unlike the Google client, which sends the request
            /// over HTTP.
            /// </summary>
            public Spreadsheet Execute()
            {
                return SheetFolder.Get(SpreadsheetId, Ranges, IncludeGridData == true);
            }
        }

        public class ValuesResource
        {
            public virtual GetRequest Get(string spreadsheetId, string range)
            {
                return new GetRequest(spreadsheetId, range);
            }

            public class GetRequest
            {
                public GetRequest(string spreadsheetId, string range)
                {
                    SpreadsheetId = spreadsheetId;
                    Range = range;
                }

                public virtual string SpreadsheetId { get; }

                public virtual string Range { get; }

                public ValueRange Execute()
                {
                    return SheetFolder.Values(SpreadsheetId, Range);
                }
            }
        }
    }
}
