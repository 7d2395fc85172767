using System;
using ds.tools.lib;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Windows.Forms;
using EvveRo.RENBELIX.DatabaseObjects.Load;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.Model;
using Microsoft.Data.SqlClient;

namespace EvveRo.RENBELIX.DatabaseObjects.MetaData
{
    /// <summary>
    /// SQLite reader of table and column meta-data, built on BaseMetaData, whose
    /// BuildSelectCommandLine finishes each table once its columns are read.
    /// </summary>
    class DSCSQLiteMetadata : BaseMetaData
    {
        /// <summary>
        /// An empty or null _tableName reads every table and view. Otherwise only the one with that
        /// exact name is read. The same root object is filled in place and returned on every path,
        /// including errors.
        /// </summary>
        internal static GenericRoot GetSQLiteMetaData(GenericRoot root, string _tableName)
        {
            try
            {
                // An abort that was requested before the start leaves root untouched.
                if (RefreshControl.IsAbortProcess()) { return root; }

                // Schema and catalog come back as empty literals, so showName below is always the
                // single-bracket form, for example "[Orders]".
                string sql = @"SELECT name as TABLE_NAME, type as TABLE_TYPE, '' as TABLE_SCHEMA, '' as TABLE_CATALOG
								 FROM SQLite_master WHERE type IN ('table','view') ";

                // Receives the name that InsertTableInRoot returns for a table it adds. The column
                // pass matches tables against this name when a filter is given.
                string tableName = string.Empty;
                if (!string.IsNullOrEmpty(_tableName))
                    sql = sql + " AND name = @tablename";

                // Backslashes in the connection string become forward slashes, so a Windows path
                // such as C:\data\a.db is given to SQLite as C:/data/a.db.
                using (SQLiteConnection sqliteCon = new SQLiteConnection(root.ConnString.Replace("\\", "/")))
                {
                    try { sqliteCon.Open(); }
                    catch (Exception ex1){
                        RefreshControl.SetMessageResult("[DS ERROR: SQLite 0404," + DSToolkitBase.LineNumber(37) + "] There was an error communicating with the data source (<Alias>). Check your credentials and try again. If this error persists, contact your data base administrator.\r\n\r\n- " + ex1.Message, true, Default.GetExceptionInformation(ex1));
                        return root;
                    }
                    SQLiteCommand cmdis = new SQLiteCommand(sql, sqliteCon);

                    if (!string.IsNullOrEmpty(_tableName))
                    {
                        SQLiteParameter par = new SQLiteParameter
                        {
                            ParameterName = "@tablename",
                            DbType = DbType.String,
                            Value = _tableName
                        };
                        cmdis.Parameters.Add(par);
                    }

                    // Each row is one table or view; views are read the same way as tables.
                    SQLiteDataReader readertbis = cmdis.ExecuteReader();

                    while (readertbis.Read())
                    {
                        DsTable table = new DsTable
                        {
                            name = readertbis["TABLE_NAME"].ToString(),
                            schema = readertbis["TABLE_SCHEMA"].ToString(),
                            fields = new List<DsField>()
                        };
                        table.showName = string.IsNullOrEmpty(table.schema) ? "[" + table.name + "]" : "[" + table.schema + "].[" + table.name + "]";

                        // Leave the system's own tables out of the meta-data returned
                        if (!(root.PK == 1 && (root.PK == 1 && table.showName.ToLower().Contains("zpelvotor"))))
                            tableName = InsertTableInRoot(root, table);

                        // Timout / Abort request.
                        if (RefreshUIDisplay.DSTskTitleInf != table.showName)
                        {
                            RefreshUIDisplay.DSTskTitleInf = table.showName;
                            RefreshUIDisplay.DSTskEvTbLine = RefreshUIDisplay.DSTskEvTbLine + DSConstantArea.gAppCstLineSkip + " " + RefreshUIDisplay.DSTskTitleInf;
                            RefreshUIDisplay.DSTskEvTbLine = $"Reading information from table {RefreshUIDisplay.DSTskTitleInf}" + " structures...";
                        }
                        // A cancellation stops the table loop and returns root with only the
                        // tables added so far, without any columns.
                        try { Default.cancelToken.Token.ThrowIfCancellationRequested(); } catch (Exception) { return root; };
                    }
                    readertbis.Close();

                    // Clears the status line before the column pass starts writing its own.
                    RefreshUIDisplay.DSTskEvTbLine = string.Empty;

                    #region [ TABLE FIELDS ] ..................................................................................
                    // With no tables found, the column pass is skipped and root is returned with
                    // no tables.
                    if (root.tables.Count > 0)
                    {
						
                        // Look for Columns
                        foreach (var tb in root.tables)
                        {
                            // A null or empty string gives every table its columns. With a filter,
                            // only the table whose name the first loop left in tableName is
                            // read.
                            if (string.IsNullOrEmpty(_tableName))
                                tableName = DSToolkitBase.DSUnBracket(tb.Value.showName);

                            if (tableName == DSToolkitBase.DSUnBracket(tb.Value.showName))
                            {
                                // SQLite_master is listed with no join condition, so every column
                                // row repeats once for each master row. DISTINCT collapses those
                                // repeats back to one row per column.
                                sql = @"SELECT  DISTINCT
												c.name as column_name,
												c.type as data_type,
												c.pk as column_key,
												c.[notnull] as is_nullable,
												c.cid as ordinal_position
											FROM SQLite_master AS t,
											    pragma_table_info(@tablekey) AS c";

                                SQLiteCommand cmdc = null;
                                DsTable vTable = tb.Value;

                                cmdc = new SQLiteCommand(sql, sqliteCon);
                                // Timout / Abort request.
                                if (RefreshUIDisplay.DSTskTitleInf != vTable.showName)
                                {
                                    RefreshUIDisplay.DSTskTitleInf = vTable.showName;
                                    RefreshUIDisplay.DSTskEvTbLine = RefreshUIDisplay.DSTskEvTbLine + DSConstantArea.gAppCstLineSkip + " " + RefreshUIDisplay.DSTskTitleInf;
                                    RefreshUIDisplay.DSTskEvTbLine = $"Reading information from table {RefreshUIDisplay.DSTskTitleInf}" + " structures...";
                                }
                                // A cancellation here returns root with columns only for the
                                // tables finished before this one.
                                try { Default.cancelToken.Token.ThrowIfCancellationRequested(); } catch (Exception) { return root; };
                                SQLiteParameter par
                                    = new SQLiteParameter
                                    {
                                        ParameterName = "@tablekey",
                                        DbType = DbType.String,
                                        Value = tableName
                                    };
                                cmdc.Parameters.Add(par);
                                SQLiteDataReader readertb = cmdc.ExecuteReader();
                                // SetTypeToDW takes them by ref, and the size parsing below may
                                // overwrite precision and scale; they are cleared for each column.
                                string length = "";
                                string precision = "";
                                string scale = "";
                                string fName = string.Empty;
                                int CountPK = 0;
                                while (readertb.Read())
                                {
                                    fName = readertb["column_name"].ToString();
                                    length = precision = scale = "";
                                    // Removing the space after a comma keeps types such as
                                    // "DECIMAL(10, 2)" in one piece. The later split on a space
                                    // then only separates a type from a spaced size, as in
                                    // "VARCHAR (50)".
                                    string columntype = readertb["data_type"].ToString().Replace(", ", ",");
                                    DsField field = new DsField
                                    {
                                        name = Default.DSValidColumn(fName),
                                        type = DSCSQLiteLoad.SetTypeToDW(ref length, ref precision, ref scale, out bool isTypeOk, columntype),

                                        isPk = string.IsNullOrEmpty(readertb["column_key"].ToString()) ? false
                                            : readertb["column_key"].ToString() != "0" ? true : false,

                                        sourceType = readertb["data_type"].ToString()
                                    };
                                    // Key columns are numbered in the order the reader returns
                                    // them: the first key column gets 1, the next 2, and other
                                    // columns get 0.
                                    field.PkOrder = field.isPk ? ++CountPK : 0;
                                    // For "VARCHAR (50)" the space branch gives size "50" and
                                    // sourceType "VARCHAR". For "DECIMAL(10,2)" the other branch
                                    // gives size "10,2" and sourceType "DECIMAL". A type without
                                    // "(" takes its size from the length that SetTypeToDW filled,
                                    // and only when the mapped type contains "(".
                                    if (field.sourceType.Contains("("))
                                    {
                                        if (columntype.Contains(" "))
                                        {
                                            field.size = columntype.Split(' ')[1].Replace("(", "").Replace(")", "");
                                            field.sourceType = columntype.Split(' ')[0];
                                        }
                                        else
                                        {
                                            field.size = columntype.Split('(')[1].Replace(")", "");
                                            field.sourceType = columntype.Split('(')[0];
                                        }

                                        // A size such as "10,2" overrides the precision and scale
                                        // from SetTypeToDW, giving 10 and 2.
                                        if (field.size.Contains(","))
                                        {
                                            precision = field.size.Split(',')[0];
                                            scale = field.size.Split(',')[1];
                                        }
                                    }
                                    else
                                        field.size = field.type.Contains('(') ? length : "";

                                    // For types without a comma size, these are the values
                                    // SetTypeToDW set for this column. They were reset at the
                                    // start of the row, so nothing carries over from the previous
                                    // column.
                                    field.precision = precision;
                                    field.scale = scale;

                                    #region Insert data fills in Node.Field 
                                    // A key column whose name already exists in the table,
                                    // compared in lower case without brackets, replaces the
                                    // existing entry instead of being added twice. Every key
                                    // column is also recorded in key.PropertyRef under its
                                    // PkOrder.
                                    if (field.isPk && vTable.fields.Exists(f => DSToolkitBase.DSLowerUnBracket(f.name)
                                              .Equals(DSToolkitBase.DSLowerUnBracket(field.name))))
                                    {
                                        vTable.fields[vTable.fields.FindIndex(f =>
                                             DSToolkitBase.DSLowerUnBracket(f.name).Equals(DSToolkitBase.DSLowerUnBracket(field.name)))] = field;
                                    }
                                    else
                                    {
                                        vTable.fields.Add(field);
                                    }
                                    if (field.isPk)
                                        vTable.key.PropertyRef.Add(field.PkOrder, field.name);
                                    #endregion
                                }
                                readertb.Close();

                                // Builds the table's statement from the fields just collected, so
                                // it must run after the column loop closes its reader.
                                root = BaseMetaData.BuildSelectCommandLine(root, tb.Key);

                                root.tables[tb.Key].statement = root.tables[tb.Key].statement;
                            }
                        }
                    }

                    #endregion
                }
            }
            catch (Exception ex)
            {
                // An exception here is both logged and shown to the user. The root returned
                // afterwards holds whatever was filled before the failure.
                Default.DSUtilLog("[DS ERROR: ERL " + DSToolkitBase.LineNumber(188) + "] - " + ex.Message, Default.GetExceptionInformation(ex),
               DSConstantArea.ETLExecutableName, LogTypes.ObjectName, DSUL_Debug: DSLog.bDebug_on);

                RefreshControl.SetMessageResult("[DS ERROR: SQLite 0403," + DSToolkitBase.LineNumber(189) + "] General failure when reading components from the data source (<Alias>):\r\n\r\n- " + ex.Message, true, Default.GetExceptionInformation(ex));
            }
            return root;
        }
    }
}
