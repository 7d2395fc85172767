using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.DatabaseObjects.Load;
using EvveRo.RENBELIX.Model;
using ds.tools.lib;

using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;

using DbType = System.Data.DbType;

namespace EvveRo.RENBELIX.DatabaseObjects.MetaData
{
    class DSCSQLiteMetadata : BaseMetaData
    {
		/// <summary>
		/// Fills root in place and also returns it. A null or empty _tableName reads every table
		/// and view, otherwise only the one with exactly that name. If RefreshControl reports an
		/// abort before anything starts, root comes back untouched.
		/// </summary>
		internal static GenericRoot GetSQLiteMetaData(GenericRoot root, String _tableName)
		{
            try
			{
                if (RefreshControl.IsAbortProcess())
                    return root;

                // TABLE_SCHEMA and TABLE_CATALOG are constant empty strings, so every table read
                // here gets an empty schema.
                var schemaSql = @"SELECT name as TABLE_NAME, type as TABLE_TYPE, '' as TABLE_SCHEMA, '' as TABLE_CATALOG
								  FROM SQLite_master WHERE type IN ('table','view') ";
                var nameTable = String.Empty;

                // The name is bound as a parameter rather than joined into the SQL text, so quotes
                // in a table name are matched as written.
                if (!String.IsNullOrEmpty(_tableName))
                   schemaSql += " AND name = @tablename";

                // Every backslash in the connection string is turned into a forward slash before
                // the connection is opened.
                using (var conn = new SQLiteConnection(root.ConnString.Replace("\\", "/")))
                {
                    try
                    {
                        // When opening fails, the error goes to SetMessageResult and root is
                        // returned without any tables added.
                        conn.Open();

                    }
                    catch (Exception Ex)
                    {
                        RefreshControl.SetMessageResult((string.Format("[DS ERROR: SQLite 0404,{0}] There was an error communicating with the data source (<Alias>). Check your credentials and try again. If this error persists, contact your data base administrator.\r\n\r\n- {1}", 
                            DSToolkitBase.LineNumber(37), Ex.Message)), true);
                        return root;
                    }

                    var schemaCmd = new SQLiteCommand(schemaSql, conn);
                    if (!String.IsNullOrEmpty(_tableName))
                    {
                        var param = new SQLiteParameter()
                        {
                            ParameterName = "@tablename",
                            DbType = DbType.String,
                            Value = _tableName
                        };
                        schemaCmd.Parameters.Add(param);
                    }

                    var schemaReader = schemaCmd.ExecuteReader();
                    while (schemaReader.Read())
                    {
                        var t = new DsTable()
                        {
                            name = schemaReader["TABLE_NAME"].ToString(),
                            schema = schemaReader["TABLE_SCHEMA"].ToString(),
                            fields = new List<DsField>()
                        };

                        // Because schema is always empty here, showName is just the bracketed
                        // name, e.g. table orders gives "[orders]".
                        t.showName = String.IsNullOrEmpty(t.schema) ? ("[" + t.name + "]") : ("[" + t.schema + "].[" + t.name + "]");
                                            
                        DSSocket.InsertObjectDataSouce(DSInstanceControl.RunIDInstance_Old, 5, 1, "0", "0", "Mapping table " + t.showName + ")", 
                            DSInstanceControl.DSProcessRunID, MainConnector.DataWarehouse.WritingDevicePK);

                        // This reduces to "root.PK is not 1, or the name does not contain the
                        // marker". For root.PK 2 every table is inserted, while for root.PK 1 a
                        // table whose lower-cased showName contains "zpelvotor" is skipped.
                        // nameTable is only updated when a table is inserted.
                        if (root.PK != 1 || (root.PK == 1 && !t.showName.ToLower().Contains("zpelvotor")))
                            nameTable = BaseMetaData.InsertTableInRoot(root, t);

                        // The title and progress line change only when a different table is
                        // reached, so repeated names do not redraw.
                        if (RefreshUIDisplay.DSTskTitleInf != t.showName)
                        {
                            RefreshUIDisplay.DSTskTitleInf = t.showName;
                            RefreshUIDisplay.DSTskEvTbLine = RefreshUIDisplay.DSTskEvTbLine + DSConstantArea.gAppCstLineSkip + " " + RefreshUIDisplay.DSTskTitleInf;
                            RefreshUIDisplay.DSTskEvTbLine = @"Reading information from table " + RefreshUIDisplay.DSTskTitleInf + " structures...";
                        }
                        try
                        {
                            // A requested cancellation throws here, and root is returned with the
                            // tables inserted so far and no columns read.
                            Default.cancelToken.Token.ThrowIfCancellationRequested();

                        }
                        catch (Exception)
                        {
                            return root;
                        }
                    }

                    schemaReader.Close();
                    RefreshUIDisplay.DSTskEvTbLine = string.Empty;

                    // The column pass walks every entry of root.tables, including any the root
                    // already held before this call. It reads only the entries whose unbracketed
                    // showName equals nameTable.
                    if (root.tables.Count > 0)
                    {
                        // Read columns for each table
                        foreach (var item in root.tables)
                        {
                            // With no filter, nameTable is set to the current entry itself, so
                            // every table matches. With a filter, it keeps the value
                            // InsertTableInRoot last returned and stays empty if nothing was
                            // inserted.
                            if (String.IsNullOrEmpty(_tableName))
                                nameTable = DSToolkitBase.DSUnBracket(item.Value.showName, false);

                            if (nameTable == DSToolkitBase.DSUnBracket(item.Value.showName, false))
                            {
                                schemaSql = @"SELECT  DISTINCT
											c.name as column_name,
											c.type as data_type,
											c.pk as column_key,
											c.[notnull] as is_nullable,
											c.cid as ordinal_position
										FROM SQLite_master AS t,
										    pragma_table_info(@tablekey) AS c";

                                SQLiteCommand cmd = null;
                                DsTable table = item.Value;
                                cmd = new SQLiteCommand(schemaSql, conn);

                                if (RefreshUIDisplay.DSTskTitleInf != table.showName)
                                {
                                    RefreshUIDisplay.DSTskTitleInf = table.showName;
                                    RefreshUIDisplay.DSTskEvTbLine = RefreshUIDisplay.DSTskEvTbLine + DSConstantArea.gAppCstLineSkip + " " + RefreshUIDisplay.DSTskTitleInf;
                                    RefreshUIDisplay.DSTskEvTbLine = @"Reading information from table " + RefreshUIDisplay.DSTskTitleInf + " structures...";
                                }
                                try
                                {
                                    Default.cancelToken.Token.ThrowIfCancellationRequested();

                                }
                                catch (Exception)
                                {
                                    return root;
                                }

                                var param = new SQLiteParameter()
                                {
                                    ParameterName = "@tablekey",
                                    DbType = DbType.String,
                                    Value = nameTable
                                };

                                cmd.Parameters.Add(param);
                                // The same connection serves both passes; the table list reader
                                // was closed above before these column reads start.
                                var columnReader = cmd.ExecuteReader();

                                // These are declared once per table and passed by ref to
                                // SetTypeToDW; size, precision and scale are cleared for each
                                // column.
                                string _vardscSpatialObjTyp = string.Empty, _vardscSpatialObjPnt = "", _vardscSpatialObjDim = string.Empty, _vardscSpatialObjSrid = string.Empty;
                                int _varPkOrder = 0;
                                while (columnReader.Read())
                                {
                                    // Only the type, precision and scale holders are cleared per
                                    // column, because SetTypeToDW may write into them through ref.
                                    _vardscSpatialObjDim = columnReader["column_name"].ToString().Trim();
                                    _vardscSpatialObjTyp = string.Empty;
                                    _vardscSpatialObjPnt = "";
                                    _vardscSpatialObjSrid = string.Empty;
                                    // Removing the space after commas turns "DECIMAL(10, 2)" into
                                    // "DECIMAL(10,2)", so the size split below sees a single
                                    // token.
                                    var type = columnReader["data_type"].ToString().Trim().Replace(", ", ",");

                                    var field = new DsField()
                                    {
                                        name = Default.DSValidColumn(_vardscSpatialObjDim),
                                        type = DSCSQLiteLoad.SetTypeToDW(ref _vardscSpatialObjTyp, ref _vardscSpatialObjPnt, ref _vardscSpatialObjSrid, out bool brackets, type),
                                        isPk = !string.IsNullOrEmpty(columnReader["column_key"].ToString()) && columnReader["column_key"].ToString() != "0",
                                        PkOrder = !string.IsNullOrEmpty(columnReader["column_key"].ToString()) && columnReader["column_key"].ToString() != "0" ? ++_varPkOrder : 0,
                                        sourceType = columnReader["data_type"].ToString()
                                    };

                                    // "DECIMAL(10,2)" gives size "10,2", sourceType "DECIMAL",
                                    // precision "10" and scale "2". "NUMERIC (8,3)" is split on
                                    // the space instead and gives size "8,3". "VARCHAR(50)" gives
                                    // size "50" and sets no precision or scale here.
                                    if (field.sourceType.Contains("("))
                                    {
                                        if(type.Contains(" "))
                                        {
                                            field.size = type.Split(' ')[1].Replace("(", "").Replace(")", "");
                                            field.sourceType = type.Split(' ')[0];
                                        }
                                        else
                                        {
                                            field.size = type.Split('(')[1].Replace(")", "");
                                            field.sourceType = type.Split('(')[0];
                                        }

                                        if (field.size.Contains(","))
                                        {
                                            _vardscSpatialObjPnt = field.size.Split(',')[0];
                                            _vardscSpatialObjSrid = field.size.Split(',')[1];
                                        }
                                    }
                                    else
                                        field.size = field.type.Contains("(") ? _vardscSpatialObjTyp : "";
                                
                                    // Without parentheses in the declared type, precision and
                                    // scale keep whatever SetTypeToDW wrote. With "DECIMAL(10,2)"
                                    // they become "10" and "2" from the comma split.
                                    field.precision = _vardscSpatialObjPnt;
                                    field.scale = _vardscSpatialObjSrid;

                                    // A key column whose name already exists, compared lower-cased
                                    // and unbracketed, replaces the earlier entry in place. Any
                                    // other column is appended, even if a field with that name is
                                    // already present.
                                    if (field.isPk && table.fields.Exists(f => f.name.DSLowerUnBracket().Equals(field.name.DSLowerUnBracket())))
                                        table.fields[table.fields.FindIndex(f => f.name.DSLowerUnBracket().Equals(field.name.DSLowerUnBracket()))] = field;
                                    else
                                        table.fields.Add(field);

                                    // Key columns are recorded in the table key under their
                                    // PkOrder, giving the order of the composite key.
                                    if (field.isPk)
                                        table.key.PropertyRef.Add(field.PkOrder, field.name);
                                }
                                columnReader.Close();

                                // The select statement is built only after all fields of this
                                // table are in place, since it is derived from them.
                                root = BaseMetaData.BuildSelectCommandLine(root, item.Key);
                                root.tables[item.Key].statement = root.tables[item.Key].statement;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other exception is logged with its details and reported through
                // SetMessageResult. The tables and fields gathered before the failure stay in
                // root.
                Default.DSUtilLog("[DS ERROR: ERL " + DSToolkitBase.LineNumber(189) + "] - " + ex.Message, Default.GetExceptionInformation(ex).ToString(), 
                    Default.gAppCnstETLProdNam, 39, true, DSLog.bDebug_on);
                RefreshControl.SetMessageResult((string.Format("[DS ERROR: SQLite 0403,{0}] General failure when reading components from the data source (<Alias>):\r\n\r\n- {1}",
                    DSToolkitBase.LineNumber(190), ex.Message)), true);
            }

            return root;
        }
    }
}
