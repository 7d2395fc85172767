// Stand-in for Google.Apis.Sheets.v4.SheetsService (Google Sheets API v4 client). It is built from
// the real BaseClientService.Initializer (package Google.Apis), so the credential and application
// name go where they would, but its requests read the spreadsheets kept as files (SheetFolder.cs)
// instead of calling Google.
using System.Collections.Generic;
using Google.Apis.Services;

namespace Google.Apis.Sheets.v4
{
    public class SheetsService : BaseClientService
    {
        public SheetsService(Initializer initializer) : base(initializer)
        {
            Spreadsheets = new SpreadsheetsResource(this);
        }

        public virtual SpreadsheetsResource Spreadsheets { get; }

        public override string Name => "sheets";

        public override string BaseUri => "https://sheets.googleapis.com/";

        public override string BasePath => "";

        public override IList<string> Features => new string[0];

        public class Scope
        {
            public const string SpreadsheetsReadonly = "https://www.googleapis.com/auth/spreadsheets.readonly";
        }
    }
}
