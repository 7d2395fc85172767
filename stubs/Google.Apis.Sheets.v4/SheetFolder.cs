// Part of the stand-in for Google.Apis.Sheets.v4 (Google Sheets API v4 client): the spreadsheets
// themselves. The environment variable EVVERO_GSHEETS_DIR names a folder; a spreadsheet is the
// folder in it named after its spreadsheet id, and each tab is a CSV file there, titled after the
// file's name without ".csv", the tabs in name order. Cells are given as their text, which plays
// the part of the formatted value. Ranges are A1 notation: "Tab", "Tab!A1:C50", "Tab!A1:250",
// "'My tab'!B2:D", or "A1:C50" for the first tab; tab titles match in any case. The spreadsheet's
// locale is en_US.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CsvHelper;
using CsvHelper.Configuration;
using Google.Apis.Sheets.v4.Data;

namespace Google.Apis.Sheets.v4
{
    static class SheetFolder
    {
        internal const string Setting = "EVVERO_GSHEETS_DIR";

        /// <summary>
        /// The files carry no locale; they are taken as made in Google's default one.
        /// </summary>
        const string Locale = "en_US";

        class Tab
        {
            public string Title;
            public List<string[]> Rows = new List<string[]>();
        }

        internal static Spreadsheet Get(string spreadsheetId, IEnumerable<string> ranges, bool includeGridData)
        {
            List<Tab> tabs = ReadTabs(spreadsheetId);
            var sheets = new List<Sheet>();
            if (ranges == null || !ranges.Any())
            {
                foreach (var tab in tabs)
                    sheets.Add(new Sheet { Properties = new SheetProperties { Title = tab.Title }, Data = includeGridData ? new List<GridData> { Grid(Cut(tab, "")) } : null });
            }
            else
            {
                foreach (string range in ranges)
                {
                    Tab tab = Find(tabs, range, out string cells);
                    Sheet sheet = sheets.FirstOrDefault(s => s.Properties.Title == tab.Title);
                    if (sheet == null)
                    {
                        sheet = new Sheet { Properties = new SheetProperties { Title = tab.Title } };
                        sheets.Add(sheet);
                    }
                    if (includeGridData)
                    {
                        sheet.Data = sheet.Data ?? new List<GridData>();
                        sheet.Data.Add(Grid(Cut(tab, cells)));
                    }
                }
            }
            return new Spreadsheet { Properties = new SpreadsheetProperties { Locale = Locale }, Sheets = sheets };
        }

        internal static ValueRange Values(string spreadsheetId, string range)
        {
            Tab tab = Find(ReadTabs(spreadsheetId), range, out string cells);
            List<List<string>> rows = Cut(tab, cells);
            return new ValueRange { Values = rows.Count == 0 ? null : rows.Select(r => (IList<object>)r.Cast<object>().ToList()).ToList() };
        }

        static List<Tab> ReadTabs(string spreadsheetId)
        {
            string root = Environment.GetEnvironmentVariable(Setting);
            if (string.IsNullOrEmpty(root))
                throw new GoogleApiException("Sheets", "No spreadsheet folder: " + Setting + " must name the folder that holds the spreadsheets.");
            string folder = Path.Combine(root, spreadsheetId ?? "");
            if (string.IsNullOrWhiteSpace(spreadsheetId) || !Directory.Exists(folder))
                throw new GoogleApiException("Sheets", "Requested entity was not found.");

            var tabs = new List<Tab>();
            foreach (string file in Directory.GetFiles(folder, "*.csv").OrderBy(f => f, StringComparer.Ordinal))
            {
                var tab = new Tab { Title = Path.GetFileNameWithoutExtension(file) };
                using (var reader = new StreamReader(file))
                using (var parser = new CsvParser(reader, new CsvConfiguration(CultureInfo.InvariantCulture) { IgnoreBlankLines = false }))
                {
                    while (parser.Read())
                        tab.Rows.Add(parser.Record);
                }
                tabs.Add(tab);
            }
            return tabs;
        }

        /// <summary>
        /// The tab a range names, and the cell part of the range ("" for the whole tab).
        /// </summary>
        static Tab Find(List<Tab> tabs, string range, out string cells)
        {
            string title = null;
            cells = range;
            int bang = range.LastIndexOf('!');
            if (bang >= 0)
            {
                title = range.Substring(0, bang);
                cells = range.Substring(bang + 1);
            }
            else if (tabs.Exists(t => string.Equals(t.Title, range, StringComparison.OrdinalIgnoreCase)))
            {
                title = range;
                cells = "";
            }
            if (title != null && title.Length > 1 && title.StartsWith("'") && title.EndsWith("'"))
                title = title.Substring(1, title.Length - 2).Replace("''", "'");

            // Without a tab, only cells (with a row or a ':') can name a range of the first tab.
            Tab tab = title == null ? (Regex.IsMatch(range, @"\d|:") ? tabs.FirstOrDefault() : null)
                : tabs.Find(t => string.Equals(t.Title, title, StringComparison.OrdinalIgnoreCase));
            if (tab == null)
                throw new GoogleApiException("Sheets", "Unable to parse range: " + range);
            return tab;
        }

        /// <summary>
        /// The cells of the range, one list a row, with the empty rows and cells at the end left off.
        /// </summary>
        static List<List<string>> Cut(Tab tab, string cells)
        {
            int firstRow = 1, firstColumn = 1, lastRow = int.MaxValue, lastColumn = int.MaxValue;
            if (cells != "")
            {
                string[] ends = cells.Split(':');
                Match start = Regex.Match(ends[0], @"^([A-Za-z]*)(\d*)$");
                Match end = Regex.Match(ends[ends.Length - 1], @"^([A-Za-z]*)(\d*)$");
                if (ends.Length > 2 || !start.Success || !end.Success)
                    throw new GoogleApiException("Sheets", "Unable to parse range: " + tab.Title + "!" + cells);
                if (start.Groups[1].Value != "") firstColumn = Column(start.Groups[1].Value);
                if (start.Groups[2].Value != "") firstRow = int.Parse(start.Groups[2].Value);
                if (end.Groups[1].Value != "") lastColumn = Column(end.Groups[1].Value);
                if (end.Groups[2].Value != "") lastRow = int.Parse(end.Groups[2].Value);
            }

            var rows = new List<List<string>>();
            for (int r = firstRow; r <= Math.Min(lastRow, tab.Rows.Count); r++)
            {
                string[] source = tab.Rows[r - 1];
                var row = new List<string>();
                for (int c = firstColumn; c <= Math.Min(lastColumn, source.Length); c++)
                    row.Add(source[c - 1]);
                while (row.Count > 0 && row[row.Count - 1] == "")
                    row.RemoveAt(row.Count - 1);
                rows.Add(row);
            }
            while (rows.Count > 0 && rows[rows.Count - 1].Count == 0)
                rows.RemoveAt(rows.Count - 1);
            return rows;
        }

        static int Column(string letters)
        {
            int column = 0;
            foreach (char letter in letters.ToUpperInvariant())
                column = column * 26 + (letter - 'A' + 1);
            return column;
        }

        static GridData Grid(List<List<string>> rows)
        {
            return new GridData
            {
                RowData = rows.Count == 0 ? null : rows.Select(r => new RowData
                {
                    Values = r.Count == 0 ? null : r.Select(v => new CellData { FormattedValue = v == "" ? null : v }).ToList()
                }).ToList()
            };
        }
    }
}
