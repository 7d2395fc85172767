/*
 * Keeps the in-memory datasource and statement dictionaries on Default up to date and turns their
 * entries into display text, connection strings and SQL Server column types. GetDataSourcesInDB
 * clears and refills Default.dicDataSource from the metadata DataSource table: it decrypts each
 * password, resolves the agent device and works out the output schema. The edit, lookup, card and
 * connection methods then read those entries. MountConnectionStrings also sets
 * Default.DSinfo_SRVNAME and Default.DSinfo_PJTNAME, and it reads Default.Mserror after the Excel
 * and CSV file checks to pick an error message. The remaining helpers are pure conversions: load
 * type names, timeout combo indexes, type mapping and name trimming.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using Microsoft.Data.SqlClient;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using static EvveRo.RENBELIX.DSDataWarehouse;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using static EvveRo.RENBELIX.DatabaseObjects.DSCMapping;
using static EvveRo.RENBELIX.DSToolkitBase;
using Connector = EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using static ds.tools.lib.DSLog;
using static ds.tools.lib.DSUtil;
using static EvveRo.RENBELIX.DatabaseObjects.LoadControl.RefreshControl;
using static EvveRo.RENBELIX.DSSocket;


namespace EvveRo.RENBELIX.Model
{
    /// <summary>
    /// Stateless helper class; all shared state lives on Default (the datasource and statement
    /// dictionaries, error text and server info fields) and in DSMetaData filter lists.
    /// </summary>
    public static class DSToolkit
    {
        /// <summary>
        /// Callback that DSDatasourceEdit hands the stored datasource entry to, so the caller can
        /// change its fields before it is written back under the same key.
        /// </summary>
        public delegate void DSDatasourceActionResult(DSDatasource dtsAux);
        /// <summary>
        /// Callback that DSStatementEdit hands the stored statement entry to, before the entry is
        /// put back into Default.dicStatement under the same id.
        /// </summary>
        public delegate void DSStatementActionResult(DSStatement stmAux);


        /// <summary>
        /// Runs the caller's edit on a datasource entry, refreshes its output schema and stores it
        /// back; when the id is absent no callback runs and a warning box is shown instead.
        /// </summary>
        public static void DSDatasourceEdit(int id, DSDatasourceActionResult action)
        {
            // Guards the indexer below, which would throw KeyNotFoundException for an id that is
            // not loaded.
            if (Default.dicDataSource.ContainsKey(id))
            {
                DSDatasource dtsAux = Default.dicDataSource[id];
                action(dtsAux);
                // The output schema comes from the schema held in the dictionary entry, trimmed,
                // with null or empty passed to DSWhatIsMySchemaName as "", so a schema set by the
                // callback counts only as far as it is visible through that entry.
                dtsAux.vDataSource_Out_Schema = DSDataWarehouse.DSWhatIsMySchemaName(Default.dicDataSource[id].vDataSource_Schema != null && !string.IsNullOrEmpty(Default.dicDataSource[id].vDataSource_Schema) ? Default.dicDataSource[id].vDataSource_Schema.ToString().Trim() : "");
                // Writes the edited entry back under the same key, so later lookups by id see the
                // changed fields and the new output schema.
                Default.dicDataSource[id] = dtsAux;
            }else
            {
                // Modal warning on the UI thread; the method returns without touching the
                // dictionary.
                MessageBox.Show("The datasource is not available in this Datasource's Entity List or it's empty.", "PelvoTor ETL Plus Toolkit", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        /// <summary>
        /// Unlike DSDatasourceEdit, this has no presence check and does nothing beyond running the
        /// callback and re-storing the entry.
        /// </summary>
        public static void DSStatementEdit(int stmId, DSStatementActionResult action)
        {
            // The indexer throws KeyNotFoundException when stmId is not loaded, before the
            // callback runs.
            DSStatement stmAux = Default.dicStatement[stmId];
            action(stmAux);
            // Removing and re-adding under the same id stores the edited entry; Add cannot collide
            // because the key was just removed.
            Default.dicStatement.Remove(stmId);
            Default.dicStatement.Add(stmId, stmAux);
        }

        /// <summary> Returns the Current Datasource entity.  </summary>
        /// <param name="dsKey">int equals to 0 ever when a Datasource key wants to be switched to the current datasource.</param>
        public static DSDatasource CurrentDataSourceDW(int dsKey = 0)
        {
            // A positive key bypasses the current-key logic and reads the dictionary directly, so
            // an unknown key throws KeyNotFoundException instead of returning null.
            if ( dsKey > 0 )
            {
                return Default.dicDataSource[dsKey];
            }
            else
            {
                // With no key given, the current key must be positive and present; a null
                // dictionary, a key of zero or less, or a stale key all give null.
                if (Default.dicDataSource != null && Default.CurrentDataSourceKeyDW > 0 && Default.dicDataSource.ContainsKey(Default.CurrentDataSourceKeyDW))
                {
                    return Default.dicDataSource[Default.CurrentDataSourceKeyDW];
                }
                else
                {
                    // Callers must handle null here, as it is the only non-throwing result for a
                    // missing current datasource.
                    return null;
                }
            }
        }

        /// <summary>
        /// Get the database field name from datasource depending on it's type
        /// </summary>
        /// <param name="typeID">Type of Datasource</param>
        /// <returns>Field Name</returns>
        public static string GetDbNameField(int typeID)
        {
            // Types without a case, including any added to DataSource_Type later, return the empty
            // string, so callers get no field name for them.
            string dbNameField = string.Empty;

            switch ((DataSource_Type)typeID)
            {
                case DataSource_Type.MSSQL:
                case DataSource_Type.POSTGRES:
                case DataSource_Type.MYSQL:
                case DataSource_Type.ORACLE:
                    dbNameField = "DBName";
                    break;
                case DataSource_Type.ODBC:
                    dbNameField = "DNS";
                    break;
                case DataSource_Type.ODATA:
                    dbNameField = "OURL";
                    break;
                case DataSource_Type.EXCEL:
                    dbNameField = "ExcelFilePath";
                    break;
                case DataSource_Type.CSV:
                    dbNameField = "CsvFilePath";
                    break;
                case DataSource_Type.ACCESS:
                case DataSource_Type.SQLITE:
                    dbNameField = "AccessFilePath";
                    break;
                case DataSource_Type.GSHEET:
                    dbNameField = "GSpredsheetdID";
                    break;
                case DataSource_Type.Extract_API:
                    dbNameField = "URL";
                    break;
            }

            return dbNameField;
        }

        /// <summary>
        /// Gets the database name value from datasource depending on it's type
        /// </summary>
        /// <param name="dsdt">Data Source</param>
        /// <returns>Field Value</returns>        
        public static string GetDbNameValue(DSDatasource dsdt)
        {
            // Same type switch as GetDbNameField, but returns the entity's value; ODBC, GSHEET,
            // Extract_API and CLICKUP all return the alias, and types without a case return the
            // empty string.
            string dbNameValue = string.Empty;

            //- Filter Type of Data Source based on the enum
            switch ((DataSource_Type)dsdt.vDataSource_TypeID)
            {
                case DataSource_Type.MSSQL:
                case DataSource_Type.POSTGRES:
                case DataSource_Type.MYSQL:
                case DataSource_Type.ORACLE:
                case DataSource_Type.MARIADB:
                    dbNameValue = dsdt.vDataSource_DBName;
                    break;
                // ODBC returns the alias here even though GetDbNameField names the "DNS" field for
                // the same type.
                case DataSource_Type.ODBC:
                    dbNameValue = dsdt.vDataSource_Alias;
                    break;
                case DataSource_Type.ODATA:
                    dbNameValue = dsdt.vDataSource_OURL;
                    break;
                case DataSource_Type.EXCEL:
                    dbNameValue = dsdt.vDataSource_ExcelFilePath;
                    break;
                case DataSource_Type.CSV:
                    dbNameValue = dsdt.vDataSource_CsvFilePath;
                    break;
                case DataSource_Type.ACCESS:
                case DataSource_Type.SQLITE:
                    dbNameValue = dsdt.vDataSource_AccessFilePath;
                    break;
                case DataSource_Type.GSHEET:
                    dbNameValue = dsdt.vDataSource_Alias;
                    break;
                case DataSource_Type.Extract_API:
                    dbNameValue = dsdt.vDataSource_Alias; 
                    break;
                case DataSource_Type.CLICKUP:
                    dbNameValue = dsdt.vDataSource_Alias;
                    break;
            }

            return dbNameValue;
        }


        /// <summary> 
        /// Get String Description about the type of Statement Load. 
        /// </summary>
        /// <param name="loadType"> Load type code: 1 All, 2 Replace, 3 Upsert, 4 Append. </param>
        /// <param name="isFreeze"> is Frozen Indicator Zero or 1 if it is Frozen</param>
        public static string GetStmLoadTypeName(string loadType, int isFreeze)
        {
            // The code is compared as a string, so "1" matches but " 1" or "01" fall to the
            // default branch.
            string sReturn;
            switch (loadType)
            {
                case "1":
                    sReturn = "All";
                    break;
                case "2":
                    sReturn = "Replace";
                    break;
                case "3":
                    sReturn = "Upsert";
                    break;
                case "4":
                    sReturn = "Append";
                    break;
                // Unknown or empty codes are shown as "All", the same text as code "1".
                default:
                    sReturn = "All";
                    break;
            }
            //- Overwrite on all if isFreeze is 1
            if (isFreeze == 1) { sReturn = "Frozen"; }
            // Freezing takes priority over the load type: ("3", 0) gives "Upsert", while ("3", 1)
            // gives "Frozen"; any isFreeze other than 1 leaves the load type name.
            return sReturn;
        }

        /// <summary> Build the tool tip description message </summary>
        public static string GetDsCard(DSDatasource ds, int countTables)
        {
            // Text grows in two parts: a type-specific header from the switch, then a shared block
            // with key, table count, device and, when present, metadata date; it is persisted as
            // the tooltip the first time it is built for a source with tables.
            string dbInfo = string.Empty;
            // Any exception, such as a null datasource or an unparsable metadata date, is
            // swallowed, and the text built up to that point (possibly empty) is returned without
            // persisting anything.
            try
            {
                //- Filter the Data Source Type
                switch ((DataSource_Type)ds.vDataSource_TypeID)
                {
                    case DataSource_Type.MSSQL:
                        dbInfo += @"Type: SQL Server" + DSConstantArea.gAppCstLineSkip +
                            @"    Server Name: " + ds.vDataSource_ServerName + DSConstantArea.gAppCstLineSkip +
                            @"    Database Name: " + ds.vDataSource_DBName;
                        break;
                    case DataSource_Type.ODBC:
                        dbInfo += @"Type: ODBC" + DSConstantArea.gAppCstLineSkip +
                            @"    DSN: " + ds.vDataSource_ODBC_DNS;
                        break;
                    case DataSource_Type.ODATA:
                        dbInfo += @"Type: OData" + DSConstantArea.gAppCstLineSkip +
                            @"    Link: " + ds.vDataSource_OURL + @" ";
                        break;
                    case DataSource_Type.EXCEL:
                        dbInfo += "Type: Excel" + DSConstantArea.gAppCstLineSkip +
                             "    File Version: " + ds.vDataSource_ExcelFileVersion + DSConstantArea.gAppCstLineSkip +
                            "    Path: " + ds.vDataSource_ExcelFilePath + @" ";
                        break;
                    case DataSource_Type.CSV:
                        dbInfo += @"Type: CSV" + DSConstantArea.gAppCstLineSkip +
                            @"    Path: " + ds.vDataSource_CsvFilePath + @" ";
                        break;
                    case DataSource_Type.ACCESS:
                        dbInfo += @"Type: Access" + DSConstantArea.gAppCstLineSkip +
                            @"    Path: " + ds.vDataSource_AccessFilePath + @" ";
                        break;
                    case DataSource_Type.POSTGRES:
                        dbInfo += @"Type: Postgres" + DSConstantArea.gAppCstLineSkip +
                            @"    Server Name: " + ds.vDataSource_ServerName + DSConstantArea.gAppCstLineSkip +
                            @"    Database Name: " + ds.vDataSource_DBName + @" ";
                        break;
                    case DataSource_Type.GSHEET:
                        dbInfo += @"Type: Google Sheet" + DSConstantArea.gAppCstLineSkip +
                            @"    Spreadsheet Id: " + ds.vDataSource_GSpredsheetID + @" ";
                        break;
                    case DataSource_Type.MYSQL:
                        dbInfo += @"Type: MySQL" + DSConstantArea.gAppCstLineSkip +
                            @"    Server Name: " + ds.vDataSource_ServerName + DSConstantArea.gAppCstLineSkip +
                            @"    Database Name: " + ds.vDataSource_DBName + @" ";
                        break;
                    case DataSource_Type.ORACLE:
                        dbInfo += @"Type: Oracle" + DSConstantArea.gAppCstLineSkip +
                            @"    Server Name: " + ds.vDataSource_ServerName + DSConstantArea.gAppCstLineSkip +
                            @"    Database Name: " + ds.vDataSource_DBName + @" ";
                        break;
                    case DataSource_Type.CLICKUP:
                        dbInfo += @"Type: Clickup" + DSConstantArea.gAppCstLineSkip +
                            @"    Token: " + ds.vDataSource_Alias + @" ";
                        break;
                    case DataSource_Type.MARIADB:
                        dbInfo += @"Type: MariaDB" + DSConstantArea.gAppCstLineSkip +
                            @"    Server Name: " + ds.vDataSource_ServerName + DSConstantArea.gAppCstLineSkip +
                            @"    Database Name: " + ds.vDataSource_DBName + @" ";
                        break;
                    case DataSource_Type.SQLITE:
                        dbInfo += @"Type: SQLite" + DSConstantArea.gAppCstLineSkip +
                            @"    Path: " + ds.vDataSource_AccessFilePath + @" ";
                        break;
                    case DataSource_Type.Extract_API:
                        dbInfo += @"Type: Extract API" + DSConstantArea.gAppCstLineSkip +
                            @"    URL: " + ds.vDataSource_Alias + @" ";
                        break;
                }
                //- Close the Generic Data Source Information
                dbInfo += DSConstantArea.gAppCstLineSkip + "    DS PK: " + ds.vDataSource_Key + " - Tables: " + countTables + " " + DSConstantArea.gAppCstLineSkip +
                    "    Device: " + ds.vDataSource_AgentDevice_Key.DSWSAlias();

                // An empty date or one starting with "1900" adds no "Metadata as of" line; other
                // values must parse with Convert.ToDateTime or the catch ends the card there.
                if (!string.IsNullOrEmpty(ds.vDataSource_UpdateMDic) && !ds.vDataSource_UpdateMDic.StartsWith("1900"))
                    dbInfo += DSConstantArea.gAppCstLineSkip + "    Metadata as of: " + Convert.ToDateTime(ds.vDataSource_UpdateMDic).ToString("MM/dd/yyyy hh:mm:ss tt") + " " + Default.vEntity_TimeZoneLabel;

                //* store the tooltip information when it is missing
                if (countTables > 0 && string.IsNullOrEmpty(ds.vDataSource_ToolTip))
                {
                    // Caches the text on the entity so later calls skip the database write; a
                    // source with zero tables never gets a stored tooltip.
                    ds.vDataSource_ToolTip = dbInfo;
                    // Single quotes are doubled so the card text can sit inside the quoted SQL
                    // literal of the UPDATE below.
                    string sToolTip = dbInfo.Replace("'", "''");
                    // Writes the same text to the DataSource row, so GetDataSourcesInDB will load
                    // it into vDataSource_ToolTip on the next reload and this branch will not run
                    // again for that source.
                    Connector.MetaDataSystem.ExecuteNonQuery($@"UPDATE [DataSource] SET [ToolTip] = '{sToolTip}' WHERE DataSource_Key = {ds.vDataSource_Key}");
                }
            }
            catch
            {

            }
            // Returned even when persisting failed, since the catch leaves dbInfo intact.
            return dbInfo;
        }



        /// <summary> Build the tool tip description message </summary>
        public static string GetDsDwCard(DSDatasource ds, int countTables)
        {
            // Builds the same card text as GetDsCard for the same inputs, but never stores or
            // writes the tooltip, so it has no side effects on the entity or the database.
            string dbInfo = string.Empty;
            try
            {
                //- Filter the Data Source Type
                switch ((DataSource_Type)ds.vDataSource_TypeID)
                {
                    case DataSource_Type.MSSQL:
                        dbInfo += @"Type: SQL Server" + DSConstantArea.gAppCstLineSkip +
                            @"    Server Name: " + ds.vDataSource_ServerName + DSConstantArea.gAppCstLineSkip +
                            @"    Database Name: " + ds.vDataSource_DBName;
                        break;
                    case DataSource_Type.ODBC:
                        dbInfo += @"Type: ODBC" + DSConstantArea.gAppCstLineSkip +
                            @"    DSN: " + ds.vDataSource_ODBC_DNS;
                        break;
                    case DataSource_Type.ODATA:
                        dbInfo += @"Type: OData" + DSConstantArea.gAppCstLineSkip +
                            @"    Link: " + ds.vDataSource_OURL + @" ";
                        break;
                    case DataSource_Type.EXCEL:
                        dbInfo += "Type: Excel" + DSConstantArea.gAppCstLineSkip +
                             "    File Version: " + ds.vDataSource_ExcelFileVersion + DSConstantArea.gAppCstLineSkip +
                            "    Path: " + ds.vDataSource_ExcelFilePath + @" ";
                        break;
                    case DataSource_Type.CSV:
                        dbInfo += @"Type: CSV" + DSConstantArea.gAppCstLineSkip +
                            @"    Path: " + ds.vDataSource_CsvFilePath + @" ";
                        break;
                    case DataSource_Type.ACCESS:
                        dbInfo += @"Type: Access" + DSConstantArea.gAppCstLineSkip +
                            @"    Path: " + ds.vDataSource_AccessFilePath + @" ";
                        break;
                    case DataSource_Type.POSTGRES:
                        dbInfo += @"Type: Postgres" + DSConstantArea.gAppCstLineSkip +
                            @"    Server Name: " + ds.vDataSource_ServerName + DSConstantArea.gAppCstLineSkip +
                            @"    Database Name: " + ds.vDataSource_DBName + @" ";
                        break;
                    case DataSource_Type.GSHEET:
                        dbInfo += @"Type: Google Sheet" + DSConstantArea.gAppCstLineSkip +
                            @"    Spreadsheet Id: " + ds.vDataSource_GSpredsheetID + @" ";
                        break;
                    case DataSource_Type.MYSQL:
                        dbInfo += @"Type: MySQL" + DSConstantArea.gAppCstLineSkip +
                            @"    Server Name: " + ds.vDataSource_ServerName + DSConstantArea.gAppCstLineSkip +
                            @"    Database Name: " + ds.vDataSource_DBName + @" ";
                        break;
                    case DataSource_Type.ORACLE:
                        dbInfo += @"Type: Oracle" + DSConstantArea.gAppCstLineSkip +
                            @"    Server Name: " + ds.vDataSource_ServerName + DSConstantArea.gAppCstLineSkip +
                            @"    Database Name: " + ds.vDataSource_DBName + @" ";
                        break;
                    case DataSource_Type.CLICKUP:
                        dbInfo += @"Type: Clickup" + DSConstantArea.gAppCstLineSkip +
                            @"    Token: " + ds.vDataSource_Alias + @" ";
                        break;
                    case DataSource_Type.MARIADB:
                        dbInfo += @"Type: MariaDB" + DSConstantArea.gAppCstLineSkip +
                            @"    Server Name: " + ds.vDataSource_ServerName + DSConstantArea.gAppCstLineSkip +
                            @"    Database Name: " + ds.vDataSource_DBName + @" ";
                        break;
                    case DataSource_Type.SQLITE:
                        dbInfo += @"Type: SQLite" + DSConstantArea.gAppCstLineSkip +
                            @"    Path: " + ds.vDataSource_AccessFilePath + @" ";
                        break;
                    case DataSource_Type.Extract_API:
                        dbInfo += @"Type: Extract API" + DSConstantArea.gAppCstLineSkip +
                            @"    URL: " + ds.vDataSource_Alias + @" ";
                        break;
                }
                //- Close the Generic Data Source Information
                dbInfo += DSConstantArea.gAppCstLineSkip + "    DS PK: " + ds.vDataSource_Key + " - Tables: " + countTables + " " + DSConstantArea.gAppCstLineSkip +
                    "    Device: " + ds.vDataSource_AgentDevice_Key.DSWSAlias();

                // Same date rule as in GetDsCard: empty or "1900"-prefixed values are left out,
                // and an unparsable value stops the card at this point through the catch.
                if (!string.IsNullOrEmpty(ds.vDataSource_UpdateMDic) && !ds.vDataSource_UpdateMDic.StartsWith("1900"))
                    dbInfo += DSConstantArea.gAppCstLineSkip + "    Metadata as of: " + Convert.ToDateTime(ds.vDataSource_UpdateMDic).ToString("MM/dd/yyyy hh:mm:ss tt") + " " + Default.vEntity_TimeZoneLabel;

            }
            catch
            {

            }
            // Errors are swallowed, so a partly built or empty string may be returned.
            return dbInfo;
        }


        /// <summary> Build the tool tip description message </summary>
        public static string GetStepCard(DSDatasource ds, int countTables, int StmId)
        {
            // Same layout as GetDsDwCard with an extra "StatementID" line after the device, and no
            // writes to the entity or the database.
            string dbInfo = string.Empty;
            try
            {
                //- Filter the Data Source Type
                switch ((DataSource_Type)ds.vDataSource_TypeID)
                {
                    case DataSource_Type.MSSQL:
                        dbInfo += @"Type: SQL Server" + DSConstantArea.gAppCstLineSkip +
                            @"    Server Name: " + ds.vDataSource_ServerName + DSConstantArea.gAppCstLineSkip +
                            @"    Database Name: " + ds.vDataSource_DBName;
                        break;
                    case DataSource_Type.ODBC:
                        dbInfo += @"Type: ODBC" + DSConstantArea.gAppCstLineSkip +
                            @"    DSN: " + ds.vDataSource_ODBC_DNS;
                        break;
                    case DataSource_Type.ODATA:
                        dbInfo += @"Type: OData" + DSConstantArea.gAppCstLineSkip +
                            @"    Link: " + ds.vDataSource_OURL + @" ";
                        break;
                    case DataSource_Type.EXCEL:
                        dbInfo += "Type: Excel" + DSConstantArea.gAppCstLineSkip +
                             "    File Version: " + ds.vDataSource_ExcelFileVersion + DSConstantArea.gAppCstLineSkip +
                            "    Path: " + ds.vDataSource_ExcelFilePath + @" ";
                        break;
                    case DataSource_Type.CSV:
                        dbInfo += @"Type: CSV" + DSConstantArea.gAppCstLineSkip +
                            @"    Path: " + ds.vDataSource_CsvFilePath + @" ";
                        break;
                    case DataSource_Type.ACCESS:
                        dbInfo += @"Type: Access" + DSConstantArea.gAppCstLineSkip +
                            @"    Path: " + ds.vDataSource_AccessFilePath + @" ";
                        break;
                    case DataSource_Type.POSTGRES:
                        dbInfo += @"Type: Postgres" + DSConstantArea.gAppCstLineSkip +
                            @"    Server Name: " + ds.vDataSource_ServerName + DSConstantArea.gAppCstLineSkip +
                            @"    Database Name: " + ds.vDataSource_DBName + @" ";
                        break;
                    case DataSource_Type.GSHEET:
                        dbInfo += @"Type: Google Sheet" + DSConstantArea.gAppCstLineSkip +
                            @"    Spreadsheet Id: " + ds.vDataSource_GSpredsheetID + @" ";
                        break;
                    case DataSource_Type.MYSQL:
                        dbInfo += @"Type: MySQL" + DSConstantArea.gAppCstLineSkip +
                            @"    Server Name: " + ds.vDataSource_ServerName + DSConstantArea.gAppCstLineSkip +
                            @"    Database Name: " + ds.vDataSource_DBName + @" ";
                        break;
                    case DataSource_Type.ORACLE:
                        dbInfo += @"Type: Oracle" + DSConstantArea.gAppCstLineSkip +
                            @"    Server Name: " + ds.vDataSource_ServerName + DSConstantArea.gAppCstLineSkip +
                            @"    Database Name: " + ds.vDataSource_DBName + @" ";
                        break;
                    case DataSource_Type.CLICKUP:
                        dbInfo += @"Type: Clickup" + DSConstantArea.gAppCstLineSkip +
                            @"    Token: " + ds.vDataSource_Alias + @" ";
                        break;
                    case DataSource_Type.MARIADB:
                        dbInfo += @"Type: MariaDB" + DSConstantArea.gAppCstLineSkip +
                            @"    Server Name: " + ds.vDataSource_ServerName + DSConstantArea.gAppCstLineSkip +
                            @"    Database Name: " + ds.vDataSource_DBName + @" ";
                        break;
                    case DataSource_Type.SQLITE:
                        dbInfo += @"Type: SQLite" + DSConstantArea.gAppCstLineSkip +
                            @"    Path: " + ds.vDataSource_AccessFilePath + @" ";
                        break;
                    // The Extract API line is labelled "Alias" here, where both other cards print
                    // the same value as "URL".
                    case DataSource_Type.Extract_API:
                        dbInfo += @"Type: Extract API" + DSConstantArea.gAppCstLineSkip +
                            @"    Alias: " + ds.vDataSource_Alias + @" ";
                        break;
                }

                //- Close the Generic Data Source Information
                dbInfo += DSConstantArea.gAppCstLineSkip + "    DS PK: " + ds.vDataSource_Key + " - Tables: " + countTables + " " + DSConstantArea.gAppCstLineSkip +
                    "    Device: " + ds.vDataSource_AgentDevice_Key.DSWSAlias() + " " + DSConstantArea.gAppCstLineSkip +
                    "    StatementID: " + StmId;

                // The metadata line comes after the StatementID line, and it is left out under the
                // same "1900"/empty rule as in the other cards.
                if (!string.IsNullOrEmpty(ds.vDataSource_UpdateMDic) && !ds.vDataSource_UpdateMDic.StartsWith("1900"))
                    dbInfo += DSConstantArea.gAppCstLineSkip + "    Metadata as of: " + Convert.ToDateTime(ds.vDataSource_UpdateMDic).ToString("MM/dd/yyyy hh:mm:ss tt") + " " + Default.vEntity_TimeZoneLabel;

            }
            catch
            {

            }
            // Returns whatever was built before any exception.
            return dbInfo;
        }


        /// <summary>
        /// Find for a statement inside the dictionary by source mapping name
        /// </summary>
        /// <param name="StatementName">Simple Mapping Name</param>
        /// <returns>DS Statement Entity.</returns>
        public static DSStatement FindStatementInDictionary(string StatementName)
        {
            // Linear scan over all loaded statements; the first match in dictionary enumeration
            // order wins if several share a name.
            foreach (KeyValuePair<int, DSStatement> kvp in Default.dicStatement)
            {
                // Exact, case-sensitive string comparison with no trimming, so "Sales" does not
                // match "sales " or "SALES".
                if (kvp.Value.vStatement_Name_Statement == StatementName)
                {
                    return kvp.Value;
                }
            }
            // Null means no statement carries that name; callers must check for it.
            return null;
        }


        /// <summary> Mount Connection Strings </summary>
        /// <param name="dtsObj">Data Source</param>
        public static string MountConnectionStrings(DSDatasource dtsObj)
        {
            // Stays empty for unknown types, for file sources whose device is elsewhere, and
            // whenever the try block throws, so an empty result means no usable connection string.
            string sReturns = string.Empty;

            // A stored SQL connection string takes priority; otherwise one is composed from the
            // entity's fields per type, and most branches also record a server label in
            // Default.DSinfo_SRVNAME.
            try
            {
                //- When the String connection is Present
                if (dtsObj.vDataSource_SqlConString.Trim() != string.Empty)
                {
                    // Used as saved, trimmed, with no per-type composition and no change to
                    // DSinfo_SRVNAME.
                    sReturns = dtsObj.vDataSource_SqlConString.Trim();
                    // The Oracle and PostgreSQL forms save the string without the password, which
                    // is kept encrypted in its own column; it is put back here.
                    if ((dtsObj.vDataSource_TypeID == (int)DataSource_Type.ORACLE || dtsObj.vDataSource_TypeID == (int)DataSource_Type.POSTGRES)
                        && !string.IsNullOrEmpty(dtsObj.vDataSource_Password) && !Regex.IsMatch(sReturns, @"\b(Password|Pwd)\s*=", RegexOptions.IgnoreCase))
                    {
                        // Example: "Server=h;Database=d;" with password p becomes
                        // "Server=h;Database=d;Password='p';"; the check above skips strings that
                        // already have a Password or Pwd pair, so no second password is added.
                        sReturns = sReturns.TrimEnd(';') + ";Password='" + dtsObj.vDataSource_Password + "';";
                    }
                }
                else
                {
                    // Only reached when the stored SQL string is blank; the
                    // vDataSource_SqlConString.Trim() above throws if it is null, which lands in
                    // the catch with an empty result.
                    switch ((DataSource_Type)dtsObj.vDataSource_TypeID)
                    {
                        case DataSource_Type.MSSQL:
                            // Authentication type is cast directly to the builder's enum, and the
                            // password is passed through DSUnQuotMarks before the builder uses it.
                            sReturns = ds.tools.lib.SqlServerConnBuilder.GetConnectionSqlServer((ds.tools.lib.SqlServerConnBuilder.SqlServerAutentication)dtsObj.vDataSource_AutenticationType
                                        , dtsObj.vDataSource_ServerName.Trim()
                                        , dtsObj.vDataSource_DBName.Trim()
                                        , dtsObj.vDataSource_Username.Trim()
                                        , dtsObj.vDataSource_Password.Trim().DSUnQuotMarks()
                            );
                            // Server name is recorded for later reporting; other branches record a
                            // fixed label instead.
                            Default.DSinfo_SRVNAME = dtsObj.vDataSource_ServerName.ToString().Trim();
                            break;
                        //- ------------------------------------------------------------------------------------------
                        case DataSource_Type.ODBC:
                            // Example: DSN "Sales" with user u, password p and timeout 60 gives
                            // "DSN=Sales;Uid=u;Pwd=p;ReadOnly=1;Connection Timeout=60;"; with a
                            // blank user the Uid and Pwd pairs are left out.
                            sReturns = "DSN=" + dtsObj.vDataSource_ODBC_DNS;
                            if (dtsObj.vDataSource_Username.ToString().Trim() != "")
                            {
                                sReturns = sReturns + @";Uid=" + dtsObj.vDataSource_Username + @";Pwd=" + dtsObj.vDataSource_Password;
                            }
                            sReturns = sReturns + String.Format(@";ReadOnly=1;Connection Timeout={0};", dtsObj.vDataSource_Timeout);
                            Default.DSinfo_SRVNAME = dtsObj.vDataSource_ODBC_DNS.ToString().Trim();
                            break;
                        //- ------------------------------------------------------------------------------------------
                        case DataSource_Type.ODATA:
                            // OData uses the service URL itself as the connection value.
                            sReturns = dtsObj.vDataSource_OURL.Trim();
                            Default.DSinfo_SRVNAME = "OData";
                            break;
                        //- ------------------------------------------------------------------------------------------
                        case DataSource_Type.EXCEL:
                            // A stored Excel connection string is reused as is; only without one
                            // is the file probed, and only when the agent device is this machine.
                            if (!string.IsNullOrEmpty(dtsObj.vDataSource_ConnectionStrings))
                            {
                                sReturns = dtsObj.vDataSource_ConnectionStrings;
                            }
                            else if (Default.IsDeviceHere(dtsObj.vDataSource_AgentDevice_Key, true))
                            {
                                // The header flag 1 maps to "Yes", anything else to "No";
                                // DSExcelChecking returns the string and reports problems through
                                // Default.Mserror, which the lines below inspect.
                                sReturns = Default.DSExcelChecking(Default.GetSafePath(dtsObj.vDataSource_ExcelFilePath.ToString().Trim()), (dtsObj.vDataSource_FileHeader == 1 ? "Yes" : "No"), "1");
                                // A missing file is logged and returns at once, skipping the
                                // DSinfo_SRVNAME and DSinfo_PJTNAME assignments and the closing
                                // debug log below.
                                if (Default.Mserror.ToUpper().Contains("FILE NOT FOUND"))
                                {
                                    //- File not found need to block the Step to Start
                                    Default.DSUtilLog("[DSError 2000] - " + Default.Mserror, "", "Excel file not found", 1, true);
                                    return sReturns;
                                }
                                // An error text or an empty result both count as failure; an empty
                                // Mserror is replaced by a generic message so the branches below
                                // always have text.
                                if (!string.IsNullOrEmpty(Default.Mserror) || string.IsNullOrEmpty(sReturns))
                                {
                                    if (string.IsNullOrEmpty(Default.Mserror))
                                        Default.Mserror = "Unable to connect to this file check the file name or format and try again.";

                                    // Picks the message by substring of the error text: an
                                    // engine-name mention is passed on, an "extern"/"component"
                                    // pair gets the add-on message, and anything else gets the
                                    // add-on message plus the file path and the raw error.
                                    if (Default.Mserror.ToLower().Contains("accessdatabaseengine"))
                                    {
                                        MergeMessageResult("[DS ERROR : 0401] " + Default.Mserror);
                                    }
                                    else if (Default.Mserror != string.Empty && Default.Mserror.ToLower().Contains("extern") && Default.Mserror.ToLower().Contains("component"))
                                    {
                                        MergeMessageResult($@"[DS ERROR : 0401.{LineNumber()}] The installation requires an add-on, downloading Microsoft Access Database Engine for Excel Extraction.");
                                    }

                                    else
                                    {
                                        MergeMessageResult($@"[DS ERROR : 0401.{LineNumber()}] The installation requires an add-on, downloading Microsoft Access Database Engine for Excel Extraction.
The connection failed. Please check the MS Excel File: {dtsObj.vDataSource_ExcelFilePath}
{Default.Mserror}");
                                    }

                                }
                            }
                            else
                            {
                                // The file sits on another agent device, so no string is built on
                                // this machine and the result is empty.
                                sReturns = "";
                            }
                            Default.DSinfo_SRVNAME = "MSExcel";
                            break;
                        //- ------------------------------------------------------------------------------------------
                        case DataSource_Type.CSV:
                            // Mirrors the Excel branch: stored string first, file probe only when
                            // the device is here, empty otherwise.
                            if (!string.IsNullOrEmpty(dtsObj.vDataSource_ConnectionStrings))
                            {
                                sReturns = dtsObj.vDataSource_ConnectionStrings;
                            }
                            else if (Default.IsDeviceHere(dtsObj.vDataSource_AgentDevice_Key, true))
                            {
                                // CSV header flag 1 maps to "Yes", anything else to "No"; failures
                                // are read back from Default.Mserror as in the Excel branch, but
                                // there is no early return for a missing file.
                                sReturns = Default.DSCSVChecking(dtsObj.vDataSource_CsvFilePath.ToString().Trim(), (dtsObj.vDataSource_CsvFileHeader == 1 ? "Yes" : "No"));
                                if (!string.IsNullOrEmpty(Default.Mserror) || string.IsNullOrEmpty(sReturns))
                                {
                                    if (string.IsNullOrEmpty(Default.Mserror))
                                        Default.Mserror = "Unable to connect to this file check the file name or format and try again.";

                                    if (Default.Mserror.ToLower().Contains("accessdatabaseengine"))
                                    {
                                        MergeMessageResult($@"[DS ERROR : 0401.{LineNumber()}] " + Default.Mserror);
                                    }
                                    else if (Default.Mserror != string.Empty && Default.Mserror.ToLower().Contains("extern") && Default.Mserror.ToLower().Contains("component"))
                                    {
                                        MergeMessageResult($@"[DS ERROR : 0401.{LineNumber()}] The installation requires an add-on, downloading Microsoft Access Database Engine for Text Extraction.");
                                    }
                                    else
                                    {
                                        MergeMessageResult($@"[DS ERROR : 0402.{LineNumber()}] The installation requires an add-on, downloading Microsoft Access Database Engine for Text Extraction." + DSConstantArea.gAppCstLineSkip +
                                                "The connection failed. Please check the Text File: " + DSConstantArea.gAppCstLineSkip +
                                                dtsObj.vDataSource_CsvFilePath.ToString().Trim() + DSConstantArea.gAppCstLineSkip + Default.Mserror);
                                    }

                                }


                            }
                            else
                            {
                                sReturns = "";
                            }
                            // Set here and again after the switch; both assignments write the same
                            // entity ID.
                            Default.DSinfo_PJTNAME = Default.vEntity_EntityID.ToString().Trim();
                            Default.DSinfo_SRVNAME = "Text";
                            break;
                        //- ------------------------------------------------------------------------------------------
                        case DataSource_Type.ACCESS:
                            // A password adds a Jet OLEDB database password pair; without one
                            // "Persist Security Info = False;" is added instead.
                            sReturns = @"Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + dtsObj.vDataSource_AccessFilePath + ";"
                                    + (string.IsNullOrEmpty(dtsObj.vDataSource_Password) ? "Persist Security Info = False;" : "Jet OLEDB:Database Password=" + dtsObj.vDataSource_Password + "; ");
                            Default.DSinfo_SRVNAME = "MSAccess";
                            break;
                        //- ------------------------------------------------------------------------------------------
                        case DataSource_Type.POSTGRES:
                            // ServerName must be "host:port": "db1:5432" gives
                            // Server=db1;Port=5432; a value without a colon makes index [1] throw,
                            // the catch logs it and the result stays empty.
                            string[] ServerNamePostgres = dtsObj.vDataSource_ServerName.Split(new char[] { ':' });
                            sReturns = "Server=" + ServerNamePostgres[0] + ";Port=" + ServerNamePostgres[1] + ";User Id=" +
                                dtsObj.vDataSource_Username + ";Password='" + dtsObj.vDataSource_Password + "';Database=" + dtsObj.vDataSource_DBName + ";";
                            Default.DSinfo_SRVNAME = "PostgreSQL";
                            break;
                        //- ------------------------------------------------------------------------------------------
                        case DataSource_Type.GSHEET:
                            sReturns = dtsObj.vDataSource_GSpredsheetID;
                            Default.DSinfo_SRVNAME = "GSheet";
                            break;
                        //- ------------------------------------------------------------------------------------------
                        case DataSource_Type.MYSQL:
                        case DataSource_Type.MARIADB:
                            // Same host:port rule as Postgres; MariaDB shares this branch and both
                            // record "MySQL" as the server label.
                            string[] ServerNameMySQL = dtsObj.vDataSource_ServerName.Split(new char[] { ':' });
                            sReturns = "Server=" + ServerNameMySQL[0] + ";Port=" + ServerNameMySQL[1] + ";Uid=" +
                                dtsObj.vDataSource_Username + ";Pwd=" + dtsObj.vDataSource_Password + ";Database=" + dtsObj.vDataSource_DBName + ";";
                            Default.DSinfo_SRVNAME = "MySQL";
                            break;
                        //- ------------------------------------------------------------------------------------------
                        case DataSource_Type.ORACLE:
                            // The string is built only when a non-empty port follows the colon:
                            // "orahost:1521" with database XE gives "Data
                            // Source=orahost:1521/XE;..."; a bare host leaves the result empty but
                            // still sets the label.
                            string[] ServerNameOracle = dtsObj.vDataSource_ServerName.Trim().Split(new char[] { ':' });
                            if (ServerNameOracle.Length > 1 && !string.IsNullOrEmpty(ServerNameOracle[1]))
                            {
                                sReturns = "Data Source=" + ServerNameOracle[0] + ":" + ServerNameOracle[1] + "/" + dtsObj.vDataSource_DBName
                                    + ";Persist Security Info=True;User ID=" + dtsObj.vDataSource_Username + ";Password=" + dtsObj.vDataSource_Password + ";";
                            }
                            Default.DSinfo_SRVNAME = "Oracle";
                            break;
                        //- ------------------------------------------------------------------------------------------
                        case DataSource_Type.CLICKUP:
                            // Builds a SQL Server connection string from the same fields as MSSQL,
                            // except that the password is only trimmed and not passed through
                            // DSUnQuotMarks.
                            sReturns = ds.tools.lib.SqlServerConnBuilder.GetConnectionSqlServer((ds.tools.lib.SqlServerConnBuilder.SqlServerAutentication)dtsObj.vDataSource_AutenticationType
                                            , dtsObj.vDataSource_ServerName.Trim()
                                            , dtsObj.vDataSource_DBName.Trim()
                                            , dtsObj.vDataSource_Username.Trim()
                                            , dtsObj.vDataSource_Password.Trim());
                            Default.DSinfo_SRVNAME = dtsObj.vDataSource_ServerName.ToString().Trim();
                            break;
                        //- ------------------------------------------------------------------------------------------
                        case DataSource_Type.SQLITE:
                            // The password pair is added only when one is set, wrapped in single
                            // quotes.
                            sReturns = "Data Source=" + dtsObj.vDataSource_AccessFilePath + (!string.IsNullOrEmpty(dtsObj.vDataSource_Password) ? ";Password='" + dtsObj.vDataSource_Password + "'" : "");
                            Default.DSinfo_SRVNAME = "SQLite";
                            break;
                        //- ------------------------------------------------------------------------------------------
                        case DataSource_Type.Extract_API:
                            // The alias itself is returned as the connection value.
                            sReturns = dtsObj.vDataSource_Alias;
                            Default.DSinfo_SRVNAME = "Extract API";
                            break;
                        //- ------------------------------------------------------------------------------------------
                        case DataSource_Type.EXCEL_ONLINE:
                            // Returns the path produced by GetSafePath from the Excel file path,
                            // not a provider string.
                            sReturns = Default.GetSafePath(dtsObj.vDataSource_ExcelFilePath.ToString().Trim());
                            Default.DSinfo_SRVNAME = "Excel Online";
                            break;
                    }
                }
                // Runs after either branch, including the stored SQL string branch, unless the
                // Excel early return or an exception skipped it.
                Default.DSinfo_PJTNAME = Default.vEntity_EntityID.ToString().Trim();
            }
            catch (Exception DsError)
            {
                // Logs the error with the exception details; sReturns keeps whatever was assigned
                // before the throw, usually empty.
                Default.DSUtilLog($@"[DS ERROR: ERL 476 {LineNumber()}] - " + DsError.Message, Default.GetExceptionInformation(DsError));
            }
            // The string is logged through MaskSecrets so password values do not reach the debug
            // log.
            Default.DSUtilLog($@"             Establishing a Data Source connection string", MaskSecrets(sReturns), DSConstantArea.ETLExecutableName, 39, gAppFlagDebugO_on, false);
            // The tracker line also gets the masked form, never the raw string.
            DSSocket.LineTracker("Mount Connection Strings : " + MaskSecrets(sReturns), LineNumber(), false);
            // The raw, unmasked string goes to the caller.
            return sReturns;
        }

        /// <summary> Hides password values of a connection string before it is logged. </summary>
        private static string MaskSecrets(string connection)
        {
            // Null becomes "", and an empty string is returned unchanged.
            if (string.IsNullOrEmpty(connection)) return connection ?? "";
            // Example: "Uid=u;Pwd=abc;" becomes "Uid=u;Pwd=*****;"; a quoted value such as
            // "Password='a;b'" is masked whole, and spaces around "=" are dropped.
            return Regex.Replace(connection, @"(Password|Pwd)\s*=\s*('[^']*'|[^;]*)", "$1=*****", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// The connection string without the Password or Pwd pair that holds the given password,
        /// which the source saves encrypted in its own column. "Server=h;Password='p';Database=d;"
        /// with "p" gives "Server=h;Database=d;"; a pair with another value stays.
        /// </summary>
        public static string WithoutPassword(string connection, string password)
        {
            // Without a password to compare there is nothing to match, so the string is returned
            // unchanged, with null turned into "".
            if (string.IsNullOrEmpty(connection) || string.IsNullOrEmpty(password)) return connection ?? "";
            // Quotes and surrounding spaces are stripped from the matched value before comparing,
            // and the optional trailing ";" is removed along with the pair so no empty segment is
            // left behind.
            return Regex.Replace(connection, @"\b(Password|Pwd)\s*=\s*('[^']*'|[^;]*);?",
                m => m.Groups[2].Value.Trim().Trim('\'') == password.Trim() ? "" : m.Value, RegexOptions.IgnoreCase);
        }

        /// <summary> Generic Map Column Type Adjustment for specific Provider, please call individually for each life. </summary>
        public static string SetGenericTypeToDW(ref string sMpgColumn_Lgth, ref string sMpgColumn_Prcs, out bool isDefault, string sMpgColumn_Scle = "", string MPColumn_type = "")
        {
            // Reset first so only the fallback branch reports true through the out parameter.
            isDefault = false;
            string csType;
            // Matching is on the lower-cased type name, so "System.String" and "system.string" map
            // alike; the default empty type name falls to the varchar(255) fallback.
            switch (MPColumn_type.ToLower())
            {
                case "system.string":
                case "system.char":
                    // The length must be a numeric string; long.Parse throws otherwise, and
                    // nothing here catches it. Example: "50" gives varchar(50), "300" gives
                    // varchar(max).
                    if (long.Parse(sMpgColumn_Lgth) > 255)
                    {
                        // Length is rewritten to "-1" through the ref parameter so the caller's
                        // stored length matches varchar(max).
                        sMpgColumn_Lgth = "-1";
                        csType = "varchar(max)";
                    }
                    else
                    {
                        csType = "varchar(" + sMpgColumn_Lgth + ")";
                    }
                    break;
                case "system.datetime":
                case "system.date":
                    csType = "datetime";
                    break;
                case "system.boolean":
                    csType = "bit";
                    break;
                case "system.byte":
                    csType = "tinyint";
                    break;
                case "system.int16":
                    csType = "smallint";
                    break;
                case "system.integer":
                case "system.int32":
                    csType = "int";
                    break;
                case "system.byte[]":
                    csType = "image";
                    break;
                case "system.long":
                case "system.int64":
                    csType = "bigint";
                    break;
                case "system.single":
                    csType = "real";
                    break;
                case "system.double":
                    csType = "float";
                    break;
                case "system.numeric":
                    // Scale must be numeric or null here; Convert.ToInt16 throws on the default ""
                    // scale. Example: precision 18, scale 2 gives "numeric(18, 2)", scale 0 gives
                    // "numeric(18)".
                    if (Convert.ToInt16(sMpgColumn_Scle) > 0)
                    {
                        csType = "numeric(" + sMpgColumn_Prcs + ", " + sMpgColumn_Scle + ")";
                    }
                    else
                    {
                        csType = "numeric(" + sMpgColumn_Prcs + ")";
                    }
                    break;
                case "system.decimal":
                    if (Convert.ToInt16(sMpgColumn_Scle) > 0)
                    {
                        csType = "decimal(" + sMpgColumn_Prcs + ", " + sMpgColumn_Scle + ")";
                    }
                    else
                    {
                        csType = "decimal(" + sMpgColumn_Prcs + ")";
                    }
                    break;
                // Unknown types become varchar(255), and the ref length and precision are
                // overwritten to "255" and "0" to match.
                default:
                    csType = "varchar(255)";
                    sMpgColumn_Lgth = "255";
                    sMpgColumn_Prcs = "0";
                    isDefault = true;
                    break;
            }
            return csType;
        }

        /// <summary> Mount the Type and converts from DS Field into a Valid SQL to use in a DATAWAREHOUSE </summary>
        public static string GetAdjustedTypeFromRootField(DsField field)
        {
            // Always returns the type wrapped in one pair of parentheses; every failure, including
            // a null type or size and an unparsable size, gives "(varchar(max))" from the catch.
            string sNullSizeReturn = string.Empty;
            try
            {
                // A type that already carries its size, such as "varchar(50)", is returned as
                // "(varchar(50))" without looking at the size fields.
                if (field.type.Contains("("))
                    return "(" + field.type + ")";

                // A size of "-1" with a bare type keeps the type as it is: "nvarchar" gives
                // "(nvarchar)".
                if (!field.type.Trim().Equals("") && field.size.Equals("-1"))
                {
                    if (field.type.Contains("(-1)") || field.type.ToLower().Contains("(max)"))
                    {
                        sNullSizeReturn = "(" + field.type.Replace("-1", "max") + ")";
                    }
                    else
                    {
                        sNullSizeReturn = "(" + field.type + ")";
                    }
                }
                else if (field.type.Contains(field.size))
                {
                    // Also taken when size is empty, since any string contains "": type "int" with
                    // size "" gives "(int)".
                    sNullSizeReturn = "(" + field.type + ")";
                }
                else
                {
                    if (!field.type.Trim().Equals(""))
                    {
                        // Sizes containing "max" or above 2000 become max: "varchar" with size
                        // "4000" gives "(varchar(max))"; a non-numeric size throws in float.Parse
                        // and ends in the catch.
                        if (field.size.ToLower().Contains("max") || (!string.IsNullOrEmpty(field.size) && float.Parse(field.size) > 2000))
                        {
                            sNullSizeReturn = "(" + field.type + "(max))";
                        }
                        else
                        {
                            string sSize;
                            // For types GetTypeWithPrecision accepts, precision and scale are used
                            // instead of size: decimal with 18 and 2 gives "(decimal(18,2))".
                            if (GetTypeWithPrecision(field.type))
                            {
                                sSize = field.precision + "," + field.scale;
                            }
                            else
                            {
                                sSize = field.size;
                            }
                            string sSizePart = "(" + sSize + ")";
                            // A size of "0" drops the size part: "int" with size "0" gives
                            // "(int)".
                            if (sSize == "0")
                            {
                                sSizePart = "";
                            }
                            sNullSizeReturn = "(" + field.type + sSizePart + ")";
                        }
                    }
                    else
                    {
                        // An empty type falls back to a max varchar.
                        sNullSizeReturn = "(varchar(max))";
                    }
                }
            }
            catch
            {
                // Same fallback as an empty type, so callers never see an exception from this
                // method.
                sNullSizeReturn = "(varchar(max))";
            }

            return sNullSizeReturn;
        }

        /// <summary>
        /// Get File Name from a CSV String Connection using the table structure
        /// </summary>
        public static string GetFileNameFromCsvStrConn(string sDataSource_StringConnect, int LastSelectedStatementID)
        {
            // Start of the value after "Source=" in the connection string; it is used only when
            // the datasource has no CSV path.
            int iLeft = sDataSource_StringConnect.IndexOf("Source=") + 7;
            // Both dictionary lookups throw KeyNotFoundException if the statement or its
            // datasource is not loaded.
            string sReturn = Default.dicDataSource[Default.dicStatement[LastSelectedStatementID].vStatement_DataSource_Key].vDataSource_CsvFilePath;
            if (string.IsNullOrEmpty(sReturn))
            {
                // Takes the text between "Source=" and the next ";": "Data Source=C:\in;Ext=x"
                // gives "C:\in".
                sReturn = sDataSource_StringConnect.Substring(iLeft, sDataSource_StringConnect.IndexOf(";", iLeft) - iLeft).Trim();
            }
            // Appends the table name, or the statement name when the table name is blank, with "#"
            // turned into ".": folder "C:\in" and table "sales#csv" give "C:\in\sales.csv".
            sReturn = sReturn + @"\" + (string.IsNullOrEmpty(Default.dicStatement[LastSelectedStatementID].vStatement_DsTableName.Trim()) ?
                                        Default.dicStatement[LastSelectedStatementID].vStatement_Name_Statement.Trim().Replace("#", ".") :
                                        Default.dicStatement[LastSelectedStatementID].vStatement_DsTableName.Trim().Replace("#", "."));
            return sReturn;
        }
        /// <summary>
        /// Get the Index for Combo Box Selection based on seconds value to time out
        /// </summary>
        /// <param name="value">Time in Seconds</param>
        /// <returns></returns>
        public static int GetTimeOutIndex(int value)
        {
            // Checked before the switch, so the default timeout maps to index 0 even when it
            // equals one of the listed values.
            if (DSConstantArea.DefaultCommandTimeoutSeconds == value) return 0;
            // Values 15000 to 120000 map to the same indexes as 15 to 120, so either scale selects
            // the same combo entry.
            switch (value)
            {
                case 15000: return 1;
                case 30000: return 2;
                case 45000: return 3;
                case 60000: return 4;
                case 90000: return 5;
                case 120000: return 6;
                case 15: return 1;
                case 30: return 2;
                case 45: return 3;
                case 60: return 4;
                case 90: return 5;
                case 120: return 6;
                // Zero maps to the last entry, index 7.
                case 0: return 7;
                // Any unlisted value selects index 6, the same entry as 120.
                default: return 6;
            };
        }
        /// <summary>
        /// Get the time out value in seconds based on the selection of Combos Box Index
        /// </summary>
        /// <param name="value">Combo Box Index</param>
        /// <returns></returns>
        public static int GetTimeOutValue(int value)
        {
            // Inverse of GetTimeOutIndex for indexes 1 to 7, always in the small scale:
            // GetTimeOutValue(GetTimeOutIndex(45000)) gives 45.
            switch (value)
            {
                // An index of -1, the value a combo reports with nothing selected, gives 1.
                case -1: return 1;
                case 1: return 15;
                case 2: return 30;
                case 3: return 45;
                case 4: return 60;
                case 5: return 90;
                case 6: return 120;
                case 7: return 0;
                // Index 0 and any other unlisted index give 120; index 0 does not return the
                // default command timeout that GetTimeOutIndex maps to it.
                default: return 120;
            };
        }


        /// <summary> Remove anything before the dot from a given word. </summary>
        /// <param name="input">Source</param>
        /// <returns> Input after the last dot in name.</returns>
        public static string GetLastSegmentAfterDot(string input)
        {
            // Null and empty input are returned as is.
            if (string.IsNullOrEmpty(input)) return input;

            // Trailing spaces and dots are removed before searching, so "dbo.Sales." is treated as
            // "dbo.Sales".
            string name = input.TrimEnd()
                       .TrimEnd('.');

            // Input made only of dots and spaces, such as "...", is returned unchanged.
            if (string.IsNullOrEmpty(name)) return input;


            // A dot followed by whitespace or an uppercase letter marks a segment boundary; the
            // match is case-sensitive, so ".s" does not count.
            var matches = Regex.Matches(name, @"\.[\s]|\.[A-Z]");

            // The last boundary wins: "dbo.Sales.Orders" gives "Orders", while "dbo.Order.details"
            // gives "Order.details" because ".d" is not a boundary.
            if (matches.Count > 0)
            {
                var lastMatch = matches[matches.Count - 1].Index;
                return name.Substring(lastMatch + 1).Trim();
            }
                

            // Without an uppercase or whitespace boundary, the plain last dot is used:
            // "schema.table.name" gives "name".
            int dotIndex = name.LastIndexOf('.');

            if (dotIndex >= 0 && dotIndex < name.Length - 1)
                return name.Substring(dotIndex + 1).Trim();

            // A name with no dot at all is returned trimmed at its end.
            return name;
        }
        // carried over from DSToolkit.cs
        /// <summary>
        /// Reloads Default.dicDataSource from the DataSource table for the current entity, keeping
        /// rows with Enabled = 1 and TagIn = 1, ordered by Name.
        /// </summary>
        public static void GetDataSourcesInDB()
        {
            // Empty means no extra restriction; a data source list takes priority over a statement
            // list.
            string lstFilter = string.Empty;
            //----------------------------------------------------
            if (!string.IsNullOrEmpty(DSMetaData.LstDataSourceId))
            {
                // Semicolons become commas and every other character but digits and commas is
                // removed: "3; 7;x9" becomes "3,7,9".
                lstFilter = " AND DataSource_Key  in (" + Regex.Replace(DSMetaData.LstDataSourceId.Replace(";", ","), @"[^0-9,]", "") + ") ";
            }

            // The statement list is used only when no data source list is set, and only statements
            // of this entity with Enabled = 1 and TagIn = 1 count.
            if (!string.IsNullOrEmpty(DSMetaData.LstStatementId) && string.IsNullOrEmpty(DSMetaData.LstDataSourceId))
            {
                // Restricts the data sources to those used by the listed statements, with the IDs
                // cleaned the same way as the data source list.
                lstFilter = @" AND DataSource_Key  in (SELECT Distinct stm.DataSource_Key
                                FROM Statement stm WITH (NOLOCK)
                                WHERE 
                                stm.Entity_Key = " + Default.vEntity_Key +
                                    @" AND 
                                stm.Enabled = 1 AND
                                stm.TagIn = 1 AND 
                                stm.StatementID in (" + Regex.Replace(DSMetaData.LstStatementId.Replace(";", ","), @"[^0-9,]", "") + ")) ";
            }
            //----------------------------------------------------
            try
            {
                // The dictionary is cleared before the query runs, so a failed query leaves it
                // empty and callers see no data sources.
                Default.dicDataSource.Clear();
                // The metadata date is shifted by the entity's time zone in minutes and formatted
                // with style 126 into 23 characters, with the "T" replaced by a space; columns are
                // read by ordinal below, so their order here must match the reader indexes.
                string strSQL = string.Format(@"SELECT 
                                [ServerName],  --0
                                [DBName], --1 
                                [Username], --2
                                [Password], --3
                                [TypeID],
                                [DNS],
                                [ExcelFilePath],
                                COALESCE([ExcelFileVersion],0),
                                [OURL],
                                [OSchema],
                                COALESCE([ORead],2000),
                                COALESCE([OPause],2000),
                                COALESCE([FileHeader],1),
                                [CsvFilePath] ,
                                COALESCE([CsvFileHeader],1),
                                COALESCE([CsvFileType],0),
                                COALESCE([CsvFileDelimiter],''),
                                DataSource_Key, 
                                Name,
                                [Schema], 
                                COALESCE(isDW,0),
                                [AccessFilePath],
								COALESCE([AccessFileVersion],0),
                                COALESCE([DelimiterLeftChar],'['),
                                COALESCE([DelimiterRightChar],']'),
                                CAST(COALESCE([DelimiterTableName],1) AS INT),
                                CAST(COALESCE([DelimiterColumnName],1) AS INT),
                                GSpredsheetID,
                                COALESCE([MetadataDictionary],''),
                                COALESCE([PasswordE],''),
                                COALESCE([AuthenticationType],0),
                                Replace(CASE WHEN [UpdateMDictionary] IS NULL THEN '' ELSE Convert(char(23), DATEADD(MINUTE,{0},[UpdateMDictionary]), 126) END, 'T', ' ') as [UpdateMDictionary],
                                COALESCE([DeviceFullName],''),
								COALESCE([AgentDevice_Key],-1),
                                [AllowUnsafeDownload],
                                COALESCE([CsvFlatFile],0),
                                COALESCE([Timeout],-1) as Timeout,
                                COALESCE([ToolTip],'') as ToolTip
                             FROM 
                                [DataSource] WITH (NOLOCK)
                             WHERE 
                                   Entity_Key = {1}{2} AND Enabled = 1 AND TagIn = 1
                             Order by Name", Default.vEntity_TimeZone, Default.vEntity_Key, lstFilter);

                // Reads from the metadata system database using its own connection, which the
                // using block closes even on error.
                using (SqlConnection dr_sqlConn = new SqlConnection(MainConnector.MetaDataSystem.ConnectionStrings))
                {
                    dr_sqlConn.Open();
                    // SequentialAccess requires columns to be read in increasing ordinal order,
                    // which the assignments below follow, ending with Timeout and ToolTip read by
                    // name; CommandTimeout 0 lets the query run without a time limit.
                    SqlDataReader dr_sql = new SqlCommand(strSQL, dr_sqlConn) { CommandTimeout = 0 }.ExecuteReader(CommandBehavior.SequentialAccess);
                    // Master device name and key are read once and used as the fallback for every
                    // row whose agent is not usable.
                    string sDefaultDeviceName = ds.tools.lib.DSUtil.MasterDeviceName;
                    int iDefaultDevicePK = ds.tools.lib.DSUtil.MasterDevicePK;
                    while (dr_sql.Read())
                    {
                        bool bLocked = false;
                        DSDatasource vd_Datasource = new DSDatasource();
                        // Nullable text columns become trimmed strings, with NULL turned into "";
                        // columns read with GetInt32 or GetBoolean without an IsDBNull check must
                        // hold a value, which the COALESCE calls ensure for most of them.
                        vd_Datasource.vDataSource_ServerName = (dr_sql.IsDBNull(0) ? null : dr_sql.GetString(0))?.Trim() ?? string.Empty; /*[ServerName]*/
                        vd_Datasource.vDataSource_DBName = (dr_sql.IsDBNull(1) ? null : dr_sql.GetString(1))?.Trim() ?? string.Empty;
                        vd_Datasource.vDataSource_Username = (dr_sql.IsDBNull(2) ? null : dr_sql.GetString(2))?.Trim() ?? string.Empty;
                        // The [Password] column only carries the lock flag, true when it holds
                        // "1"; the encrypted password comes from the PasswordE column at index 29.
                        vd_Datasource.vDataSource_PwdLocked = ((dr_sql.IsDBNull(3) ? null : dr_sql.GetString(3))?.Trim() ?? string.Empty) == "1";
                        vd_Datasource.vDataSource_TypeID = dr_sql.GetInt32(4);
                        vd_Datasource.vDataSource_ODBC_DNS = (dr_sql.IsDBNull(5) ? null : dr_sql.GetString(5))?.Trim() ?? string.Empty;
                        vd_Datasource.vDataSource_ExcelFilePath = (dr_sql.IsDBNull(6) ? null : dr_sql.GetString(6))?.Trim() ?? string.Empty;
                        vd_Datasource.vDataSource_ExcelFileVersion = dr_sql.GetInt32(7);
                        vd_Datasource.vDataSource_OURL = (dr_sql.IsDBNull(8) ? null : dr_sql.GetString(8))?.Trim() ?? string.Empty;
                        vd_Datasource.vDataSource_OSchema = (dr_sql.IsDBNull(9) ? null : dr_sql.GetString(9))?.Trim() ?? string.Empty;
                        vd_Datasource.vDataSource_ORead = dr_sql.GetInt32(10);
                        vd_Datasource.vDataSource_OPause = dr_sql.GetInt32(11);
                        vd_Datasource.vDataSource_FileHeader = dr_sql.GetInt32(12);
                        vd_Datasource.vDataSource_CsvFilePath = (dr_sql.IsDBNull(13) ? null : dr_sql.GetString(13))?.Trim() ?? string.Empty;
                        vd_Datasource.vDataSource_CsvFileHeader = dr_sql.GetInt32(14);
                        vd_Datasource.vDataSource_CsvFileType = dr_sql.GetInt32(15);
                        vd_Datasource.vDataSource_CsvFileDelimiter = (dr_sql.IsDBNull(16) ? null : dr_sql.GetString(16))?.Trim() ?? string.Empty;
                        vd_Datasource.vDataSource_Key = dr_sql.GetInt32(17);
                        vd_Datasource.vDataSource_Name = (dr_sql.IsDBNull(18) ? null : dr_sql.GetString(18))?.Trim() ?? string.Empty;
                        // The alias starts as the name; GetDbNameValue, the cards and
                        // MountConnectionStrings use it for several source types.
                        vd_Datasource.vDataSource_Alias = vd_Datasource.vDataSource_Name;
                        vd_Datasource.vDataSource_Schema = (dr_sql.IsDBNull(19) ? null : dr_sql.GetString(19))?.Trim() ?? string.Empty;
                        vd_Datasource.vDataSource_isDW = dr_sql.GetInt32(20) == 1;
                        vd_Datasource.vDataSource_AccessFilePath = (dr_sql.IsDBNull(21) ? null : dr_sql.GetString(21))?.Trim() ?? string.Empty;
                        vd_Datasource.vDataSource_AccessFileVersion = dr_sql.GetInt32(22);
                        vd_Datasource.vDataSource_DelimiterLeftChar = (dr_sql.IsDBNull(23) ? null : dr_sql.GetString(23))?.Trim() ?? string.Empty;
                        vd_Datasource.vDataSource_DelimiterRightChar = (dr_sql.IsDBNull(24) ? null : dr_sql.GetString(24))?.Trim() ?? string.Empty;
                        vd_Datasource.vDataSource_DelimiterTableName = dr_sql.GetInt32(25);
                        vd_Datasource.vDataSource_DelimiterColumnName = dr_sql.GetInt32(26);
                        vd_Datasource.vDataSource_GSpredsheetID = (dr_sql.IsDBNull(27) ? null : dr_sql.GetString(27))?.Trim() ?? string.Empty;
                        // Already COALESCEd to "" in the query, so GetString cannot meet a NULL
                        // here.
                        vd_Datasource.vDataSource_DictionaryMetadada = dr_sql.GetString(28).Trim();
                        vd_Datasource.vDataSource_Password = (dr_sql.IsDBNull(29) ? null : dr_sql.GetString(29))?.Trim() ?? string.Empty;
                        vd_Datasource.vDataSource_AutenticationType = dr_sql.GetInt32(30);
                        vd_Datasource.vDataSource_UpdateMDic = (dr_sql.IsDBNull(31) ? null : dr_sql.GetString(31))?.Trim() ?? string.Empty;
                        vd_Datasource.vDataSource_DeviceFullName = (dr_sql.IsDBNull(32) ? null : dr_sql.GetString(32))?.Trim() ?? string.Empty;
                        vd_Datasource.vDataSource_AgentDevice_Key = dr_sql.GetInt32(33);
                        vd_Datasource.vDataSource_AllowUnsafeDownload = dr_sql.GetBoolean(34);
                        vd_Datasource.vDataSource_CsvFlatFile = dr_sql.GetInt32(35);
                        string _timeOut = dr_sql["Timeout"].ToString();
                        // Both NULL (mapped to -1 in the query) and -1 fall back to
                        // DSDatasource.Timeout; any other value must be an integer string for
                        // int.Parse.
                        vd_Datasource.vDataSource_Timeout = string.IsNullOrEmpty(_timeOut) || int.Parse(_timeOut) == -1 ? DSDatasource.Timeout : int.Parse(_timeOut);
                        vd_Datasource.vDataSource_ToolTip = dr_sql["ToolTip"].ToString();
                        bLocked = vd_Datasource.vDataSource_PwdLocked;
                        // The lock flag is passed by reference and may be changed by the
                        // decryption; the updated flag is stored right after, and a null or empty
                        // result becomes "".
                        string strDenchrypt = new RENBELIXCrypto().PSDecrypt(vd_Datasource.vDataSource_Password, ref bLocked);
                        vd_Datasource.vDataSource_PwdLocked = bLocked;
                        strDenchrypt = string.IsNullOrEmpty(strDenchrypt) ? "" : strDenchrypt;
                        vd_Datasource.vDataSource_Password = strDenchrypt;
                        string sConnectionStrings = string.Empty;
                        // Connection strings start empty on every reload, so
                        // MountConnectionStrings composes or probes them again instead of reusing
                        // stale values.
                        vd_Datasource.vDataSource_ConnectionStrings = sConnectionStrings;
                        // Resolves the device name for the row's agent key; whether that agent is
                        // known decides between the agent and the master device.
                        string sAgentFullName = DSAgentFullName(vd_Datasource.vDataSource_AgentDevice_Key);
                        if (DSAgentContains(sAgentFullName))
                        {
                            // An agent whose full name equals the command line is replaced by the
                            // master device, both name and key.
                            if (sAgentFullName != ds.tools.lib.DSUtil.CommandLine)
                            {
                                vd_Datasource.vDataSource_DeviceFullName = sAgentFullName;
                            }
                            else
                            {
                                vd_Datasource.vDataSource_DeviceFullName = sDefaultDeviceName;
                                vd_Datasource.vDataSource_AgentDevice_Key = iDefaultDevicePK;
                            }
                        }
                        else
                        {
                            // An unknown agent falls back to the master device name and key.
                            vd_Datasource.vDataSource_DeviceFullName = sDefaultDeviceName;
                            vd_Datasource.vDataSource_AgentDevice_Key = iDefaultDevicePK;
                        }
                        // Keeps name and key in step: a row showing the master name but another
                        // key (other than -1) gets the master key.
                        if (vd_Datasource.vDataSource_AgentDevice_Key != -1 && vd_Datasource.vDataSource_DeviceFullName == sDefaultDeviceName && vd_Datasource.vDataSource_AgentDevice_Key != iDefaultDevicePK)
                        {
                            vd_Datasource.vDataSource_AgentDevice_Key = iDefaultDevicePK;
                        }
                        // The converse: a row with the master key always shows the master name.
                        if (vd_Datasource.vDataSource_AgentDevice_Key == iDefaultDevicePK && vd_Datasource.vDataSource_DeviceFullName != sDefaultDeviceName)
                        {
                            vd_Datasource.vDataSource_DeviceFullName = sDefaultDeviceName;
                        }
                        // Computed once per load from the final device key, and read later to
                        // decide whether file sources can be probed on this machine.
                        vd_Datasource.IsDeviceHere = Default.IsDeviceHere(vd_Datasource.vDataSource_AgentDevice_Key, true);
                        // The literal text "null" in any case is treated as no schema.
                        if (string.IsNullOrEmpty(vd_Datasource.vDataSource_Schema) || vd_Datasource.vDataSource_Schema.Trim().ToLower() == "null")
                        {
                            vd_Datasource.vDataSource_Schema = "";
                        }
                        /*Moved to Schema datasource, main alloc is metadata system, attribute MultiTenant.*/
                        if (!MultiTenant)
                        {
                            // Without multi-tenant mode the schema, or the default output schema
                            // when it is empty, goes through DSWhatIsMySchemaName.
                            vd_Datasource.vDataSource_Out_Schema = DSWhatIsMySchemaName(string.IsNullOrEmpty(vd_Datasource.vDataSource_Schema) ? DefaultSchemaName_Out : vd_Datasource.vDataSource_Schema.ToString()?.Trim() ?? string.Empty);
                        }
                        else
                        {
                            // In multi-tenant mode every source uses the default output schema,
                            // whatever its own schema.
                            vd_Datasource.vDataSource_Out_Schema = DefaultSchemaName_Out;
                        }
                        // Indexer assignment, so a repeated key would replace the earlier row
                        // rather than throw; rows arrive ordered by Name.
                        Default.dicDataSource[vd_Datasource.vDataSource_Key] = vd_Datasource;
                    }
                    // Closes the reader before the connection is disposed by the using block.
                    dr_sql.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; the dictionary keeps the rows added before the failure,
                // or none if the query itself failed.
                Default.DSUtilLog(string.Format("[DS ERROR: ERL 320 {0}] - {1}", DSToolkitBase.LineNumber(468), ex.Message), Default.GetExceptionInformation(ex), Default.gAppCnstETLProdNam, 39, false, bDebug_on, false, true, 0, 0);
            }
        }
    }
}
