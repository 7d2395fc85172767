/*
 * Holds one data source's connection settings, file options, device assignment and JSON metadata
 * dictionary, and drives refreshing that dictionary. Instances live in Default.dicDataSource,
 * keyed by vDataSource_Key. Parsed roots go into Default.metadataObj. A refresh is requested
 * through RefreshDataSourceFull or RefreshDataSourcePartial, which write DealingProtocol (and, for
 * a remote device, AgentProtocol) rows. RefreshDataSourceDictionary then marks those rows done,
 * rebuilds the dictionary through MappingDatasource and saves it through UpdateDatasource. Most
 * steps share static state in Default, RefreshControl, DSInstanceControl and DSTimers, so the
 * order of calls matters, for example keeping the UI watchdog switched off while mapping runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows.Forms;
using System.Linq;
using ds.tools.lib;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.RENBELIX.DatabaseObjects.Model;
using Newtonsoft.Json;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using System.Threading;
using EvveRo.RENBELIX.DatabaseObjects;

namespace EvveRo.RENBELIX.Model
{
    /// <summary>
    /// Class for specific information about DataSource
    /// </summary>
    public class DSDatasource : IComparable<DSDatasource>
    {
        /// <summary>
        ///  Datasource connection properties 
        /// </summary>
        public Dictionary<string, DSStatement> statements;

        /// <summary>
        /// Variables for manager datasource
        /// </summary>
        private DataSourceStatus _vDataSource_Status;

        /// <summary>
        /// Copied by both Copy methods; the static sDataSource_ConnectionStrings further down is a
        /// separate value shared by all instances.
        /// </summary>
        public string vDataSource_ConnectionStrings { get; set; }

        public string vDataSource_Schema { get; set; }

        public string vDataSource_Alias { get; set; }

        public string vDataSource_ServerName { get; set; }

        /// <summary>
        /// Starts as an empty string rather than null, unlike most string settings here, and is not
        /// copied by CopyNoPK.
        /// </summary>
        public string vDataSource_InstanceName { get; set; } = string.Empty;

        public string vDataSource_DBName { get; set; }

        public string vDataSource_Databasename { get; set; } = string.Empty;

        public string vDataSource_ODBC_DNS { get; set; }

        public string vDataSource_ExcelFilePath { get; set; }

        public string vDataSource_OURL { get; set; }

        public string vDataSource_OSchema { get; set; }

        public string vDataSource_Username { get; set; }

        public string vDataSource_Password { get; set; }

        /// <summary>
        /// Copied as is by CopyNoPK; no method here reads it.
        /// </summary>
        public int vDataSource_AutenticationType { get; set; }

        public bool vDataSource_PwdLocked { get; set; }

        public string vDataSource_CsvFilePath { get; set; }

        public string vDataSource_CsvFileDelimiter { get; set; }

        /// <summary>
        /// Used as the display name in log lines and in the error messages MappingDatasource
        /// builds.
        /// </summary>
        public string vDataSource_Name { get; set; }

        public int vDataSource_ExcelFileVersion { get; set; }

        public int vDataSource_FileHeader { get; set; }

        public int vDataSource_ORead { get; set; }

        public int vDataSource_OPause { get; set; }

        /// <summary>
        /// Chooses the mapping route: 7 goes through MountGenericRoot4GSheet, and any other value
        /// through MountGenericRoot. VerifyOutdated rebuilds only for 2 or 7.
        /// </summary>
        public int vDataSource_TypeID { get; set; }

        public int vDataSource_CsvFileHeader { get; set; }

        public int vDataSource_CsvFileType { get; set; }

        public string vDataSource_AccessFilePath { get; set; }

        public int vDataSource_AccessFileVersion { get; set; }

        /// <summary>
        /// Identity of the source: it is the key in Default.dicDataSource and Default.metadataObj
        /// and the number inside the "-rd {key}" request patterns. CompareTo orders by it, and
        /// CopyNoPK leaves it alone.
        /// </summary>
        public int vDataSource_Key { get; set; }

        /// <summary>
        /// When true, UpdateDatasource writes the dictionary to DataWarehouseDictionary and returns
        /// before the per-source DataSource update and agent protocol clearing.
        /// </summary>
        public bool vDataSource_isDW { get; set; }

        public string sDataSource_Description { get; set; }

        

        public string vDataSource_DelimiterLeftChar { get; set; }

        public string vDataSource_DelimiterRightChar { get; set; }

        public int vDataSource_DelimiterTableName { get; set; }

        public int vDataSource_DelimiterColumnName { get; set; }

        public string vDataSource_GSpredsheetID { get; set; }

        /// <summary>
        /// Custom text that MappingDatasource reports in place of its generic communication error
        /// when the dictionary comes back empty.
        /// </summary>
        public string ErrorDictionaryMessage { get; set; } = string.Empty;

        /// <summary>
        /// Backing store for vDataSource_DictionaryMetadada. UpdateDSetadataInfo reads it directly,
        /// so there it can still be null.
        /// </summary>
        private string dictionaryMetadata { get; set; }
        /// <summary>
        /// The getter turns null into "", so callers can call Trim, Replace or Contains on it
        /// without a null check; RenewDataSource assigning null reads back as empty.
        /// </summary>
        public string vDataSource_DictionaryMetadada { get {return dictionaryMetadata ?? ""; } set { dictionaryMetadata = value; } }

        /// <summary>
        /// Holds the server time returned by the DataSource update in UpdateDatasource, formatted
        /// "yyyy-MM-dd HH:mm:ss.fff", or the local time VerifyOutdated stamps before a forced
        /// rebuild.
        /// </summary>
        public string vDataSource_UpdateMDic { get; set; }

        public string vDataSource_DeviceFullName { get; set; } = string.Empty;        

        public string vDataSource_OdataLoadDSTypeXML { get; set; }

        public string vDataSource_OdataLoadDSCharOffset { get; set; }

        public string vDataSource_Out_Schema { get; set; } = string.Empty;

        public bool BulkCopyColumnMappings { get; set; }

        /// <summary>
        /// Static, so one value is shared by every DSDatasource instance, unlike the per-instance
        /// vDataSource_ConnectionStrings.
        /// </summary>
        public static string sDataSource_ConnectionStrings = string.Empty;

        /// <summary>
        /// Manager datasource
        /// </summary>
        public DataSourceStatus vDataSource_Status
        {
            // Plain wrapper over _vDataSource_Status; the setter has no side effects, so status
            // changes made from the mapping task and the polling loop are simple field writes.
            get { return _vDataSource_Status; }
            set
            {
                _vDataSource_Status = value;

            }
        }       

        /// <summary>
        /// Device Agent for this datasource
        /// </summary>
        public int vDataSource_AgentDevice_Key { get; set; }
        /// <summary>
        /// Set by RenewDataSource from Default.IsDeviceHere for the resolved agent device.
        /// </summary>
        public bool IsDeviceHere { get; set; }

        public bool vDataSource_AllowUnsafeDownload { get; set; }

        public int vDataSource_CsvFlatFile { get; set; }

        /// <summary>
        /// Static default of 140 shared by all instances; the per-instance vDataSource_Timeout
        /// below is a separate setting.
        /// </summary>
        static public int Timeout { get; set; } = 140;

        public int vDataSource_Timeout { get; set; }

        public string vDataSource_ToolTip { get; set; }

        /// <summary>
        /// Explicit interface implementation, so it is reached only through
        /// IComparable&lt;DSDatasource&gt;, for example by List.Sort. A null other sorts first
        /// (returns 1), and otherwise keys are compared numerically, e.g. key 3 against key 12
        /// gives a negative result.
        /// </summary>
        int IComparable<DSDatasource>.CompareTo(DSDatasource other)
        {
            if (other == null)
            {
                return 1;
            }
            return vDataSource_Key.CompareTo(other.vDataSource_Key);
        }

        /// <summary>
        /// Recieve the object Root from controller and convert the Datasource metadada to JSon
        /// verify if there is another table all ready mapped
        /// </summary>
        /// <param name="groot"></param>
        /// <param name="forceSendRoot"></param>
        public void DSRootToJson(GenericRoot groot, bool forceSendRoot = false)
        {
            // Returns at once for a null root or one without tables, so an empty mapping never
            // overwrites the stored dictionary.
            if (groot == null || groot.tables.Count == 0)
            {
                return;
            }
            System.Text.StringBuilder wsTrace = new System.Text.StringBuilder();
         
            // The trace builder collects the showName of each table dropped for having no fields,
            // so the catch log can list them.
            Default.DSUtilLog(string.Format("              Serializing the DataSource Key({0}) - DSRootToJson", groot.PK), "", Default.gAppCnstETLProdNam, 20, false, DSLog.bDebug_on);
            try
            {
                // Without forceSendRoot, tables already held in the stored JSON are merged into
                // groot under keys it lacks. Keys already in groot keep the new values. In this
                // mode nothing is serialized back; only the caller's groot object changes.
                if(!forceSendRoot && !string.IsNullOrEmpty(vDataSource_DictionaryMetadada))
                {
                    GenericRoot groot2 = JsonConvert.DeserializeObject<GenericRoot>(vDataSource_DictionaryMetadada);                    
                    foreach (KeyValuePair<string, DsTable> tb in groot2.tables)
                    {
                        if (!groot.tables.ContainsKey(tb.Key))
                        {
                            groot.tables.Add(tb.Key, tb.Value);
                        }
                    }
                }

                // Only a forced send rewrites the stored dictionary. Tables with zero fields are
                // first collected, then removed in a second pass, because the dictionary cannot be
                // changed while it is being enumerated.
                if (forceSendRoot)
                {
                    List<string> KeysToRemove = new List<string>();
                    foreach (KeyValuePair<string, DsTable> tb in groot.tables)
                    {
                        if (tb.Value.fields.Count == 0)
                        {
                            wsTrace.Append(tb.Value.showName + ",");
                            KeysToRemove.Add(tb.Key);
                        }
                    }
                    KeysToRemove.ForEach(t => groot.tables.Remove(t));

                    string wsJson = JsonConvert.SerializeObject(groot);
                    // The serialized text is cleaned of the "[?" sequence in the same way the JSON
                    // readers below clean it before parsing.
                    vDataSource_DictionaryMetadada = wsJson.Replace("[?", "[");
                }
            }
            catch (Exception ex)
            {
                Default.DSUtilLog(string.Format("DS Error DSDatasource [line:{0}] - fields: {1}", DSToolkitBase.LineNumber(), wsTrace), Default.GetExceptionInformation(ex).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on);
                return;
            }            
        }

        /// <summary>
        /// Receive the Datasource metadada in Json and convert to Root object and update the dictionary
        /// </summary>
        public void JsonToDSRoot()
        {
            try
            {
                // Both spellings of an empty PropertyRef array are rewritten to an empty object
                // before parsing, and "[?" becomes "[". The cleaned text is stored back in the
                // property as well.
                vDataSource_DictionaryMetadada = vDataSource_DictionaryMetadada.Replace("\"PropertyRef\": []", "\"PropertyRef\": {}")
                           .Replace("\"PropertyRef\":[]", "\"PropertyRef\": {}").Replace("[?", "[");
                GenericRoot groot = JsonConvert.DeserializeObject<GenericRoot>(vDataSource_DictionaryMetadada);
                if (groot != null)
                {
                    string sDtSourceNam = string.Empty;
                    // The name lookup is for the log line only; a key missing from dicDataSource
                    // leaves the prefix empty instead of stopping the method.
                    try
                    {
                        sDtSourceNam = Default.dicDataSource[groot.PK].vDataSource_Name + " ,";
                    }
                    catch { }

                    Default.DSUtilLog(string.Format("              Deserializing the DataSource {0}Key({1}) - JsonToDSRoot1", sDtSourceNam,
                        groot.PK), "", Default.gAppCnstETLProdNam, 20, false, ds.tools.lib.DSLog.bDebug_on);

                    // Adds or replaces the parsed root under its own PK, so the key comes from the
                    // JSON and not from this instance's vDataSource_Key.
                    if (!Default.metadataObj.ContainsKey(groot.PK))
                    {
                        Default.metadataObj.Add(groot.PK, groot);
                    }
                    else Default.metadataObj[groot.PK] = groot;
                }

            }
            catch (Exception er)
            {
                // A parse failure is only logged; metadataObj keeps whatever root it held before
                // for that key.
                Default.DSUtilLog(string.Format("DS Error DSDatasource[0110,{0}] - {1}", DSToolkitBase.LineNumber(), er.Message), Default.GetExceptionInformation(er).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on);
            }
        }

        /// <summary>
        /// Receive the Datasource metadada in Json and convert to Root object and update the dictionary
        /// </summary>
        /// <param name="dsKey"></param>
        /// <param name="dicMetadata"></param>
        public static void JsonToDSRoot(int dsKey, string dicMetadata)
        {
            // Static variant that takes the key and JSON from the caller and stores the result
            // under dsKey instead of the PK inside the JSON.
            try
            {
                string sDtSourceNam = string.Empty;
                // sDtSourceNam is computed but not written anywhere in this method; a failed
                // lookup is ignored.
                try
                {
                    sDtSourceNam = Default.dicDataSource[dsKey].vDataSource_Name + " ,";
                }
                catch { }

                dicMetadata = dicMetadata.Replace("\"PropertyRef\": []", "\"PropertyRef\": {}")
                           .Replace("\"PropertyRef\":[]", "\"PropertyRef\": {}").Replace("[?", "[");

                // Starts from an empty root carrying only PK. If the text holds "ds error" in any
                // letter case, this empty root is stored instead of parsing, so metadataObj always
                // ends with an entry for dsKey unless an exception occurs.
                GenericRoot groot = new GenericRoot { PK = dsKey };

                if (!dicMetadata.ToLower().Contains("ds error"))
                {
                    // The indexer assignment adds or replaces the entry. If the JSON is the
                    // literal null, a null root is stored.
                    groot = JsonConvert.DeserializeObject<GenericRoot>(dicMetadata);
                    Default.metadataObj[dsKey] = groot;
                }
                else
                {
                    if (!Default.metadataObj.ContainsKey(dsKey))
                    {
                        Default.metadataObj.Add(dsKey, groot);
                    }
                    else Default.metadataObj[dsKey] = groot;
                }
                

            }
            catch (Exception er)
            {
                // Any failure, including a null dicMetadata, is logged and leaves metadataObj
                // unchanged.
                Default.DSUtilLog(string.Format("DS Error DSDatasource [0135,{0}] - {1}", DSToolkitBase.LineNumber(),er.Message), Default.GetExceptionInformation(er ), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on);
            }
        }

        /// <summary>
        /// Receive the Datasource metadada in Json and convert to Root object
        /// </summary>
        /// <param name="dsKey"></param>
        /// <param name="metadataDictionary"></param>
        public static GenericRoot JsonToGenericRoot(int dsKey, string metadataDictionary)
        {
            // Returns null if cleaning or parsing throws; the error is logged, not rethrown, so
            // callers must check for null.
            GenericRoot groot= null;
            try
            {
                string sDtSourceNam = string.Empty;
                try
                {
                    sDtSourceNam = Default.dicDataSource[dsKey].vDataSource_Name + " ,";
                }
                catch { }

                Default.DSUtilLog(string.Format("              Deserializing the DataSource {0}Key({1}) - JsonToDSRoot2", sDtSourceNam,
                    dsKey), "", Default.gAppCnstETLProdNam, 20, false, ds.tools.lib.DSLog.bDebug_on);

                // Applies the same PropertyRef and "[?" cleanup as the other JSON readers, so all
                // three accept the same input.
                metadataDictionary = metadataDictionary.Replace("\"PropertyRef\": []", "\"PropertyRef\": {}")
                           .Replace("\"PropertyRef\":[]", "\"PropertyRef\": {}").Replace("[?", "[");

                 groot = JsonConvert.DeserializeObject<GenericRoot>(metadataDictionary);

            }
            catch (Exception er)
            {
                Default.DSUtilLog(string.Format("DS Error JsonToGenericRoot[0135,{0}]", DSToolkitBase.LineNumber()), Default.GetExceptionInformation(er).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on);
            }
            return groot;
        }


        /// <summary>
        /// Copy the datasource including the key of the original datasource
        /// </summary>
        /// <param name="datasourceCopy"></param>
        public void Copy(DSDatasource datasourceCopy)
        {
            // Sets the key first, then delegates, so the target becomes a copy that also keeps
            // this source's identity.
            datasourceCopy.vDataSource_Key = this.vDataSource_Key;
            CopyNoPK(datasourceCopy);
        }

        /// <summary>
        /// Copy the datasource old to new datasource, but don't copy the datasource key
        /// </summary>
        /// <param name="datasourceCopy">New datasource</param>
        public void CopyNoPK(DSDatasource datasourceCopy)
        {
            // Assigns connection, credential, file and delimiter settings and the dictionary JSON.
            // Fields not listed, such as Schema, InstanceName, Databasename, isDW,
            // AgentDevice_Key, Status, UpdateMDic, ToolTip and statements, keep the target's own
            // values.
            datasourceCopy.vDataSource_ServerName = vDataSource_ServerName;
            datasourceCopy.vDataSource_DBName = vDataSource_DBName;
            datasourceCopy.vDataSource_ODBC_DNS = vDataSource_ODBC_DNS;
            datasourceCopy.vDataSource_ExcelFilePath = vDataSource_ExcelFilePath;
            datasourceCopy.vDataSource_OURL = vDataSource_OURL;
            datasourceCopy.vDataSource_OSchema = vDataSource_OSchema;
            datasourceCopy.vDataSource_Username = vDataSource_Username;
            datasourceCopy.vDataSource_Password = vDataSource_Password;
            datasourceCopy.vDataSource_AutenticationType = vDataSource_AutenticationType;
            datasourceCopy.vDataSource_PwdLocked = vDataSource_PwdLocked;
            datasourceCopy.vDataSource_CsvFilePath = vDataSource_CsvFilePath;
            datasourceCopy.vDataSource_CsvFileDelimiter = vDataSource_CsvFileDelimiter;
            datasourceCopy.vDataSource_ExcelFileVersion = vDataSource_ExcelFileVersion;
            datasourceCopy.vDataSource_FileHeader = vDataSource_FileHeader;
            datasourceCopy.vDataSource_ORead = vDataSource_ORead;
            datasourceCopy.vDataSource_OPause = vDataSource_OPause;
            datasourceCopy.vDataSource_TypeID = vDataSource_TypeID;
            datasourceCopy.vDataSource_CsvFileHeader = vDataSource_CsvFileHeader;
            datasourceCopy.vDataSource_CsvFileType = vDataSource_CsvFileType;
            datasourceCopy.vDataSource_CsvFlatFile = vDataSource_CsvFlatFile;
            datasourceCopy.sDataSource_Description = sDataSource_Description;


            datasourceCopy.vDataSource_ConnectionStrings = vDataSource_ConnectionStrings;
            datasourceCopy.vDataSource_Alias = vDataSource_Alias;            
            datasourceCopy.vDataSource_Name = vDataSource_Name;            
            datasourceCopy.vDataSource_AccessFilePath = vDataSource_AccessFilePath;
            datasourceCopy.vDataSource_AccessFileVersion = vDataSource_AccessFileVersion;

            datasourceCopy.vDataSource_DelimiterLeftChar = vDataSource_DelimiterLeftChar;
            datasourceCopy.vDataSource_DelimiterRightChar = vDataSource_DelimiterRightChar;
            datasourceCopy.vDataSource_DelimiterTableName = vDataSource_DelimiterTableName;
            datasourceCopy.vDataSource_DelimiterColumnName = vDataSource_DelimiterColumnName;
            datasourceCopy.vDataSource_GSpredsheetID = vDataSource_GSpredsheetID;

            // The dictionary text is copied as well, so the target starts with the same metadata
            // without a new mapping.
            datasourceCopy.vDataSource_DictionaryMetadada = vDataSource_DictionaryMetadada;

            datasourceCopy.vDataSource_DeviceFullName = vDataSource_DeviceFullName;
        }

        /// <summary>
        /// Update the dictionary of a table and refrest the dictionary json in DW
        /// </summary>
        public void UpdateDatasource()
        {
            string wsSql = "";
            // The UI refresh flag is set before either branch. This method does not reset it;
            // UpdateDSetadataInfo and CallMappingDatasourceFullStatic clear it after calling here.
            DSInstanceControl.CTL_UI_Refresh_On = true;
            if (this.vDataSource_isDW)
            {
                //Set information about de DataWarehouse
                if (!string.IsNullOrEmpty(vDataSource_DictionaryMetadada))
                {
                    // The DW path builds one batch. It sets ReturnCode 1 on DealingProtocol rows
                    // with RequestCode 7 whose command matches this key, then a MERGE inserts or
                    // updates the DataWarehouseDictionary row of the current entity. Both values
                    // are written into the text by string.Format.
                    wsSql = string.Format(@"
                    SET NOCOUNT ON;
                    --Update the DealingProtocol
                    Update [DealingProtocol] WITH (ROWLOCK, UPDLOCK)
                        SET ReturnCode = {0}, [Return] = @Return
                            From [DealingProtocol] WHERE[RequestCode] = {1} AND[RequestCommand] LIKE @RequestCommand;

                    --Use MERGE to handle both update and insert for DataWarehouseDictionary
                    MERGE INTO[DataWarehouseDictionary] AS target
                        USING(SELECT @Entity_Key AS Entity_Key) AS source
                            ON target.Entity_Key = source.Entity_Key
                            WHEN MATCHED THEN
                                UPDATE SET
                                    [DataWarehouse_Key] = @DataWarehouse_Key,
                                    [MetadataDictionary] = @MetadataDictionary,
                                    [UpdatedAt] = GETDATE(),
                                    [UpdateMDictionary] = GETDATE()
                            WHEN NOT MATCHED THEN
                                INSERT([DataWarehouse_Key], [Entity_Key], [MetadataDictionary], [UpdatedAt], [CreatedAt], [UpdateMDictionary])
                                    VALUES(@DataWarehouse_Key, @Entity_Key, @MetadataDictionary, GETDATE(), GETDATE(), GETDATE());
                    SET NOCOUNT OFF;", 1, 7);

                    // For key 12 the command pattern is "%-rd 12 %". An empty vEntity_Key is sent
                    // as -1, and non-numeric text makes int.Parse throw FormatException.
                    SqlParameter[] wrkParams = new[]
                        {
               new SqlParameter("@Return", SqlDbType.VarChar) { Value = this.vDataSource_DictionaryMetadada },
                new SqlParameter("@RequestCommand", SqlDbType.VarChar) { Value = string.Format("%-rd {0} %", this.vDataSource_Key) },
                 new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = (string.IsNullOrEmpty(Default.vEntity_Key) ? -1 : int.Parse(Default.vEntity_Key)) },
                new SqlParameter("@MetadataDictionary", SqlDbType.VarChar) { Value = this.vDataSource_DictionaryMetadada },
                new SqlParameter("@DataWarehouse_Key", SqlDbType.Int) { Value = DSDataWarehouse.Key }
            };                   
                    // Runs only when there is dictionary text; the DW branch then returns without
                    // touching the DataSource table or the agent protocol.
                    MetaDataSystem.ExecuteNonQuery(wsSql, DSConstantArea.DefaultCommandTimeout, true, true, wrkParams);
                }                

                if (!string.IsNullOrEmpty(this.vDataSource_DictionaryMetadada))
                {
                    Default.DSUtilLog("              Saving information from the DataWarehouse.", "", Default.gAppCnstETLProdNam, 20, false, ds.tools.lib.DSLog.bDebug_on);
                }
                return;
            }

            if (!string.IsNullOrEmpty(this.vDataSource_DictionaryMetadada))
            {
                Default.DSUtilLog(string.Format("              Saving information from the {0} Key({1}) DataSource.", this.vDataSource_Name, this.vDataSource_Key), "", Default.gAppCnstETLProdNam, 20, false, DSLog.bDebug_on);
            }

            // An agent key of -1 stands for the master device. Only the process whose
            // EnvrmDeviceKey equals the resolved device writes the DataSource row.
            int devicePk = this.vDataSource_AgentDevice_Key;
            if (devicePk == -1)
            {
                devicePk = DSUtil.MasterDevicePK;
            }

            bool deviceIsHere = DSConstantArea.EnvrmDeviceKey == devicePk;
            if (deviceIsHere && !string.IsNullOrEmpty(this.vDataSource_DictionaryMetadada))
            {
                // The batch updates the row and then selects the server time. CONVERT style 126
                // gives an ISO 8601 string, char(23) cuts it at milliseconds, and the 'T' becomes
                // a space, matching the format VerifyOutdated parses.
                wsSql = @"UPDATE [DataSource]  SET [MetadataDictionary] = @MetadataDictionary, 
                                     [UpdateMDictionary] = GETDATE()  WHERE [DataSource_Key] = @DataSource_Key;
                            SELECT Replace(convert(char(23), GETDATE(), 126), 'T', ' ')";
                try
                {
                    // Whitespace-only text is sent as DSConstantArea.valueNullable instead of the
                    // blanks.
                    object wsMetadata = DSConstantArea.valueNullable;
                    if (vDataSource_DictionaryMetadada.Trim() != "")
                    {
                        wsMetadata = this.vDataSource_DictionaryMetadada;
                    }
                    SqlParameter[] wrkParams = {
                            new SqlParameter("@MetadataDictionary", SqlDbType.VarChar) { Value = wsMetadata },
                            new SqlParameter("@DataSource_Key", SqlDbType.Int) { Value = this.vDataSource_Key } };
                    // The returned server time becomes vDataSource_UpdateMDic, so a successful
                    // save also refreshes the stamp VerifyOutdated compares with.
                    this.vDataSource_UpdateMDic = MetaDataSystem.ExecuteScalar_String(wsSql, true, wrkParams);
                }
                catch (Exception er)
                {
                    // A failed save is reported through RefreshControl and logged with the SQL
                    // appended. Execution continues, so the agent protocol below is still cleared.
                    RefreshControl.SetMessageResult(string.Format("DS Error DSDatasource[0150,{0}]", DSToolkitBase.LineNumber()), false);
                    Default.DSUtilLog(RefreshControl.ComandResult, Default.GetExceptionInformation(er).ToString() + wsSql, Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on);
                }
            }            

            try
            {                
                // Runs for every non-DW source whether or not this process saved the row, passing
                // the dictionary text (possibly empty) with code 2. The pattern has no space
                // before the closing %, unlike the "%-rd {0} %" pattern used for DealingProtocol.
                DSSocket.ClearAgentProtocol(string.Format("%-rd {0}%", this.vDataSource_Key), 7, 0, 0, 2, this.vDataSource_DictionaryMetadada);
                // The source is marked Busy only after the clear call returns; if it throws, the
                // status stays as it was.
                this.vDataSource_Status = DataSourceStatus.Busy;
            }
            catch (Exception er)
            {
                Default.DSUtilLog("DS Error [380] - UpdateDatasource", Default.GetExceptionInformation(er).ToString() + wsSql, Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on);
            }
        }

        /// <summary>
        /// Maps the metadata dictionary of the datasource
        /// </summary>
        /// <param name="dataSourceKey">Key do DataSource a ser atualizado</param>
        public static void MappingDatasource(bool keepRoot, int dataSourceKey, string tableName = "", bool justTables = false)
        {
            // The UI watchdog stays off for the whole mapping and is switched back on in the
            // finally block, on every exit path including the early abort return.
            DSTimers.AsyncUICntrlUserWatchDog_Off();

            try
            {
                // An Unavailable source first gets a forced rebuild through VerifyOutdated. A
                // false result sets the generic communication error but does not stop the method;
                // only an abort does.
                if (!RefreshControl.IsAbortProcess() && Default.dicDataSource[(int)dataSourceKey].vDataSource_Status == DataSourceStatus.Unavailable)
                {
                    if (!VerifyOutdated((int)dataSourceKey))
                    {
                        RefreshControl.SetMessageResult(string.Format("[DS ERROR: 0404,{0}] There was an error communicating with the data source({1}).Check your credentials and try again.If this error persists, contact your data base administrator.", DSToolkitBase.LineNumber(), Default.dicDataSource[(int)dataSourceKey].vDataSource_Name), true);
                    }
                }
                if (RefreshControl.IsAbortProcess())
                {
                    return;
                }
                // Without keepRoot, the current dictionary is saved through UpdateDSetadataInfo
                // before mapping; after mapping it is saved a second time.
                if (!keepRoot)
                {
                    UpdateDSetadataInfo(dataSourceKey);
                }

                // For key 0 the loop walks every source but acts only on the entry whose key
                // equals 0, so it maps at most that one entry.
                if (dataSourceKey == 0)
                {

                    foreach (KeyValuePair<int, DSDatasource> ds in Default.dicDataSource)
                    {
                        if (dataSourceKey == ds.Key)
                        {
                            string wsResult = string.Empty;

                            // The database name is shown as the task subtitle before the mount
                            // call starts.
                            RefreshUIDisplay.DSTskTitleSup = ds.Value.vDataSource_DBName;

                            if (ds.Value.vDataSource_TypeID == 7)
                            {
                                DSControlMetaData.MountGenericRoot4GSheet(justTables, ref wsResult, ds.Value, tableName, true);
                            }
                            else
                            {
                                DSControlMetaData.MountGenericRoot(ref wsResult, ds.Value, justTables, tableName, true);
                            }
                        }
                    }
                }
                else
                {
                    // A key missing from dicDataSource throws here, and the catch turns that into
                    // the 0405 remap message.
                    DSDatasource ds = Default.dicDataSource[dataSourceKey];
                    string wsResult = string.Empty;

                    if (ds.vDataSource_TypeID == 7)
                    {
                        DSControlMetaData.MountGenericRoot4GSheet(justTables, ref wsResult, ds, tableName, true);
                    }
                    else
                    {
                        DSControlMetaData.MountGenericRoot(ref wsResult, ds, justTables, tableName, true);
                    }
                }

                // Saves the freshly mounted dictionary. For non-DW sources, UpdateDatasource also
                // clears the agent protocol and marks the source Busy.
                UpdateDSetadataInfo(dataSourceKey);

                // Because a successful non-DW save leaves the source Busy, this check mainly
                // applies to DW sources or when the save step did not run. An empty dictionary, or
                // one whose tables object is empty, counts as a failed mapping.
                if (Default.dicDataSource[(int)dataSourceKey].vDataSource_Status != DataSourceStatus.Busy)
                {
                    if (string.IsNullOrEmpty(Default.dicDataSource[(int)dataSourceKey].vDataSource_DictionaryMetadada)
                        || Default.dicDataSource[(int)dataSourceKey].vDataSource_DictionaryMetadada.Contains("tables\":{ }") 
                        || Default.dicDataSource[dataSourceKey].vDataSource_DictionaryMetadada.Contains("tables\":{}"))
                    {
                        string sMessage = string.Format("[DS ERROR: 0404,{0}] There was an error communicating with the data source({1}).Check your credentials and try again.If this error persists, contact your data base administrator.", DSToolkitBase.LineNumber(), Default.dicDataSource[(int)dataSourceKey].vDataSource_Name);
                        // A specific ErrorDictionaryMessage replaces the generic 0404 text when
                        // one is set.
                        if (!string.IsNullOrEmpty(Default.dicDataSource[dataSourceKey].ErrorDictionaryMessage))
                        {
                            sMessage = Default.dicDataSource[dataSourceKey].ErrorDictionaryMessage;
                        }
                        RefreshControl.MergeMessageResult(sMessage ?? "", true);
                        Default.DSUtilLog(RefreshControl.ComandResult, "", Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on);
                        // The message is wrapped in a ReturnErrorObject with code "-1" and
                        // serialized, then sent with -1 as the agent protocol result, so the
                        // requester receives the error text instead of a dictionary.
                        var errorInformation = new ReturnErrorObject { JsonReturn = sMessage, Code = "-1" };
                        string returnErrorInformation = JsonConvert.SerializeObject(errorInformation);
                        DSSocket.ClearAgentProtocol(string.Format("%-rd {0}%", dataSourceKey), 7, 0, 0, -1, returnErrorInformation);
                    }
                }
            }
            catch (Exception er)
            {
                string sMessage = string.Format("[DS ERROR: 0405,{0}] Error when trying to remap Datasource ({1} - {2}).", DSToolkitBase.LineNumber(), dataSourceKey, Default.dicDataSource[dataSourceKey].vDataSource_Name);
                // Exceptions whose message mentions cancel are not logged, but the 0405 message is
                // still set as the result in every case.
                if (!er.Message.ToLower().Contains("cancel"))
                {
                    Default.DSUtilLog(sMessage + " [With Cancel]", Default.GetExceptionInformation(er).ToString(), Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on);
                }
                RefreshControl.SetMessageResult(sMessage, true);
            }
            finally
            {
                // If no refresh steps remain, the run's object control is closed for
                // RunIDInstance_Old; otherwise the run is updated with codes 10 and 2 and stays
                // open.
                if (RefreshControl.DicRefreshSteps.Count == 0)
                {   // se no momento da finalizacao esta lisa estiver vazia forca o final do processo
                    DSSocket.CloseObjectControl(DSInstanceControl.RunIDInstance_Old);
                }
                else
                {
                    DSSocket.Update(Default.vEntity_Key, DSInstanceControl.RunIDInstance_Old, 10, 2, "0", "0", "");
                }
                DSTimers.AsyncUICntrlUserWatchDog_On();
            }
        }

        /// <summary>
        ///  verify if all dictonaries are outdated, 
        /// </summary>
        /// <param name="DataSource_Key"></param>
        /// <returns></returns>
        public static bool VerifyOutdated(int DataSource_Key)
        {
            // The key must exist in dicDataSource; the first line indexes it directly and throws
            // otherwise.
            Default.DSUtilLog("              Verify Outdated:" + Default.dicDataSource[DataSource_Key].vDataSource_Name, "", Default.gAppCnstETLProdNam, 20, false, ds.tools.lib.DSLog.bDebug_on);

            DSDatasource wds = Default.dicDataSource[DataSource_Key];

            // Rebuilds only when the dictionary is empty and the type is 2 or 7; every other case
            // returns false without doing anything.
            if (string.IsNullOrEmpty(wds.vDataSource_DictionaryMetadada))
            {
                if (wds.vDataSource_TypeID == 2 || wds.vDataSource_TypeID == 7) //check the Updated date for the DataSource in a specific Datasourceid
                {
                    // Compares the stored stamp and the current time to the minute. A stamp from
                    // the same clock minute skips the rebuild, which limits forced rebuilds to one
                    // per minute. A stamp that DateTime.Parse cannot read throws.
                    if (string.IsNullOrEmpty(wds.vDataSource_UpdateMDic) || DateTime.Parse(wds.vDataSource_UpdateMDic).ToString("yyyy-MM-dd HH:mm") != DateTime.Now.ToString("yyyy-MM-dd HH:mm"))
                    {
                        // The stamp is written before the rebuild starts, so a failed rebuild in
                        // the same minute is not retried at once.
                        Default.dicDataSource[DataSource_Key].vDataSource_UpdateMDic = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        return BuildNowDictionaryMetadada(DataSource_Key);
                    }
                }
            }
            return false;
        }

        public static bool BuildNowDictionaryMetadada(int DataSource_Key)
        {
            // d1 marks the start of the wait and d2 is moved forward on each pass of the polling
            // loop below.
            System.DateTime d1 = System.DateTime.Now;
            System.DateTime d2 = System.DateTime.Now;

            DSDatasource wds = Default.dicDataSource[DataSource_Key];
            // Setting status None before starting the task matters: MappingDatasource only calls
            // VerifyOutdated for an Unavailable source, so the nested mapping does not start
            // another rebuild.
            wds.vDataSource_Status = DataSourceStatus.None;
            wds.vDataSource_DictionaryMetadada = "";
            RefreshControl.ClearResult();

            Default.DSUtilLog("             Force Mapping Dictionary Metadada:" + Default.dicDataSource[DataSource_Key].vDataSource_Name, "", Default.gAppCnstETLProdNam, 20, false, ds.tools.lib.DSLog.bDebug_on);

            // Mapping runs on a pool thread while this thread polls. Both share the status, the
            // dictionary property and RefreshControl's result, and the shared cancel token can
            // stop the wait.
            System.Threading.Tasks.Task.Run(() => MappingDatasource(false, (int)wds.vDataSource_Key), Default.cancelToken.Token);

            do
            {
                // TimeSpan.Minutes is only the minutes part of the elapsed time (0 to 59), not the
                // total, so this compares that part with DefaultWaitingTimeMinutes. On timeout the
                // source is marked Unavailable.
                if ((d2 - d1).Minutes > DSConstantArea.DefaultWaitingTimeMinutes)
                {
                    wds.vDataSource_Status = DataSourceStatus.Unavailable;
                    Default.DSUtilLog("              Timeout the DataSource " + wds.vDataSource_Name, "", Default.gAppCnstETLProdNam, 20, false, ds.tools.lib.DSLog.bDebug_on);
                    return false;
                }

                // The checks run on the first pass before any sleep: any result text from
                // RefreshControl, an empty task subtitle, an Unavailable status or a cancelled
                // token each end the wait with false.
                if (!string.IsNullOrEmpty(RefreshControl.ComandResult))//error during updating the dictionary
                {
                    return false;
                }
                if (string.IsNullOrEmpty(RefreshUIDisplay.DSTskTitleInf))//error during updating the dictionary
                {
                    return false;
                }
                if (wds.vDataSource_Status == DataSourceStatus.Unavailable)
                {
                    return false;
                }
                try
                {
                    Default.cancelToken.Token.ThrowIfCancellationRequested();
                }
                catch (Exception)
                {
                    return false;
                }
                // Waits 30% of the default sleep between polls; with a DefaultTimeThreadSleep of
                // 1000 that is 300 ms.
                Thread.Sleep((int)(DSConstantArea.DefaultTimeThreadSleep * 0.3));
                d2 = System.DateTime.Now;
            } while (string.IsNullOrEmpty(wds.vDataSource_DictionaryMetadada));

            // True only once the mapping task has left non-empty dictionary text on this source.
            return true;
        }

       /// <summary>
       /// Clear information about a DataSource (entities)
       /// </summary>
       /// <param name="dataSourceKey">O Id do DataSource ao qual os metadados serao limpos</param>
        private static void ClearAllDictionaryMetadataInfoFromDataSources(int dataSourceKey = 0)
        {

            // A key missing from dicDataSource does nothing; the default 0 clears only an entry
            // stored under key 0.
            DSDatasource ds = Default.dicDataSource.ContainsKey(dataSourceKey) ? Default.dicDataSource[(int)dataSourceKey] : null;

            if (ds != null)
            {
                FormatDictionaryMetadataColumn(ds);
            }
        }

        /// <summary>
        /// Format a DataSource (entities) inforamtion
        /// </summary>
        /// <param name="dsd">O DataSource ao qual os metadados serao formatados</param>
        private static void FormatDictionaryMetadataColumn(DSDatasource dsd)
        {
            Default.DSUtilLog(string.Format("             Clearing information from the ({0}({1}) DataSource.", dsd.vDataSource_Name, dsd.vDataSource_Key), "", Default.gAppCnstETLProdNam, 20, false,ds.tools.lib.DSLog.bDebug_on);

            // Empties both copies of the metadata: the JSON text on the source and the tables of
            // the parsed root in metadataObj. The root object itself stays registered under its
            // key.
            dsd.vDataSource_DictionaryMetadada = string.Empty;

            if (Default.metadataObj.ContainsKey(dsd.vDataSource_Key))
            {
                Default.metadataObj[dsd.vDataSource_Key].tables.Clear();
                Default.metadataObj[dsd.vDataSource_Key].tables = new Dictionary<string, DsTable>();
            }
        }

        /// <summary>
        /// Form the Full Dictonary about the table
        /// </summary>
        /// <param name="dataSourceKey">O Id do DataSource ao qual os metadados serao formatados (default = Todos os DataSources)</param>
        private static void UpdateDSetadataInfo(int dataSourceKey = 0)
        {
            try
            {
                // A missing key gives null here.
                DSDatasource ds = Default.dicDataSource.ContainsKey(dataSourceKey) ? Default.dicDataSource[(int)dataSourceKey] : null;

                DSInstanceControl.CTL_UI_Refresh_On = true;
                
                // With a non-null source the test passes through its second clause, so the save
                // runs whenever the source exists. Any exception in this block is swallowed by the
                // empty catch, and the refresh flag is then left true.
                if (dataSourceKey == 0 || ds != null || string.IsNullOrEmpty(ds.dictionaryMetadata))
                {
                    ds.UpdateDatasource();
                }                

                DSInstanceControl.CTL_UI_Refresh_On = false;
            }
            catch
            {
            }
        }

        public static void RenewDataSource(int dsKey)
        {
            try
            {
                // Keys of 0 or below are ignored; a positive key missing from dicDataSource throws
                // and is only logged.
                if (dsKey > 0)
                {
                    // The watchdog is switched off here and not switched back on in this method.
                    // Connect relies on RefreshDataSourceFull, called right after, to turn it on
                    // again.
                    DSTimers.AsyncUICntrlUserWatchDog_Off();
                    DSDatasource wds = Default.dicDataSource[dsKey];
                    // Assigning null clears the dictionary; the getter then reads it back as "".
                    wds.vDataSource_DictionaryMetadada = null;
                    wds.vDataSource_ToolTip = null;

                    int iDevice = wds.vDataSource_AgentDevice_Key;

                    if (iDevice == -1)
                    {
                        // Only -1 means "no agent". In that case the master key is looked up, and
                        // the flag passed tells the lookup whether the admin UI runs with local
                        // execution.
                        iDevice = DSUtil.DSGetAgentMasterKey(DSConstantArea.UIADM_on && Default.vEntity_LocalExecution);
                    }

                    wds.IsDeviceHere = Default.IsDeviceHere(iDevice, Default.vEntity_LocalExecution);

                }
            }
            catch (Exception ex)
            {

                Default.DSUtilLog(string.Format( "DS Error [4484,{0}] - bDsRefresh_Click.",DSToolkitBase.LineNumber()), Default.GetExceptionInformation(ex).ToString() , Default.gAppCnstETLProdNam, 1, false, ds.tools.lib.DSLog.bDebug_on);
            }
        }

        public static void RefreshDataSourceFull(int dsKey) 
        {
            DSTimers.AsyncUICntrlUserWatchDog_Off();

            DSInstanceControl.RunIDInstance_Force = string.Empty;
            // Creates a new run id and a process key for this refresh. RunIDInstance_Force is
            // cleared first, and ResetInstance runs between NewInstance and CreateInstance.
            string runID = DSInstanceControl.NewInstance();
            string fullInstance = runID.Trim();
            DSInstanceControl.ResetInstance();
            long processKey = DSInstanceControl.CreateInstance();
            string logTitle = "Refresh Metadata in " + Default.dicDataSource[dsKey].vDataSource_Name;
            if (DSConstantArea.DebugMapMActive)
            {
                DSInstanceControl.RunIDInstance_Old = runID;
            }

            // Command options for the run. With async mode and a thread limit of 4, an instance id
            // X gives "-fi X -async 4".
            string commandParms = "-fi " + fullInstance + (DSConstantArea.bAsyncMode ? $" -async {DSConstantArea.DefaultAsyncThreadLimit}" : "");
            string agentDeviceFullName = "";
            /// init with MasterDeiceKey
            int agentDevice = Default.dicDataSource[dsKey].vDataSource_AgentDevice_Key > 0 ?
              Default.dicDataSource[dsKey].vDataSource_AgentDevice_Key : DSUtil.MasterDevicePK;
            agentDeviceFullName = DSUtil.DSAgentFullName(agentDevice);



            // Logs a device change when the fallback replaced a real configured value (for example
            // 0); a -1 setting changes silently.
            if (agentDevice != Default.dicDataSource[dsKey].vDataSource_AgentDevice_Key && Default.dicDataSource[dsKey].vDataSource_AgentDevice_Key != -1)
            {
                Default.DSUtilLog("            Device exchange ('" + Default.dicDataSource[dsKey].vDataSource_DeviceFullName + "' to " + agentDeviceFullName + ")", "_", Default.gAppCnstETLProdNam, 39, true, true, true);
            }
            bool deviceIsHere = Default.IsDeviceHere(agentDevice, Default.vEntity_LocalExecution);
            if (!deviceIsHere)
            {
                // A version mismatch on the remote agent is only logged as a warning; the request
                // is still queued.
                if (!DSUtil.DSAgentVersion(agentDevice, DSConstantArea.version))
                    Default.DSUtilLog($"[Warning :  {DSToolkitBase.LineNumber()} ] Remote process skip, Device({agentDeviceFullName}) not updated, check the version, there is a discrepancy between the applicant and the agent executing the process.", "", Default.gAppCnstETLProdNam, 39, false, false, false, true);
            }

            // First deletes earlier DealingProtocol rows of the same request code, entity and data
            // source pattern, so each source has one pending refresh row, and then inserts the new
            // one.
            string wsSql = @"
                    Delete [DealingProtocol] FROM [DealingProtocol] WITH (ROWLOCK) where [RequestCode] = @RequestCode and [Entity_Key] = @Entity_Key and [RequestCommand] like @RequestFind;
					INSERT INTO [DealingProtocol]
							 ([Entity_Key], [EntityID], DataSource_Key,[ReceivedAt_DT],[UpdatedAt],[CreatedAt], [RequestCode], [RequestCommand], [DeviceName],[AgentDevice_Key], [Status],[Demandant_PID],[Demandant_DeviceName],[RefreshRunID],ProcessRunID) values
							 (@Entity_Key,@EntityID,@DataSource_Key,Getdate(),Getdate(),Getdate(),@RequestCode,@RequestCommand, @DeviceName,@AgentDevice_Key,@Status,@PID,@DDeviceName,@RefreshRunID,@ProcessRunID);";
            // For a remote device, an AgentProtocol row is added as well, unless one with the same
            // request code, device and pattern is already at status 0.
            if (!deviceIsHere)//se o device nao é o atual faz o direcionamento da execucao 
            {
                wsSql += string.Format(@"
                    IF NOT EXISTS(Select 1 FROM [AgentProtocol] WITH (NOLOCK) where [RequestCode] = @RequestCode and 
                           [AgentDevice_Key] = @AgentDevice_Key and [RequestCommand] like @RequestFind and Status = {0}) 
					INSERT INTO [AgentProtocol]
							 ([Entity_Key],[EntityID],Job_Key,[LastRun_DT],[NextRun_DT],[RequestCode],[RequestCommand],[DeviceName],[AgentDevice_Key],[Status],[Enabled],RefreshRunID,ProcessRunID) values
							 (@Entity_Key,@EntityID,0,Getdate(),Getdate(),@RequestCode,@RequestCommand,@DeviceName,@AgentDevice_Key,@Status,@Enabled,@RefreshRunID,@ProcessRunID);",
                    0);
            }

            // int.Parse throws if vEntity_Key is empty or not numeric, and the exception is not
            // caught in this method.
            SqlParameter[] wrkParams = new[]
           {
                new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = int.Parse(Default.vEntity_Key) },
                new SqlParameter("@EntityID", SqlDbType.NVarChar, 200) { Value = Default.vEntity_EntityID },
                new SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value =  agentDevice },
                new SqlParameter("@DDeviceName", SqlDbType.NVarChar, 200) { Value = DSConstantArea.EnvrmFullNam },
                new SqlParameter("@DeviceName", SqlDbType.NVarChar, 200) { Value = agentDeviceFullName },
                new SqlParameter("@PID", SqlDbType.Int) { Value =  DSConstantArea.EnvrmProcessID  },
                 new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200) { Value = runID },
                new SqlParameter("@ProcessRunID", SqlDbType.BigInt) { Value =  processKey  },
                new SqlParameter("@DataSource_Key", SqlDbType.Int) { Value =  dsKey },
                new SqlParameter("@RequestCode", SqlDbType.Int) { Value =  (int)ReqCode.ReqCodeDsRefresh },
                new SqlParameter("@Enabled", SqlDbType.Int) { Value = 1 },
                new SqlParameter("@Status", SqlDbType.Int) { Value = 0 },
                new SqlParameter("@RequestFind", SqlDbType.NVarChar, 200) { Value = string.Format("%-rd {0} %", dsKey) },
                new SqlParameter("@RequestCommand", SqlDbType.NVarChar) { Value = string.Format("-e {0}{1} -rd {2} {3}", Default.vEntity_EntityID, (DSLog.bWriteLocalTXT ? $" -dk {agentDevice} R{DSToolkitBase.LineNumber()}" : "") ,dsKey, commandParms) }
            };
            MetaDataSystem.ExecuteNonQuery(wsSql, DSConstantArea.DefaultCommandTimeout, true, true, wrkParams);

            Default.DSUtilLog($"Transferring execution control Device {DSConstantArea.EnvrmFullNam}({DSConstantArea.EnvrmDeviceKey}) to {agentDeviceFullName}({agentDevice})", $"-e {Default.vEntity_EntityID}{(DSLog.bWriteLocalTXT ? $" -dk {agentDevice} R{DSToolkitBase.LineNumber()}" : "")} -rd {dsKey } {commandParms}", Default.gAppCnstETLProdNam, (int)ds.tools.lib.DSLog.DSLogType.Niche, true, ds.tools.lib.DSLog.bDebug_on);
            // The run id is swapped in only for the title log entry, so that entry is recorded
            // under the new run, and then the previous value is restored.
            string OldRunID = DSInstanceControl.RunIDInstance_Old;
            DSInstanceControl.RunIDInstance_Old = runID;
            Default.DSUtilLog(logTitle, "", Default.gAppCnstETLProdNam, (int)ds.tools.lib.DSLog.DSLogType.Normal, true, ds.tools.lib.DSLog.bDebug_on);
            DSInstanceControl.RunIDInstance_Old = OldRunID;
            if (deviceIsHere)
            {
                // A local device starts the instance in this process with the same command. Here
                // the -dk part depends on bDebug_on instead of bWriteLocalTXT.
                Default.StartDsInstance($"-e {Default.vEntity_EntityID}{(DSLog.bDebug_on ? $" -dk {agentDevice} R{DSToolkitBase.LineNumber()}" : "")} -rd {dsKey} {commandParms}");
            }
            Default.DSUtilLog($"Transferring execution control Device {DSConstantArea.EnvrmFullNam}({DSConstantArea.EnvrmDeviceKey}) to {agentDeviceFullName}({agentDevice })", $"-e {Default.vEntity_EntityID}{(DSLog.bWriteLocalTXT ? $" -dk {agentDevice} R{DSToolkitBase.LineNumber()}" : "")} -rd {dsKey } {commandParms}", Default.gAppCnstETLProdNam, (int)ds.tools.lib.DSLog.DSLogType.Niche, true, ds.tools.lib.DSLog.bDebug_on);
            // The source is marked Busy with an empty dictionary until the refreshed metadata
            // comes back.
            Default.dicDataSource[dsKey].vDataSource_Status = DataSourceStatus.Busy;
            Default.dicDataSource[dsKey].vDataSource_DictionaryMetadada = string.Empty;

            // The progress monitor follows the new run by its instance id and process key on the
            // chosen device, under the same log title.
            DatabaseObjects.Model.WebCommunication.StartProgressMonitor(fullInstance, processKey, agentDevice, logTitle);
            DSInstanceControl.CTL_UI_WDogEnabled = true;

            DSTimers.AsyncUICntrlUserWatchDog_On();
        }

        /// <summary>
        /// rotina de refresh do metadado agintando diretamente do agent device, é do tipo partial não verifica o protocolo 
        /// e é somente roda a refresh e trata as coisas no module GenericColumns
        /// </summary>
        public static void RefreshDataSourcePartial(int dsKey)
        {
            // Same setup as RefreshDataSourceFull: new run id, process key, device resolution and
            // version warning. Afterwards it only inserts a DealingProtocol row, with no delete of
            // earlier rows, no AgentProtocol row, no local start and no progress monitor.
            DSTimers.AsyncUICntrlUserWatchDog_Off();

            DSInstanceControl.RunIDInstance_Force = string.Empty;
            string runID = DSInstanceControl.NewInstance();
            string fullInstance = runID.Trim();
            DSInstanceControl.ResetInstance();
            long processKey = DSInstanceControl.CreateInstance();
            string logTitle = "Refresh Metadata in " + Default.dicDataSource[dsKey].vDataSource_Name;
            if (DSConstantArea.DebugMapMActive)
            {
                DSInstanceControl.RunIDInstance_Old = runID;
            }


            string commandParms = "-fi " + fullInstance + (DSConstantArea.bAsyncMode ? $" -async {DSConstantArea.DefaultAsyncThreadLimit}" : "");
            string agentDeviceFullName = "";
            /// init with MasterDeiceKey
            int agentDevice = Default.dicDataSource[dsKey].vDataSource_AgentDevice_Key > 0 ?
              Default.dicDataSource[dsKey].vDataSource_AgentDevice_Key : DSUtil.MasterDevicePK;
            agentDeviceFullName = DSUtil.DSAgentFullName(agentDevice);



            if (agentDevice != Default.dicDataSource[dsKey].vDataSource_AgentDevice_Key && Default.dicDataSource[dsKey].vDataSource_AgentDevice_Key != -1)
            {
                Default.DSUtilLog("            Device exchange ('" + Default.dicDataSource[dsKey].vDataSource_DeviceFullName + "' to " + agentDeviceFullName + ")", "_", Default.gAppCnstETLProdNam, 39, true, true, true);
            }

            bool deviceIsHere = Default.IsDeviceHere(agentDevice, Default.vEntity_LocalExecution);
            if (!deviceIsHere)
            {
                if (!DSUtil.DSAgentVersion(agentDevice, DSConstantArea.version))
                    Default.DSUtilLog($"[Warning :  {DSToolkitBase.LineNumber()} ] Remote process skip, Device({agentDeviceFullName}) not updated, check the version, there is a discrepancy between the applicant and the agent executing the process.", "", Default.gAppCnstETLProdNam, 39, false, false, false, true);
            }

            // With no delete first, calling this repeatedly adds one DealingProtocol row per call
            // for the same source.
            string wsSql = @"
					INSERT INTO [DealingProtocol]
							 ([Entity_Key], [EntityID], DataSource_Key,[ReceivedAt_DT],[UpdatedAt],[CreatedAt], [RequestCode], [RequestCommand], [DeviceName],[AgentDevice_Key], [Status],[Demandant_PID],[Demandant_DeviceName],[RefreshRunID],ProcessRunID) values
							 (@Entity_Key,@EntityID,@DataSource_Key,Getdate(),Getdate(),Getdate(),@RequestCode,@RequestCommand, @DeviceName,@AgentDevice_Key,@Status,@PID,@DDeviceName,@RefreshRunID,@ProcessRunID);";

            SqlParameter[] wrkParams = new[]
           {
                new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = int.Parse(Default.vEntity_Key) },
                new SqlParameter("@EntityID", SqlDbType.NVarChar, 200) { Value = Default.vEntity_EntityID },
                new SqlParameter("@AgentDevice_Key", SqlDbType.Int) { Value =  agentDevice },
                new SqlParameter("@DDeviceName", SqlDbType.NVarChar, 200) { Value = DSConstantArea.EnvrmFullNam },
                new SqlParameter("@DeviceName", SqlDbType.NVarChar, 200) { Value = agentDeviceFullName },
                new SqlParameter("@PID", SqlDbType.Int) { Value =  DSConstantArea.EnvrmProcessID  },
                 new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200) { Value = runID },
                new SqlParameter("@ProcessRunID", SqlDbType.BigInt) { Value =  processKey  },
                new SqlParameter("@DataSource_Key", SqlDbType.Int) { Value =  dsKey },
                new SqlParameter("@RequestCode", SqlDbType.Int) { Value =  (int)ReqCode.ReqCodeDsRefresh },
                new SqlParameter("@Enabled", SqlDbType.Int) { Value = 1 },
                new SqlParameter("@Status", SqlDbType.Int) { Value = 0 },
                new SqlParameter("@RequestFind", SqlDbType.NVarChar, 200) { Value = string.Format("%-rd {0}%", dsKey) },
                new SqlParameter("@RequestCommand", SqlDbType.NVarChar) { Value = string.Format("-e {0}{1} -rd {2} {3}", Default.vEntity_EntityID, (DSLog.bWriteLocalTXT ? $" -dk {agentDevice} R{DSToolkitBase.LineNumber()}" : "") ,dsKey, commandParms) }
            };
            MetaDataSystem.ExecuteNonQuery(wsSql, DSConstantArea.DefaultCommandTimeout, true, true, wrkParams);

            //Adicionado para disparar o processo somente no momento do Rerfesh
            Default.dicDataSource[dsKey].vDataSource_Status = DataSourceStatus.Busy;
            // Like the full refresh, this leaves the source Busy with an empty dictionary, and it
            // switches the watchdog back on before returning.
            Default.dicDataSource[dsKey].vDataSource_DictionaryMetadada = string.Empty;
            DSInstanceControl.CTL_UI_WDogEnabled = true;
            DSTimers.AsyncUICntrlUserWatchDog_On();

        }


        /// <summary>
        /// Procedimento para atualizar a ultima versao do dicionario do dataSource ou do Datawarehouse
        /// </summary>
        /// <param name="dsKey"></param>
        public static void RefreshDataSourceDictionary(int dsKey)
        {
            try
            {
                //Ao término do processo de atualização do dicionário com sucesso a propriedade [DealingProtocol].[ReturnCode] deverá receber o valor 0.
                string wsSql = string.Format(@"
                                Update [DealingProtocol] WITH (ROWLOCK, UPDLOCK) SET ReturnCode = {0}, RefreshRunID = @RefreshRunID, 
                                        PID = {1} ,ProcessRunID = {2} ,[AgentDevice_Key] ={3} 
                                        From [DealingProtocol]  Where {4};
                                 UPDATE [AgentProtocol] WITH (ROWLOCK, UPDLOCK) SET [Status] = {5}, 
                                            [Comment] = 'R{6}|{7}'
                                         From [AgentProtocol]  WHERE {8}",
                                0,
                                DSConstantArea.EnvrmProcessID,
                                DSInstanceControl.DSProcessRunID,
                                DSConstantArea.EnvrmDeviceKey,
                                RefreshControl.DealingProtocolKey > 0 ? $@"
                                        DealingProtocol_Key = {RefreshControl.DealingProtocolKey}" :
                                $@"
                                        [RequestCode] = {((int)ReqCode.ReqCodeDsRefresh)} and 
                                        [Entity_Key] = @Entity_Key and 
                                        [RequestCommand] like @RequestCommand",
                                (int)Status.Success,
                                DSToolkitBase.LineNumber(),
                                RefreshControl.AgentProtocolKey,
                                RefreshControl.AgentProtocolKey > 0 ? $@"
                                    [Status]<>{(int)Status.Success} and [AgentProtocol_Key] = {RefreshControl.AgentProtocolKey};" : $@"
                                    [Status]<>{(int)Status.Success} and [RequestCode] = {(int)ReqCode.ReqCodeDsRefresh} and 
                                    [RequestCommand] like @RequestCommand;");


                SqlParameter[] wrkParams = new[]
                    {
                new SqlParameter("@EntityID", SqlDbType.NVarChar, 200) { Value = Default.vEntity_EntityID },
                 new SqlParameter("@DDeviceName", SqlDbType.NVarChar, 200) { Value = DSConstantArea.EnvrmFullNam },
                 new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200) { Value =DSInstanceControl.RunIDInstance_Old },                
                new SqlParameter("@RequestCommand", SqlDbType.NVarChar, 200) { Value = string.Format("% {0} %", dsKey) },
                new SqlParameter("@Entity_Key", SqlDbType.NVarChar, 200) { Value = (object)Default.vEntity_Key ?? DBNull.Value }
            };
                MetaDataSystem.ExecuteNonQuery(wsSql, DSConstantArea.DefaultCommandTimeout, true, true, wrkParams);

                // The agent device list is loaded on first use if it is empty.
                if (DSUtil.dicAgentDeviceList.Count == 0)
                {
                    Default.GetAgentDevice();
                }

                // Key 1 rebuilds the virtual DW entry; any other key missing from dicDataSource is
                // loaded first, so the indexer below finds it.
                if (dsKey == 1)
                {
                    Default.AssignVirtualDw(true);
                }
                else if (!Default.dicDataSource.ContainsKey(dsKey))
                {
                    Default.FillDictionaryDatasource(dsKey);
                }

                // Status None makes sure MappingDatasource does not take the Unavailable path and
                // start a forced rebuild.
                Default.dicDataSource[dsKey].vDataSource_Status = DataSourceStatus.None;
                CallMappingDatasourceFullStatic(dsKey);

                // After mapping, the agent protocol for this source is cleared with code 2 and
                // empty text. Any exception in the method is swallowed by the empty catch.
                DSSocket.ClearAgentProtocol(string.Format("%-rd {0}%", dsKey), 7, 0, 0, 2, "");
            }
            catch
            {
            }
        }

        public static void CallMappingDatasourceFullStatic(int dsKey)
        {
            try
            {
                // An abort returns before the refresh flag is raised, so the reset at the end is
                // skipped too.
                if (RefreshControl.IsAbortProcess())
                {
                    return;
                }

                DSInstanceControl.CTL_UI_Refresh_On = true;
                // Maps without keeping the root and with justTables set, then fills the column
                // list from the result.
                MappingDatasource(false, (int)dsKey, "", true);
                Default.DSPopulateColumnList(dsKey);

                // The getter never returns null, so Trim is always callable. Blank text means
                // mapping produced nothing, and no save is made.
                if (!string.IsNullOrEmpty(Default.dicDataSource[dsKey].vDataSource_DictionaryMetadada.Trim()))
                {
                    Default.dicDataSource[dsKey].UpdateDatasource();
                }
            }
            catch (Exception er)
            {
                Default.DSUtilLog("DS Error [8199] - CallMappingDatasourceFullStatic -" + er.Message, Default.GetExceptionInformation(er).ToString(), Default.gAppCnstETLProdNam, 1, false, ds.tools.lib.DSLog.bDebug_on);
            }
            // Runs after both success and a logged failure, so the UI refresh flag is lowered in
            // both cases.
            DSInstanceControl.CTL_UI_Refresh_On = false;
        }

        public static void Connect(int dsKey)
        {
            // The order matters: the old result is cleared, RenewDataSource clears the dictionary
            // and resolves the device, and the full refresh then queues and starts the run. The
            // flags after it mark the data source change for other parts of the program.
            RefreshControl.ClearResult();
            RenewDataSource(dsKey);
            RefreshDataSourceFull(dsKey);
            Default.ConfirmReturn = true;
            Default.changeDataSource = -1;
            DSVariableArea.HasDataSourceChange = true;
        }


    }
}
