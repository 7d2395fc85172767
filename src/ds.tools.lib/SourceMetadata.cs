// ds.tools.lib: the maker's own library (no registry serves it), written from its callers.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using EvveRo;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.Helpers;
using EvveRo.RENBELIX.Model;
using static EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl;

namespace ds.tools.lib
{
    /// <summary>Sheets of an Excel workbook, or tables of an Access file, read through OLE DB.</summary>
    public static class DSCSpreadsheetMetadata
    {
        /// <summary>
        /// Both this and GetCsvTextMetaData go through OleDbMetadata.Read with root.ConnString; the
        /// last argument only labels the error messages and the log entry.
        /// </summary>
        public static GenericRoot GetExcelMetaData(GenericRoot root, string _tableName)
        {
            return OleDbMetadata.Read(root, _tableName, "Excel");
        }
    }

    /// <summary>Text files (CSV) of a folder, read through the OLE DB text driver.</summary>
    public static class DSCCsvTextMetadata
    {
        public static GenericRoot GetCsvTextMetaData(GenericRoot root, string _tableName)
        {
            return OleDbMetadata.Read(root, _tableName, "CSV");
        }
    }

    /// <summary>
    /// Adds each selected table of the OLE DB source to root and builds its select command, one
    /// table at a time in the order GetSchema lists them.
    /// </summary>
    internal static class OleDbMetadata
    {
        /// <summary>
        /// The tables (sheets, files) of the OLE DB source and their columns, typed for the
        /// warehouse. A blank name reads them all.
        /// </summary>
        internal static GenericRoot Read(GenericRoot root, string _tableName, string sourceName)
        {
            try
            {
                // The requested name is trimmed, passed through DSUnBracket and lower-cased; each
                // table name gets the same steps except the trim, so the match is
                // case-insensitive.
                string wanted = (_tableName ?? string.Empty).Trim().DSUnBracket().ToLower();
                using (var connection = new OleDbConnection(root.ConnString))
                {
                    // A failed Open is only reported through SetMessageResult, not logged, and
                    // root comes back unchanged.
                    try
                    {
                        connection.Open();
                    }
                    catch (Exception ex)
                    {
                        SetMessageResult($"[DS ERROR: {sourceName} 0404,{DSToolkitBase.LineNumber()}] The data source (<Alias>) could not be opened. Check the file and its location.\r\n\r\n- {ex.Message}", true);
                        return root;
                    }
                    DataTable tables = connection.GetSchema("Tables");
                    foreach (DataRow row in tables.Rows)
                    {
                        string type = row["TABLE_TYPE"].ToString();
                        // Only TABLE and VIEW rows are used; rows such as SYSTEM TABLE are
                        // skipped.
                        if (type != "TABLE" && type != "VIEW")
                            continue;
                        string name = row["TABLE_NAME"].ToString();
                        if (wanted != string.Empty && name.DSUnBracket().ToLower() != wanted)
                            continue;
                        // Cancellation is checked once per table, before its columns are read.
                        Default.cancelToken.Token.ThrowIfCancellationRequested();
                        var table = new DsTable { name = name, schema = string.Empty, showName = "[" + name + "]", fields = new List<DsField>() };
                        // The Columns restrictions are catalog, schema, table and column; giving
                        // only the table name returns that table's columns.
                        DataTable columns = connection.GetSchema("Columns", new string[] { null, null, name, null });
                        // Sorting by ORDINAL_POSITION keeps the fields in the source's column
                        // order, whatever order GetSchema returns them in.
                        foreach (DataRow column in columns.Rows.Cast<DataRow>().OrderBy(c => Convert.ToInt32(c["ORDINAL_POSITION"])))
                            table.fields.Add(ReadField(column));
                        // InsertTableInRoot returns the key the table was stored under, which
                        // BuildSelectCommandLine needs; root is reassigned because that call
                        // returns a GenericRoot.
                        string key = BaseMetaData.InsertTableInRoot(root, table);
                        root = BaseMetaData.BuildSelectCommandLine(root, key);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation escapes to the caller. Any other exception is logged and reported,
                // and the root as built so far, possibly holding some tables already, is returned.
                throw;
            }
            catch (Exception exc)
            {
                Default.DSUtilLog("[DS ERROR: ERL " + DSToolkitBase.LineNumber() + "," + sourceName + "] - " + exc.Message, Default.GetExceptionInformation(exc).ToString(), DSConstantArea.ETLExecutableName, 39, DSLog.gAppFlagDebugO_on, DSLog.bDebug_on);
                SetMessageResult($"[DS ERROR: {sourceName} 0403,{DSToolkitBase.LineNumber()}] General failure when reading components from the data source (<Alias>):\r\n\r\n- {exc.Message}", true);
            }
            return root;
        }

        /// <summary>
        /// Maps one Columns schema row to a DsField typed for SQL Server; a DBNull length,
        /// precision or scale becomes an empty string.
        /// </summary>
        private static DsField ReadField(DataRow column)
        {
            var oleDbType = (OleDbType)Convert.ToInt32(column["DATA_TYPE"]);
            string length = column["CHARACTER_MAXIMUM_LENGTH"] == DBNull.Value ? "" : column["CHARACTER_MAXIMUM_LENGTH"].ToString();
            string precision = column["NUMERIC_PRECISION"] == DBNull.Value ? "" : column["NUMERIC_PRECISION"].ToString();
            string scale = column["NUMERIC_SCALE"] == DBNull.Value ? "" : column["NUMERIC_SCALE"].ToString();
            string type;
            switch (oleDbType)
            {
                case OleDbType.Boolean: type = "bit"; break;
                case OleDbType.TinyInt:
                case OleDbType.UnsignedTinyInt: type = "tinyint"; break;
                case OleDbType.SmallInt: type = "smallint"; break;
                case OleDbType.Integer: type = "int"; break;
                case OleDbType.BigInt: type = "bigint"; break;
                case OleDbType.Single:
                case OleDbType.Double: type = "float"; break;
                case OleDbType.Currency: type = "money"; break;
                case OleDbType.Decimal:
                // Precision and scale are written as read: NUMERIC_PRECISION 18 and NUMERIC_SCALE
                // 2 give decimal(18,2).
                case OleDbType.Numeric: type = "decimal(" + precision + "," + scale + ")"; break;
                case OleDbType.Date:
                case OleDbType.DBDate:
                case OleDbType.DBTimeStamp: type = "datetime"; break;
                case OleDbType.Guid: type = "uniqueidentifier"; break;
                default:
                    int size;
                    // Any other type, text included, becomes nvarchar of its length when that is 1
                    // to 4000, else nvarchar(max). A length of 255 gives nvarchar(255), while 5000
                    // or no length gives nvarchar(max).
                    type = "nvarchar(" + (int.TryParse(length, out size) && size > 0 && size <= 4000 ? size.ToString() : "max") + ")";
                    break;
            }
            // size is the text after the first '(' without the closing ')': nvarchar(255) gives
            // "255", decimal(18,2) gives "18,2", and int gives an empty string.
            string typeSize = type.Contains('(') ? type.Substring(type.IndexOf('(') + 1).TrimEnd(')') : "";
            // sourceType is the OleDbType name plus the raw length, such as WChar(255); a DBNull
            // IS_NULLABLE counts as nullable.
            return new DsField
            {
                name = Default.DSValidColumn(column["COLUMN_NAME"].ToString()),
                type = type,
                sourceType = oleDbType.ToString() + (length == "" ? "" : "(" + length + ")"),
                size = typeSize,
                precision = precision,
                scale = scale,
                isNull = column["IS_NULLABLE"] == DBNull.Value || Convert.ToBoolean(column["IS_NULLABLE"])
            };
        }
    }

    /// <summary>Worksheets of an Excel Online workbook (share link), read through Microsoft Graph.</summary>
    public static class DSCExcelOnlineMetadata
    {
        /// <summary>Every worksheet, or the one named, becomes a table whose columns are its header row.</summary>
        public static async Task<GenericRoot> GetExcelOnlineMetaData(GenericRoot root, string _tableName)
        {
            // The Graph token provider is built from the user, server URL and refresh token of the
            // analytics settings.
            var analytics = EvveRo.RENBELIX.DatabaseObjects.Model.AnalyticsSettings.PopulateAnalytics(Default.vEntity_AnalyticsSettings_PowerBI);
            var tokenProvider = new GraphTokenProvider(analytics.AnalyticsServerUser, analytics.AnalyticsServerURL, analytics.RefreshToken);
            string wanted = (_tableName ?? string.Empty).Trim().DSUnBracket().ToLower();
            // Unlike the OLE DB reader, this has no catch: Graph, HTTP and cancellation failures
            // reach the caller as exceptions.
            using (var http = new HttpClient())
            {
                var service = new ExcelOnlineService(http, tokenProvider);
                // root.ConnString is taken as the share link and resolved to the workbook before
                // its worksheets are listed.
                var file = await service.ResolveShareLinkAsync(root.ConnString);
                foreach (var sheet in await service.ListWorksheetsAsync(file))
                {
                    // The sheet name is only lower-cased, not trimmed or passed through
                    // DSUnBracket as the requested name is.
                    if (wanted != string.Empty && sheet.Name.ToLower() != wanted)
                        continue;
                    Default.cancelToken.Token.ThrowIfCancellationRequested();
                    // Each column of the table that ToDataTable builds from the used range becomes
                    // a field. Every field is nvarchar(max), nullable, with source type text,
                    // whatever the cells hold.
                    DataTable data = ExcelOnlineService.ToDataTable(await service.ReadUsedRangeAsync(file, sheet.Id), true);
                    var table = new DsTable { name = sheet.Name, schema = string.Empty, showName = "[" + sheet.Name + "]", fields = new List<DsField>() };
                    foreach (DataColumn column in data.Columns)
                        table.fields.Add(new DsField { name = Default.DSValidColumn(column.ColumnName), type = "nvarchar(max)", sourceType = "text", size = "max", isNull = true });
                    string key = BaseMetaData.InsertTableInRoot(root, table);
                    root = BaseMetaData.BuildSelectCommandLine(root, key);
                }
            }
            return root;
        }
    }
}
