// Stand-in for the data classes of Google.Apis.Sheets.v4.Data (Google Sheets API v4 client), with
// the members EvveRo reads. As in the API's answers, a cell, row or grid that holds nothing is
// null rather than empty.
using System.Collections.Generic;

namespace Google.Apis.Sheets.v4.Data
{
    public class Spreadsheet
    {
        public virtual SpreadsheetProperties Properties { get; set; }

        public virtual IList<Sheet> Sheets { get; set; }
    }

    public class SpreadsheetProperties
    {
        /// <summary>
        /// As the API gives it, e.g. "en_US".
        /// </summary>
        public virtual string Locale { get; set; }
    }

    public class Sheet
    {
        public virtual SheetProperties Properties { get; set; }

        /// <summary>
        /// One grid for each requested range of the tab; null when no cells were asked for.
        /// </summary>
        public virtual IList<GridData> Data { get; set; }
    }

    public class SheetProperties
    {
        public virtual string Title { get; set; }
    }

    public class GridData
    {
        public virtual IList<RowData> RowData { get; set; }
    }

    public class RowData
    {
        public virtual IList<CellData> Values { get; set; }
    }

    public class CellData
    {
        public virtual string FormattedValue { get; set; }
    }

    public class ValueRange
    {
        public virtual IList<IList<object>> Values { get; set; }
    }
}
