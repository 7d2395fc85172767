using System;
using System.Collections.Generic;
using System.Linq;
using Oracle.ManagedDataAccess.Client;
using EvveRo.RENBELIX.Model;
using static EvveRo.RENBELIX.DatabaseObjects.DSCMapping;
using static EvveRo.RENBELIX.DatabaseObjects.DSCOracleLoad;
using static EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl;
using static EvveRo.RENBELIX.DSSocket;
using ds.tools.lib;
using static ds.tools.lib.DSLog;
using static EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshUIDisplay;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;

namespace EvveRo.RENBELIX
{
    internal class DSCOracleMetaData : BaseMetaData
    {
        /// <summary>
        /// Fills root with Oracle tables and views and their columns. An empty or blank _tableName
        /// reads every object. "OWNER.NAME" matches owner and name, and a bare name matches that
        /// name under any owner. Every path returns root, including abort, connect failure,
        /// cancellation and errors, and errors are reported rather than thrown.
        /// </summary>
        internal static GenericRoot GetOracleMetaData(GenericRoot root, string _tableName)
        {
            // Counts tables visited in the column pass and goes into the error log to show how far
            // the pass got.
            int count = 0;
            try
            {
                if (IsAbortProcess())
                    return root;

                var object_owner = root.user;

                var tablesQuery = "SELECT t.OWNER, t.TABLE_NAME FROM all_tables t WHERE t.OWNER NOT IN ('SYS','SYSTEM','MDSYS','CTXSYS','XDB')";
                // Starts with " UNION" because it is appended to tablesQuery. UNION also drops
                // duplicate owner/name rows.
                var viewsQuery = " UNION SELECT v.OWNER, v.VIEW_NAME as TABLE_NAME FROM all_views v WHERE v.OWNER NOT IN ('SYS','SYSTEM','CTXSYS','GSMADMIN_INTERNAL','ORDDATA','MDSYS','OLAPSYS','LBACSYS','XDB','WMSYS','ORDSYS')";
                string[] vtab = null;
                string tablenameorigin = string.Empty;
                var addedKeys = new List<string>();

                if (_tableName.Trim() != "")
                {
                    vtab = _tableName.Split('.');
                    if (vtab.Length > 1)
                    {
                        tablesQuery = tablesQuery + " AND UPPER(t.OWNER) ||'.'|| UPPER(t.TABLE_NAME)=:tableName";
                        viewsQuery = viewsQuery + " AND UPPER(v.OWNER) ||'.'|| UPPER(v.VIEW_NAME)=:tableName";
                    }
                    else
                    {
                        // A bare name can match under several owners, so more than one row may
                        // come back.
                        tablesQuery = tablesQuery + " AND UPPER(t.TABLE_NAME)=:schematable";
                        viewsQuery = viewsQuery + " AND UPPER(v.VIEW_NAME)=:schematable";
                    }
                }

                var selectQuery = tablesQuery + viewsQuery;
                using (var oracleConnection = new OracleConnection(root.ConnString))
                {
                    try
                    {
                        oracleConnection.Open();
                    }
                    catch (Exception ex)
                    {
                        SetMessageResult($"[DS ERROR: Oracle 0404,{LineNumber()}] There was an error communicating with the data source (<Alias>). Check your credentials and try again. If this error persists, contact your data base administrator. /n - {ex.Message}", true);
                        return root;
                    }
                    // Only the parameter used by the filter chosen above is added.
                    var cmd1 = new OracleCommand(selectQuery, oracleConnection);
                    cmd1.BindByName = true;
                    if (vtab != null && vtab.Length > 1)
                        cmd1.Parameters.Add("tableName", OracleDbType.Varchar2).Value = _tableName.ToUpper();

                    if (vtab != null && vtab.Length == 1)
                        cmd1.Parameters.Add("schematable", OracleDbType.Varchar2).Value = vtab[0].ToUpper();

                    var reader = cmd1.ExecuteReader();
                    while (reader.Read())
                    {
                        var table = new DsTable
                        {
                            name = reader["TABLE_NAME"].ToString(),
                            schema = reader["OWNER"].ToString(),
                            fields = new List<DsField>()
                        };
                        // Gives e.g. "[HR].[EMPLOYEES]", which later comparisons see through
                        // DSUnBracket.
                        table.showName = string.IsNullOrEmpty(table.schema) ? "[" + table.name + "]" : "[" + table.schema + "].[" + table.name + "]";

                        // A progress row is written for every object read, including those skipped
                        // just below.
                        InsertObjectDataSouce(DSInstanceControl.RunIDInstance_Old, 5, 1, "0", "0", "Mapping table " + table.showName + ")", DSInstanceControl.DSProcessRunID, DataWarehouse.WritingDevicePK);
                        // When root.PK is 1, objects whose bracketed name contains "zpelvotor" in
                        // any case stay out of root.
                        if (root.PK != 1 || (root.PK == 1 && !table.showName.ToLower().Contains("zpelvotor")))
                        {
                            tablenameorigin = InsertTableInRoot(root, table);
                            addedKeys.Add(tablenameorigin);
                        }

                        try
                        {
                            // A cancel here returns the tables added so far, with no columns.
                            Default.cancelToken.Token.ThrowIfCancellationRequested();
                        }
                        catch (OperationCanceledException)
                        {
                            return root;
                        }
                    }
                    reader.Close();

                    DSTskEvTbLine = string.Empty;

                    if (root.tables.Count > 0)
                    {
                        // Walks every entry in root.tables, including entries that were there
                        // before this call.
                        foreach (var tablesroot in root.tables)
                        {
                            count++;
                            // With no filter every entry qualifies, so the key is reset to each
                            // entry's own name.
                            if (_tableName == string.Empty || addedKeys.Contains(DSUnBracket(tablesroot.Value.showName))) tablenameorigin = DSUnBracket(tablesroot.Value.showName);

                            if (tablenameorigin == DSUnBracket(tablesroot.Value.showName))
                            {
                                //Primary Key
                                selectQuery = @"SELECT  
                                    c.column_name,
                                    c.data_type,
                                    c.DATA_LENGTH AS max_length,
                                    c.DATA_PRECISION AS precision,
                                    c.DATA_SCALE AS scale,
                                    c.nullable,
                                    cc.column_name as PK,
                                    cc.position
                                FROM ALL_TAB_COLS c 
                                LEFT JOIN all_constraints i ON 
                                UPPER(i.OWNER) ||'.'|| UPPER(i.TABLE_NAME) = :tablekey AND 
                                i.CONSTRAINT_TYPE = 'P' 
                                LEFT JOIN all_cons_columns cc ON cc.constraint_name = i.constraint_name AND UPPER(c.column_name) = UPPER(cc.column_name)
                                WHERE 
	                                UPPER(c.OWNER) ||'.'|| UPPER(c.TABLE_NAME) = :tablekey AND c.HIDDEN_COLUMN = 'NO'";

                                // The query above lists visible columns. The left join fills PK
                                // and position only for primary-key columns, and other columns get
                                // null PK.
                                OracleCommand cmd2 = null;
                                var table = tablesroot.Value;
                                cmd2 = new OracleCommand(selectQuery, oracleConnection);
                                // Uppercased to match UPPER(OWNER)||'.'||UPPER(TABLE_NAME), e.g.
                                // "HR.EMPLOYEES".
                                cmd2.BindByName = true;
                                cmd2.Parameters.Add("tablekey", OracleDbType.Varchar2).Value = tablenameorigin.ToUpper();

                                if (DSTskTitleInf != table.showName)
                                {
                                    DSTskTitleInf = table.showName;
                                    DSTskEvTbLine = DSTskEvTbLine + DSConstantArea.gAppCstLineSkip + " " + DSTskTitleInf;
                                    DSTskEvTbLine = $"Reading information from table {DSTskTitleInf} structures...";
                                }

                                try
                                {
                                    // Tables finished before a cancel keep their fields and
                                    // statements.
                                    Default.cancelToken.Token.ThrowIfCancellationRequested();
                                }
                                catch (OperationCanceledException)
                                {
                                    return root;
                                }

                                var readerfields = cmd2.ExecuteReader();
                                string clen = string.Empty;
                                string cPrecision = "", cScale = string.Empty, columnNameWithSchema = string.Empty;
                                while (readerfields.Read())
                                {
                                    columnNameWithSchema = readerfields["column_name"].ToString().Trim();
                                    GetTypeWithoutSize(readerfields["data_type"].ToString());
                                    // Null precision or scale becomes "0".
                                    cPrecision = !string.IsNullOrEmpty(readerfields["precision"].ToString()) ? readerfields["precision"].ToString() : "0";
                                    cScale = !string.IsNullOrEmpty(readerfields["scale"].ToString()) ? readerfields["scale"].ToString() : "0";
                                    // NUMBER(10,2) gives clen "10,2", NUMBER(10) gives "10", and
                                    // VARCHAR2(50) (both "0") takes DATA_LENGTH, giving "50".
                                    if (cScale == "0" && cPrecision == "0")
                                    {
                                        clen = !string.IsNullOrEmpty(readerfields["max_length"].ToString()) ? readerfields["max_length"].ToString() : "0";
                                    }
                                    else if (!string.IsNullOrEmpty(cPrecision) && cScale == "0")
                                    {
                                        clen = cPrecision;
                                    }
                                    else if (!string.IsNullOrEmpty(cScale) && !string.IsNullOrEmpty(cPrecision) && int.Parse(cScale) > 0 && int.Parse(cPrecision) > 0)
                                    {
                                        clen = cPrecision + "," + cScale;
                                    }
                                    // SetOracleTypeToDW takes clen, precision and scale by ref.
                                    // Initializers run in order, so precision and scale below hold
                                    // the mapped values. Null or "Y" in nullable counts as
                                    // nullable.
                                    var field = new DsField()
                                    {
                                        name = Default.DSValidColumn(columnNameWithSchema),
                                        type = SetOracleTypeToDW(ref clen, ref cPrecision, ref cScale, out var def, readerfields["data_type"].ToString().Trim()),
                                        isDefault = def,
                                        precision = cPrecision,
                                        scale = cScale,
                                        isNull = string.IsNullOrEmpty(readerfields["nullable"].ToString()) || readerfields["nullable"].ToString().ToUpper().Equals("Y"),
                                        isPk = !string.IsNullOrEmpty(readerfields["PK"].ToString())
                                    };
                                    // Position inside the primary key, or 0 for non-key columns.
                                    field.PkOrder = field.isPk ? int.Parse(readerfields["position"].ToString()) : 0;
                                    // Takes clen when the mapped type has parentheses. Otherwise
                                    // takes the type text, or "0" when that is empty.
                                    field.size = (field.type.Contains('(')) ? clen : !string.IsNullOrEmpty(field.type) ? field.type : "0";
                                    field.sourceType = readerfields["data_type"].ToString().Trim() + (clen != "" ? "(" + clen + ")" : "");
                                    // A key row replaces an earlier field whose lowercased
                                    // unbracketed name matches. Every other row is appended.
                                    if (field.isPk && table.fields.Exists(f => DSLowerUnBracket(f.name).Equals(DSLowerUnBracket(field.name))))
                                        table.fields[table.fields.FindIndex(f => DSLowerUnBracket(f.name).Equals(DSLowerUnBracket(field.name)))] = field;
                                    else
                                        table.fields.Add(field);
                                }
                                readerfields.Close();
                                // Runs only after all fields are collected, since the statement is
                                // built from them.
                                root = BuildSelectCommandLine(root, tablesroot.Key);
                                root.tables[tablesroot.Key].statement = root.tables[tablesroot.Key].statement;

                                // Stops once the requested object is done.
                                if (DSUnBracket(_tableName) == DSUnBracket(tablesroot.Value.showName))
                                    break;
                            }
                        }
                    }

                }
            }
            catch (Exception exc)
            {
                Default.DSUtilLog($"[DS ERROR: ERL {LineNumber()}] - {exc.Message} {count}", Default.GetExceptionInformation(exc).ToString(), Default.gAppCnstETLProdNam, 39, gAppFlagDebugO_on, bDebug_on);
                // Shown to the user, and root is returned with whatever was filled before the
                // failure.
                SetMessageResult($"[DS ERROR: Oracle 0403,{LineNumber()}] General failure when reading components from the data source (<Alias>):\r\n\r\n- {exc.Message}", true);
            }
            return root;
        }
    }
}
