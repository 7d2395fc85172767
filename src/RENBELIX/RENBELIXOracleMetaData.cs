/*
 * Reads Oracle table and view metadata into a GenericRoot and then fills the selected tables with
 * their column definitions. GetOracleMetaData first lists the owners and names of tables and views
 * outside the excluded system owners, optionally narrowed to one object, and hands each one to
 * BaseMetaData.InsertTableInRoot. It then walks root.tables on the same open connection, reads the
 * columns and primary-key positions of the matching entries, converts their types through
 * DSCOracleLoad.SetOracleTypeToDW and has BaseMetaData build the select statement. Progress text
 * goes to RefreshUIDisplay, and cancellation is checked through Default.cancelToken.
 * DecodeOracleCommand stands apart and inlines parameter values into command text.
 */
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EvveRo.RENBELIX
{
    internal class RENBELIXOracleMetaData : BaseMetaData
    {
        /// <summary>
        /// Get oracle with the structure
        /// </summary>
        /// <returns>Converntion Root (json) with the Oracle structure</returns>
        internal static GenericRoot GetOracleMetaData(GenericRoot root, string _tableName)
        {
            // Counts the tables visited in the column pass; the outer catch writes this count to
            // the log, so a failure can be tied to a position in root.tables.
            int line = 0;
            try
            {
                // An aborted process returns root untouched, before any connection is opened.
                if (RefreshControl.IsAbortProcess())
                    return root;

                var user = root.user;

                // Tables come from all_tables and views from all_views, and each part skips a
                // fixed list of system owners. The UNION returns views as rows with the same OWNER
                // and TABLE_NAME columns and drops duplicate rows.
                string qry = @"SELECT t.OWNER, t.TABLE_NAME FROM all_tables t WHERE t.OWNER NOT IN ('SYS','SYSTEM','MDSYS','CTXSYS','XDB')";
                string qry2 = " UNION SELECT v.OWNER, v.VIEW_NAME as TABLE_NAME FROM all_views v WHERE v.OWNER NOT IN ('SYS','SYSTEM','CTXSYS','GSMADMIN_INTERNAL','ORDDATA','MDSYS','OLAPSYS','LBACSYS','XDB','WMSYS','ORDSYS')";
                var sourceTableName = string.Empty;
                string[] tableObj = null;
                // A blank _tableName leaves both queries unfiltered, so every visible table and
                // view is listed and tableObj stays null. Otherwise the dot decides the filter:
                // "hr.emp" splits into two parts and is compared with OWNER.TABLE_NAME, while
                // "emp" has one part and is compared with the name alone, in any owner.
                if (_tableName.Trim().Equals(string.Empty) == false)
                {
                    tableObj = _tableName.Split('.');
                    if (tableObj.Length > 1)
                    {
                        // Both halves of the UNION get the same clause, so the filter applies to
                        // tables and views alike. A name with more than one dot, such as "a.b.c",
                        // also lands here and is compared as a whole.
                        qry += " AND UPPER(t.OWNER) ||'.'|| UPPER(t.TABLE_NAME)=:tableName";
                        qry2 += " AND UPPER(v.OWNER) ||'.'|| UPPER(v.VIEW_NAME)=:tableName";
                    }
                    else
                    {
                        qry += " AND UPPER(t.TABLE_NAME)=:schematable";
                        qry2 += " AND UPPER(v.VIEW_NAME)=:schematable";
                    }
                }
                var sqlCommand = qry + qry2;

                // The connection is disposed at the end of the using block, which also covers the
                // early returns for cancellation below.
                using (var sqlconn = new Oracle.ManagedDataAccess.Client.OracleConnection(root.ConnString))
                {
                    try
                    {
                        sqlconn.Open();
                    }
                    catch (Exception ex)
                    {
                        // A failed open is reported through RefreshControl and root is returned as
                        // it came in, without reaching the outer catch.
                        RefreshControl.SetMessageResult(
                            string.Format(
                                // Keep the 'consistent code' together with its line on the same line
                                    "[DS ERROR: Oracle 0404,{0}" + "] There was an error communicating with the data source (<Alias>). Check your credentials and try again. If this error persists, contact your data base administrator.\r\n\r\n- {1}"
                                    , DSToolkitBase.LineNumber(55).ToString(), ex.Message), true, Default.GetExceptionInformation(ex));
                        return root;
                    }

                    // BindByName makes the names given to Parameters.Add match the :tableName and
                    // :schematable placeholders by name rather than by position. Only the
                    // parameter whose placeholder was appended is added, and none is bound when
                    // tableObj is null. The value is upper-cased to match the UPPER() comparisons:
                    // the whole text for owner.name, and the single part otherwise.
                    var sqlCmd = new Oracle.ManagedDataAccess.Client.OracleCommand(sqlCommand, sqlconn) { BindByName = true };
                    if (tableObj != null)
                    {
                        if (tableObj.Length > 1)
                            sqlCmd.Parameters.Add("tableName", Oracle.ManagedDataAccess.Client.OracleDbType.Varchar2).Value = _tableName.ToUpper();
                        else
                            sqlCmd.Parameters.Add("schematable", Oracle.ManagedDataAccess.Client.OracleDbType.Varchar2).Value = tableObj[0].ToUpper();
                    }

                    var dataReader = sqlCmd.ExecuteReader();
                    while (dataReader.Read())
                    {
                        // Each row becomes a DsTable with an empty field list; its columns are
                        // filled in only by the second pass.
                        var newTable = new DsTable
                        {
                            name = dataReader["TABLE_NAME"].ToString(),
                            schema = dataReader["OWNER"].ToString(),
                            fields = new List<DsField>()

                        };
                        // showName brackets each part, so owner HR and name EMP give "[HR].[EMP]",
                        // and an empty owner gives just "[EMP]".
                        newTable.showName = string.IsNullOrEmpty(newTable.schema) ? "[" + newTable.name + "]" : "[" + newTable.schema + "].[" + newTable.name + "]";
                        // When root.PK is 1, objects whose name contains "zpelvotor" are not added
                        // to root.
                        if (root.PK != 1 || (root.PK == 1 && !newTable.showName.ToLower().Contains("zpelvotor")))
                            sourceTableName = BaseMetaData.InsertTableInRoot(root, newTable);

                        try
                        {
                            // Cancellation is polled once per listed object. A cancelled run
                            // returns root, and the tables inserted so far have no columns yet.
                            Default.cancelToken.Token.ThrowIfCancellationRequested();
                        }
                        catch (Exception)
                        {
                            return root;
                        }
                        
                    }
                    // The list reader is closed and the event line cleared before the per-table
                    // column commands run on sqlconn.
                    dataReader.Close();
                    RefreshUIDisplay.DSTskEvTbLine = string.Empty;
                    // The column pass walks every entry in root.tables, including any entries that
                    // were in root before this call, and processes those whose unbracketed
                    // showName equals sourceTableName.
                    if (root.tables.Count > 0)
                    {
                        foreach (var table in root.tables)
                        {
                            line = line + 1;
                            // With no filter, sourceTableName is set to the current entry's own
                            // name, so the equality test below passes and every table gets its
                            // columns.
                            if (_tableName == string.Empty)
                                sourceTableName = DSToolkitBase.DSUnBracket(table.Value.showName);
                            if (sourceTableName == DSToolkitBase.DSUnBracket(table.Value.showName))
                            {
                                // Lists the visible columns of one owner.table key with their
                                // Oracle type, length, precision, scale and nullability. The two
                                // left joins add the column's name and position in the primary-key
                                // constraint when it belongs to that key, and leave PK null
                                // otherwise. :tablekey appears twice, and with BindByName both
                                // uses take the one parameter added below.
                                sqlCommand = @"SELECT  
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
                                if (_tableName.Trim().Equals(string.Empty) == false)
                                {
                                    if (tableObj.Length > 1)
                                    {
                                        qry += " AND UPPER(t.OWNER) ||'.'|| UPPER(t.TABLE_NAME)=:tableName";
                                    }
                                    else
                                    {
                                        qry += " AND UPPER(t.TABLE_NAME)=:schematable";
                                    }
                                }

                                Oracle.ManagedDataAccess.Client.OracleCommand columnCmd = null;
                                var tableN = table.Value;

                                columnCmd = new Oracle.ManagedDataAccess.Client.OracleCommand(sqlCommand, sqlconn) { BindByName = true };
                                // The key is the upper-cased sourceTableName, which matches the
                                // UPPER(OWNER)||'.'||UPPER(TABLE_NAME) expressions in the query.
                                columnCmd.Parameters.Add("tablekey", Oracle.ManagedDataAccess.Client.OracleDbType.Varchar2).Value = sourceTableName.ToUpper();
                                if (RefreshUIDisplay.DSTskTitleInf != tableN.showName)
                                {
                                    RefreshUIDisplay.DSTskTitleInf = tableN.showName;
                                    RefreshUIDisplay.DSTskEvTbLine = RefreshUIDisplay.DSTskEvTbLine + DSConstantArea.gAppCstLineSkip + " " + RefreshUIDisplay.DSTskTitleInf;
                                    RefreshUIDisplay.DSTskEvTbLine = "Reading information from table " + RefreshUIDisplay.DSTskTitleInf + " structures...";
                                }

                                // A second cancellation check runs before each column query, so a
                                // cancelled run can leave earlier tables filled and later ones
                                // empty.
                                try
                                {
                                    Default.cancelToken.Token.ThrowIfCancellationRequested();
                                }
                                catch (Exception)
                                {
                                    return root;
                                }
                                
                                Oracle.ManagedDataAccess.Client.OracleDataReader dataReaderTb = columnCmd.ExecuteReader();
                                string columnMaxLen = string.Empty;
                                var columnPrecision = "";
                                string columnScale = string.Empty;
                                var ordinalPosition = string.Empty;
                                while (dataReaderTb.Read())
                                {
                                    // ordinalPosition holds the column name, which becomes the
                                    // field name after Default.DSValidColumn.
                                    ordinalPosition = dataReaderTb["column_name"].ToString();
                                    DSCMapping.GetTypeWithoutSize(dataReaderTb["data_type"].ToString());

                                    // Null precision and scale are read as "0", and the branches
                                    // below then choose the size text. VARCHAR2 with DATA_LENGTH
                                    // 50 and no precision gives "50", NUMBER(10,0) gives "10", and
                                    // NUMBER(12,2) gives "12,2".
                                    columnPrecision = !string.IsNullOrEmpty(dataReaderTb["precision"].ToString()) ? dataReaderTb["precision"].ToString() : "0";
                                    columnScale = !string.IsNullOrEmpty(dataReaderTb["scale"].ToString()) ? dataReaderTb["scale"].ToString() : "0";
                                    if (columnScale == "0" && columnPrecision == "0")
                                    {
                                        columnMaxLen = !string.IsNullOrEmpty(dataReaderTb["max_length"].ToString()) ? dataReaderTb["max_length"].ToString() : "0";
                                    }
                                    else if (!string.IsNullOrEmpty(columnPrecision) && columnScale == "0")
                                    {
                                        columnMaxLen = columnPrecision;
                                    }
                                    else if (!string.IsNullOrEmpty(columnScale) && !string.IsNullOrEmpty(columnPrecision) && int.Parse(columnScale) > 0 && int.Parse(columnPrecision) > 0)
                                    {
                                        columnMaxLen = columnPrecision + "," + columnScale;
                                    }
                                    // The initializer runs in written order, so SetOracleTypeToDW
                                    // may change columnMaxLen, columnPrecision and columnScale
                                    // through its ref arguments before precision and scale are
                                    // stored. A null or "Y" nullable value marks the field
                                    // nullable, and a non-null PK column marks it as a key, with
                                    // PkOrder taken from its constraint position.
                                    var newColumn = new DsField
                                    {
                                        name = Default.DSValidColumn(ordinalPosition),
                                        type = DSCOracleLoad.SetOracleTypeToDW(ref columnMaxLen, ref columnPrecision, ref columnScale, out var isDefault,
                                            dataReaderTb["data_type"].ToString().Trim()),
                                        isDefault = isDefault,
                                        precision = columnPrecision,
                                        scale = columnScale,
                                        isNull = string.IsNullOrEmpty(dataReaderTb["nullable"].ToString()) || dataReaderTb["nullable"].ToString().ToUpper().Equals("Y"),
                                        isPk = !string.IsNullOrEmpty(dataReaderTb["PK"].ToString()),
                                        PkOrder = !string.IsNullOrEmpty(dataReaderTb["PK"].ToString()) ? int.Parse(dataReaderTb["position"].ToString()) : 0
                                    };
                                    // size takes the derived length when the mapped type contains
                                    // a parenthesis, otherwise the mapped type text itself, and
                                    // "0" when that text is empty.
                                    newColumn.size = newColumn.type.Contains('(') ? columnMaxLen : !string.IsNullOrEmpty(newColumn.type) ? newColumn.type : "0";
                                    // sourceType keeps the original Oracle type with the length
                                    // appended, so "NUMBER" with "12,2" gives "NUMBER(12,2)".
                                    newColumn.sourceType = dataReaderTb["data_type"].ToString().Trim() + (columnMaxLen != "" ? "(" + columnMaxLen + ")" : "");                                        
                                    // A key column whose name already exists in the field list,
                                    // compared after DSLowerUnBracket, replaces that entry so the
                                    // key information is kept. Any other column is appended, even
                                    // when its name repeats.
                                    if (newColumn.isPk && tableN.fields.Exists(f => (DSToolkitBase.DSLowerUnBracket(f.name)).Equals(DSToolkitBase.DSLowerUnBracket(newColumn.name))))
                                    {  
                                        tableN.fields[tableN.fields.FindIndex(f => (DSToolkitBase.DSLowerUnBracket(f.name)).Equals(DSToolkitBase.DSLowerUnBracket(newColumn.name)))] = newColumn;
                                    }
                                    else
                                    {
                                        tableN.fields.Add(newColumn);
                                    }
                                }

                                dataReaderTb.Close();
                                // Once the columns are in place,
                                // BaseMetaData.BuildSelectCommandLine receives root and this
                                // entry's key, and its result replaces root.
                                root = BaseMetaData.BuildSelectCommandLine(root, table.Key);
                                root.tables[table.Key].statement = root.tables[table.Key].statement;
                                // When _tableName matches this entry's showName after
                                // unbracketing, the loop stops after the requested object instead
                                // of scanning the remaining entries.
                                if (DSToolkitBase.DSUnBracket(_tableName) == DSToolkitBase.DSUnBracket(table.Value.showName))
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception not caught earlier ends up here. It is logged together with the
                // table counter and reported to the user, and root is returned with whatever was
                // loaded before the failure.
                Default.DSUtilLog(
                            string.Format(
                            // Keep the 'consistent code' together with its line on the same line
                            "[DS ERROR: ERL {0}] - {1} {2}"
                            , DSToolkitBase.LineNumber(213).ToString(), ex.Message, line.ToString()), Default.GetExceptionInformation(ex));

                RefreshControl.SetMessageResult(
                    string.Format(
                        // Keep the 'consistent code' together with its line on the same line
                                "[DS ERROR: Oracle 0403,{0}" + "] General failure when reading components from the data source (<Alias>):\r\n\r\n- {1}"
                                , DSToolkitBase.LineNumber(214), ex.Message), true, Default.GetExceptionInformation(ex));
            }
            return root;
        }

        /// <summary>
        /// Builds a readable command text by replacing each parameter name in S_SqlCommand with its
        /// value, and returns the text unchanged when paramCollection is null. Parameters are taken
        /// last to first, so when a later name starts with an earlier one, such as p10 added after
        /// p1, the longer name is replaced first. Replace changes every occurrence of the name.
        /// </summary>
        public static string DecodeOracleCommand(string S_SqlCommand, Oracle.ManagedDataAccess.Client.OracleParameter[] paramCollection)
        {
            if (paramCollection != null)
            {
                foreach (var param in Enumerable.Reverse(paramCollection))
                {
                    try
                    {
                        // A null value becomes the literal NULL. Otherwise the DbType name decides
                        // quoting: DbType.String with value HR.EMP becomes 'HR.EMP', while
                        // DbType.Int32 with 5 is written as 5.
                        if (param.Value == null)
                        {
                            S_SqlCommand = S_SqlCommand.Replace(param.ParameterName, "NULL");
                            continue;
                        }
                        var type = param.DbType.ToString();
                        S_SqlCommand = S_SqlCommand.Replace(param.ParameterName,
                            type.Contains("String") ||
                            type.Contains("Text") ||
                            type.Contains("Char") ||
                            type.Contains("Date")
                            ? $"'{param.Value}'"
                            : $"{ param.Value }");
                    }
                    catch (Exception)
                    {
                        // If reading the value or the type throws, the name is replaced with null
                        // and the loop moves on to the next parameter.
                        S_SqlCommand = S_SqlCommand.Replace(param.ParameterName, "null");
                    }
                }
            }

            return S_SqlCommand;
        }
    }
}
