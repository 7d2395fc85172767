/*
 * Reads table and column definitions from a MySQL server's INFORMATION_SCHEMA into a GenericRoot.
 * One open connection is used for two phases. The first reader lists tables outside the system
 * schemas, optionally narrowed to one table, and adds them to root. That reader is closed before
 * the second phase because the connection cannot run another command while a reader is open. The
 * second phase queries the columns of each matching table, maps their types, marks primary keys
 * and builds its select statement. The UI status line and the shared cancel token are updated or
 * checked per table, and cancelling returns the root filled so far.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ds.tools.lib;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.Model;

namespace EvveRo.RENBELIX
{
    /// <summary>
    /// Static helper with no state of its own; all results go into the GenericRoot passed in.
    /// </summary>
    class RENBELIXMySqlMetaData : BaseMetaData
    {

        /// <summary>
        /// Get tables and fields from MySql
        /// </summary>
        /// <param name="root"></param>
        /// <param name="_tableName"></param>
        /// <returns></returns>
        internal static GenericRoot GetMySqlMetaData(GenericRoot root, string _tableName)
        {
            try
            {
                if (RefreshControl.IsAbortProcess())
                { return root; }

                string sql = @"SELECT TABLE_CATALOG,TABLE_SCHEMA,TABLE_NAME,TABLE_TYPE 
                                FROM INFORMATION_SCHEMA.TABLES 
                                WHERE LOWER(TABLE_SCHEMA) NOT IN ('information_schema','sys','mysql','performance_schema')";

                var sTableName = string.Empty;
                if (_tableName.Trim() != "")
                {
                    // A dotted name is matched against lower(schema).lower(table), e.g.
                    // "Sales.Orders" matches 'sales.orders'; a plain name is matched against the
                    // table name in any schema.
                    if (_tableName.Split('.').Length > 1)
                        sql += " AND CONCAT(LOWER(TABLE_SCHEMA),'.',LOWER(TABLE_NAME)) = @_tableName";
                    else
                        sql += " AND LOWER(TABLE_NAME) = @_tableName";
                }

                //new IDbConnection as MySql
                using (MySqlConnection conn = new MySqlConnection(root.ConnString))
                {
                    MySqlDataReader rdr;

                    try
                    {
                        conn.Open();
                    }
                    catch (Exception connException)
                    {
                        RefreshControl.SetMessageResult(string.Format("[DS ERROR: MySql 0404,{0}] There was an error communicating with the data source (<Alias>). Check your credentials and try again. If this error persists, contact your data base administrator.\r\n\r\n- {1}", DSToolkitBase.LineNumber(47), connException.Message), true);
                        return root;
                    }

                    MySqlCommand cmd = new MySqlCommand(sql, conn);

                    // The parameter is always bound and lower-cased, even when the SQL has no
                    // placeholder for it.
                    cmd.Parameters.Add(new MySqlParameter("@_tableName", MySqlDbType.VarChar, 400)).Value = _tableName.ToLower();
                    rdr = cmd.ExecuteReader();

                    //Load all tables
                    while (rdr.Read())
                    {
                        DsTable _table = new DsTable
                        {
                            name = rdr["TABLE_NAME"].ToString(),
                            schema = rdr["TABLE_SCHEMA"].ToString(),
                            fields = new List<DsField>()
                        };

                        // showName brackets each part, e.g. schema "sales" and table "orders" give
                        // "[sales].[orders]"; an empty schema gives "[orders]".
                        _table.showName = string.IsNullOrEmpty(_table.schema) ? $@"[{_table.name}]" : $@"[{_table.schema}].[{_table.name}]";

                        DSSocket.InsertObjectDataSouce(
                            DSInstanceControl.RunIDInstance_Old,
                            (int)DSConstantArea.DSObjectType.JBTable,
                            1, "0", "0",
                            $"Mapping table {_table.showName})",
                            DSInstanceControl.DSProcessRunID,
                            MainConnector.DataWarehouse.WritingDevicePK);

                        // When root.PK is 1, tables whose showName contains "zpelvotor" in any
                        // case are left out of root.
                        if (root.PK != 1 || (root.PK == 1 && !_table.showName.ToLower().Contains("zpelvotor")))
                            sTableName = InsertTableInRoot(root, _table);

                        if (RefreshUIDisplay.DSTskTitleInf != _table.showName)
                        {
                            RefreshUIDisplay.DSTskTitleInf = _table.showName;
                            RefreshUIDisplay.DSTskEvTbLine += DSConstantArea.gAppCstLineSkip + " " + RefreshUIDisplay.DSTskTitleInf;
                            RefreshUIDisplay.DSTskEvTbLine = "Reading information from table " + RefreshUIDisplay.DSTskTitleInf + " structures...";
                        }

                        try { Default.cancelToken.Token.ThrowIfCancellationRequested(); } catch { return root; }
                    }

                    // Closing here frees the connection for the column commands below.
                    rdr.Close();

                    RefreshUIDisplay.DSTskEvTbLine = String.Empty;

                    //Read fields from Tables
                    if (root.tables.Count > 0)
                    {
                        foreach (var kv in root.tables)
                        {
                            // Without a filter, sTableName follows each table in turn, so every
                            // table in root gets its columns read.
                            if (_tableName == String.Empty)
                                sTableName = kv.Value.showName.DSUnBracket(false);

                            // With a filter, only the table equal to the last sTableName from the
                            // first phase is processed.
                            if (sTableName == kv.Value.showName.DSUnBracket(false))
                            {
                                sql = @"SELECT distinct
                                    c.column_name,
                                    c.data_type,
                                    c.column_key,
                                    COALESCE(c.character_maximum_length,c.character_octet_length) AS MAX_LENGTH,
                                    c.numeric_precision AS `PRECISION`,
                                    c.numeric_scale AS SCALE,
                                    c.is_nullable, 
                                    c.ordinal_position
                                FROM INFORMATION_SCHEMA.COLUMNS c
                                WHERE 
	                                LOWER(c.TABLE_SCHEMA) NOT IN ('information_schema','sys','mysql','performance_schema') AND
                                    CONCAT(LOWER(TABLE_SCHEMA),'.',LOWER(TABLE_NAME)) = @tablekey";

                                MySqlCommand cmdCol = null;
                                DsTable tbl = kv.Value;
                                cmdCol = new MySqlCommand(sql, conn);
                                // The key is the unbracketed showName, compared with
                                // lower(schema).lower(table) in the query.
                                cmdCol.Parameters.Add(new MySqlParameter("@tablekey", MySqlDbType.VarChar, 400)).Value = sTableName;

                                if (RefreshUIDisplay.DSTskTitleInf != tbl.showName)
                                {
                                    RefreshUIDisplay.DSTskTitleInf = tbl.showName;
                                    RefreshUIDisplay.DSTskEvTbLine += DSConstantArea.gAppCstLineSkip + " " + RefreshUIDisplay.DSTskTitleInf;
                                    RefreshUIDisplay.DSTskEvTbLine = "Reading information from table " + RefreshUIDisplay.DSTskTitleInf + " structures...";
                                }

                                try { Default.cancelToken.Token.ThrowIfCancellationRequested(); } catch { return root; }


                                MySqlDataReader rdrCol = cmdCol.ExecuteReader();

                                string _fsize = String.Empty;
                                string _fprecision = string.Empty;
                                string _fscale = string.Empty;
                                string _fname = string.Empty;

                                // Each row is one column of the table; distinct removes rows that
                                // repeat every selected value.
                                while (rdrCol.Read())
                                {
                                    _fname = rdrCol["column_name"].ToString().Trim();
                                    _fsize = String.Empty;
                                    _fprecision = rdrCol["precision"].ToString().Trim();
                                    _fscale = rdrCol["scale"].ToString().Trim();

                                    // Size rules: varchar with max_length 50 gives "50"; decimal
                                    // with precision 10 and scale 2 gives "10,2"; int with
                                    // precision 10 and scale 0 gives "10". A precision with an
                                    // empty scale leaves the size empty. int.Parse throws on
                                    // non-numeric text, which ends the whole read in the outer
                                    // catch.
                                    if (string.IsNullOrEmpty(_fscale) && string.IsNullOrEmpty(_fprecision))
                                        _fsize = rdrCol["max_length"].ToString();
                                    else
                                        if (!string.IsNullOrEmpty(_fprecision) && _fscale == "0")
                                        _fsize = _fprecision;
                                    else
                                            if (!string.IsNullOrEmpty(_fscale) && !string.IsNullOrEmpty(_fprecision) && int.Parse(_fscale) > 0 && int.Parse(_fprecision) > 0)
                                        _fsize = _fprecision + "," + _fscale;


                                    // Object initializers run in order, so precision and scale are
                                    // read after SetTypeToDW, which may rewrite them and the size
                                    // through ref.
                                    DsField field1 = new DsField
                                    {
                                        name = Default.DSValidColumn(_fname),
                                        type = DSCMySqlLoad.SetTypeToDW(ref _fsize, ref _fprecision, ref _fscale, out bool nvar, rdrCol["data_type"].ToString().Trim()),

                                        precision = _fprecision,
                                        scale = _fscale,
                                        isPk = string.IsNullOrEmpty(rdrCol["column_key"].ToString()) ? false : rdrCol["column_key"].ToString().ToUpper() == "PRI" ? true : false
                                    };
                                    // The size is kept only when the mapped type takes a
                                    // parameter, e.g. "varchar(" keeps "50", while a type without
                                    // parentheses keeps none.
                                    field1.size = field1.type.Contains('(') ? _fsize : "";

                                    // Rebuilds the source type with its size, e.g. "varchar" and
                                    // "50" give "varchar(50)". The size is left off when the type
                                    // text already holds parentheses or GetTypeWithoutSize says
                                    // the type takes none.
                                    field1.sourceType = rdrCol["data_type"].ToString() + (_fsize != "" && !rdrCol["data_type"].ToString().Contains("(") && !DSCMapping.GetTypeWithoutSize(rdrCol["data_type"].ToString()) ? "(" + _fsize + ")" : "");

                                    // A key column replaces an existing field of the same name,
                                    // ignoring case and brackets; any other column is appended
                                    // even if the name repeats.
                                    if (field1.isPk && tbl.fields.Exists(f => f.name.DSLowerUnBracket().Equals(field1.name.DSLowerUnBracket())))
                                        tbl.fields[tbl.fields.FindIndex(f => f.name.DSLowerUnBracket().Equals(field1.name.DSLowerUnBracket()))] = field1;
                                    else
                                        tbl.fields.Add(field1);
                                }

                                rdrCol.Close();
                                // The statement is built for this table only, after all of its
                                // fields are loaded.
                                root = BuildSelectCommandLine(root, kv.Key);
                                root.tables[kv.Key].statement = root.tables[kv.Key].statement;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors after the connection opens are both logged and shown to the user; root
                // keeps whatever was added before the failure.
                Default.DSUtilLog($"[DS ERROR: ERL {DSToolkitBase.LineNumber(170)}] - {ex.Message}",
                    Default.GetExceptionInformation(ex).ToString(),
                    Default.gAppCnstETLProdNam, (int)DSLog.TypeLogRegister.DSLogE,
                    DSLog.gAppFlagDebugO_on, DSLog.bDebug_on, false, false);

                RefreshControl.SetMessageResult(string.Format("[DS ERROR: MySql 0403,{0}] General failure when reading components from the data source (<Alias>):\r\n\r\n- {1}", DSToolkitBase.LineNumber(171), ex.Message), true);
            }

            return root;
        }
    }
}
