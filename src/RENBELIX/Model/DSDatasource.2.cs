/*
 * Holds the settings of one data source and moves its metadata dictionary between three places:
 * JSON text on this object, GenericRoot objects in the shared cache Default.metadataObj, and the
 * metadata database. Instance methods convert that JSON to and from GenericRoot. They write it to
 * the DataSource table, or to DataWarehouseDictionary when vDataSource_isDW is set, and update the
 * matching DealingProtocol and AgentProtocol rows. The static refresh methods queue a request
 * whose command carries "-rd {key}" for the chosen agent device. RefreshDataSourceDictionary later
 * claims that request, maps the source through MappingDatasource and saves the result through
 * UpdateDSetadataInfo and UpdateDatasource. These methods read and change shared static state:
 * Default.dicDataSource, RefreshControl messages, and the DSInstanceControl and DSTimers watchdog
 * flags. A method that turns the UI watchdog off turns it back on before it returns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Win32;

using ds.tools.lib;

using Microsoft.Data.SqlClient;

using Newtonsoft.Json;

using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;

namespace EvveRo.RENBELIX.Model
{
    /// <summary>
    /// One data source's configuration. The static methods look instances up in
    /// Default.dicDataSource by vDataSource_Key, and sorting through IComparable orders by that
    /// same key.
    /// </summary>
    public class DSDatasource : System.IComparable<DSDatasource>
    {
        #region Properties

        public Dictionary<string, DSStatement> statements;

        public string vDataSource_ConnectionStrings { get; set; }
        public bool BulkCopyColumnMappings { get; set; }
        public bool BulkCopySpecialOpen { get; set; }
        public string vDataSource_InstanceName { get; set; } = "";
        public string vDataSource_Databasename { get; set; } = "";
        /// <summary>
        /// Starts at 1 for every new instance. Nothing in this class changes it.
        /// </summary>
        public int vDataSource_TagIn { get; set; } = 1;

        private string _vDataSource_Schema = null;
        public string vDataSource_Schema {
            // A null schema reads back as an empty string, so callers can concatenate or compare
            // it without a null check, even after assigning null.
            get { return _vDataSource_Schema != null ? _vDataSource_Schema : ""; }
            set { _vDataSource_Schema = value; }
        }
        

        public string vDataSource_Alias { get; set; }
        public string vDataSource_ServerName { get; set; }
        public string vDataSource_DBName { get; set; }
        public string vDataSource_ODBC_DNS { get; set; }
        public string vDataSource_ExcelFilePath { get; set; }
        public string vDataSource_OURL { get; set; }
        public string vDataSource_OSchema { get; set; }
        public string vDataSource_Username { get; set; }
        public string vDataSource_Password { get; set; }
        public int vDataSource_AutenticationType { get; set; }
        public bool vDataSource_PwdLocked { get; set; }
        public string vDataSource_CsvFilePath { get; set; }
        public string vDataSource_CsvFileDelimiter { get; set; }
        public string vDataSource_Name { get; set; }
        public int vDataSource_ExcelFileVersion { get; set; }
        public int vDataSource_FileHeader { get; set; }
        public int vDataSource_ORead { get; set; }
        public int vDataSource_OPause { get; set; }
        public int vDataSource_TypeID { get; set; }
        public int vDataSource_CsvFileHeader { get; set; }
        public int vDataSource_CsvFileType { get; set; }
        
        public string vDataSource_AccessFilePath { get; set; }
        public int vDataSource_AccessFileVersion { get; set; }
        public int vDataSource_Key { get; set; }
        public bool vDataSource_isDW { get; set; }
        public string sDataSource_Description { get; set; }
        public string vDataSource_DelimiterLeftChar { get; set; }
        public string vDataSource_DelimiterRightChar { get; set; }
        public int vDataSource_DelimiterTableName { get; set; }
        public int vDataSource_DelimiterColumnName { get; set; }
        public string vDataSource_DeviceFullName { get; set; } = string.Empty;
        public string vDataSource_GSpredsheetID { get; set; }
        public string ErrorDictionaryMessage { get; set; } = string.Empty;

        /// <summary>
        /// Backing store for the metadata JSON. UpdateDSetadataInfo(int) reads it directly,
        /// bypassing the null-to-empty mapping of the public property.
        /// </summary>
        private string dictionaryMetadata { get; set; }
        /// <summary>
        /// JSON text of a GenericRoot (a "tables" map of DsTable entries). The getter turns null
        /// into "". RenewDataSource assigns null, yet later calls such as .Trim() in
        /// CallMappingDatasourceFullStatic or .Replace in JsonToDSRoot still get a string. Most
        /// refresh paths treat an empty value as "not mapped yet".
        /// </summary>
        public string vDataSource_DictionaryMetadada
        {
            get { return dictionaryMetadata != null ? dictionaryMetadata : ""; }
            set
            {
                dictionaryMetadata = value;
            }
        }
        /// <summary>
        /// Text returned by the SELECT in UpdateDatasource: the server time converted with style
        /// 126 into char(23), with the 'T' replaced by a space, giving the form yyyy-MM-dd
        /// hh:mm:ss.mmm. VerifyOutdated parses it back with DateTime.Parse and also overwrites it
        /// with the local time.
        /// </summary>
        public string vDataSource_UpdateMDic { get; set; }
        public string vDataSource_OdataLoadDSTypeXML { get; set; }
        public string vDataSource_OdataLoadDSCharOffset { get; set; }
        private DataSourceStatus _vDataSource_Status;
        /// <summary>
        /// Static, so a single value is shared by every instance. It is separate from the
        /// per-instance vDataSource_ConnectionStrings property.
        /// </summary>
        public static string sDataSource_ConnectionStrings = string.Empty;
        /// <summary>
        /// Drives the refresh flow. UpdateDatasource sets Busy after a protocol update succeeds.
        /// MappingDatasource skips its empty-dictionary error while Busy.
        /// BuildNowDictionaryMetadada sets Unavailable on timeout, and a status of Unavailable
        /// makes MappingDatasource try VerifyOutdated.
        /// </summary>
        public DataSourceStatus vDataSource_Status
        {
            get { return _vDataSource_Status; }
            set { _vDataSource_Status = value; }
        }
        /// <summary>
        /// Agent device that runs this source. UpdateDatasource and RenewDataSource treat only -1
        /// as "use the master device". The RefreshDataSourceFull overloads fall back to the master
        /// for any value of 0 or less.
        /// </summary>
        public int vDataSource_AgentDevice_Key { get; set; }
        /// <summary>
        /// Set by RenewDataSource from Default.IsDeviceHere for the resolved device.
        /// </summary>
        public bool IsDeviceHere { get; set; }
        public bool vDataSource_AllowUnsafeDownload { get; set; }
        public int vDataSource_CsvFlatFile { get; set; }
        public bool vDataSource_TrustServerCertificate { get; set; }
        public int vDataSource_Encrypt { get; set; }
        public string vDataSource_TenantID { get; set; }
        public string vDataSource_ClientID { get; set; }
        public string vDataSource_SecretID { get; set; }
        public int vDataSource_Timeout { get; set; }
        public string vDataSource_ToolTip { get; set; }
        public string vDataSource_SqlConString { get; set; } = string.Empty;
        /// <summary>
        /// Static default of 140, shared by all instances. It is distinct from the per-instance
        /// vDataSource_Timeout.
        /// </summary>
        public static int Timeout { get; set; } = 140;
        public int vDataSource_DefaultForTypeID { get; internal set; }
        public string vDataSource_ApiExMainJson { get; internal set; }
        public string vDataSource_ApiExColumnsJson { get; internal set; }
        public string vDataSource_Out_Schema { get; set; } = string.Empty;

        /// <summary>
        /// A null argument sorts before this instance (returns 1). Otherwise the order is the
        /// integer order of vDataSource_Key, so two instances with equal keys compare as equal.
        /// </summary>
        int IComparable<DSDatasource>.CompareTo(DSDatasource other)
        {
            if (other == null) return 1;
            return this.vDataSource_Key.CompareTo(other.vDataSource_Key);
        }

        #endregion

        #region Constructor Singleton
        
        /// <summary>   Default constructor. </summary>
        public DSDatasource()
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// Works in one of two modes. Without forceSendRoot, it merges the tables from the stored
        /// JSON into groot and leaves the stored JSON unchanged. With forceSendRoot, it drops every
        /// table in groot that has no fields, serializes the rest and replaces the stored JSON.
        /// Example: groot holds tables A (3 fields) and B (0 fields) and the call is forced. The
        /// stored JSON then contains only A, and B's showName is recorded in fieldsTo.
        /// </summary>
        public void DSRootToJson(GenericRoot groot, bool forceSendRoot = false)
        {
            // A null root or one with no tables ends the call before logging, so an empty mapping
            // never overwrites the stored dictionary.
            if (groot == null || groot.tables.Count == 0) return;
            // Collects the show names of removed tables. It is used only in the error log below,
            // so a failure reports which tables had already been dropped.
            System.Text.StringBuilder fieldsTo = new System.Text.StringBuilder();
            Default.DSUtilLog(string.Format("              Serializing the DataSource Key({0}) - DSRootToJson", groot.PK), "", DSConstantArea.ETLExecutableName, 20, false, DSLog.bDebug_on);     

            try
            {
                // The merge runs only when not forced and JSON is present. A forced call therefore
                // never pulls tables from the previous dictionary back into groot.
                if (!forceSendRoot && !string.IsNullOrEmpty(this.vDataSource_DictionaryMetadada))
                {
                    var dicMetadata = JsonConvert.DeserializeObject<GenericRoot>(this.vDataSource_DictionaryMetadada);
                    foreach (var item in dicMetadata.tables)
                    {
                        // Entries already in groot win. A stored table is added only when groot
                        // lacks its key.
                        if (!groot.tables.ContainsKey(item.Key)) groot.tables.Add(item.Key, item.Value);
                    }
                }

                if (forceSendRoot)
                {
                    // Keys are gathered first and removed afterwards, because removing entries
                    // from a Dictionary while enumerating it throws InvalidOperationException.
                    var tempCollect = new List<string>();
                    foreach (KeyValuePair<string, DsTable> element in groot.tables)
                    {
                        if (element.Value.fields.Count == 0)
                        {
                            fieldsTo.Append(element.Value.showName + ",");
                            tempCollect.Add(element.Key);
                        }
                    }

                    tempCollect.ForEach(t =>
                   {
                       groot.tables.Remove(t);
                   });


                    var json = JsonConvert.SerializeObject(groot);
                    // The "[?" to "[" rewrite is applied again by every reader in this class
                    // before deserializing, so text written here and text read back go through the
                    // same substitution.
                    this.vDataSource_DictionaryMetadada = json.Replace("[?", "[");
                }

            }
            catch (Exception err)
            {
                // Errors are logged and swallowed. If serialization fails, the stored dictionary
                // keeps its previous value while groot may already have lost its empty tables.
                Default.DSUtilLog(
                    string.Format("DS Error DSDatasource [0109,{0}] - fields: {1}", DSToolkitBase.LineNumber(183), fieldsTo)
                    , Default.GetExceptionInformation(err)
                    , DSConstantArea.ETLExecutableName
                    , 1
                    , true
                    , DSLog.bDebug_on, false, true);
            }
        }

        /// <summary>    Deserializes a Json </summary>
        public void JsonToDSRoot()
        {
            // Parses this instance's JSON into a GenericRoot and stores it in Default.metadataObj
            // under this data source's key, replacing any cached root for that key.
            try
            {
                // The normalized text is written back to the property, not just used locally. An
                // empty PropertyRef array, with or without a space after the colon, becomes an
                // empty object, and "[?" becomes "[", matching what the other readers do.
                this.vDataSource_DictionaryMetadada = this.vDataSource_DictionaryMetadada.Replace("\"PropertyRef\": []", "\"PropertyRef\": {}").Replace("\"PropertyRef\":[]", "\"PropertyRef\": {}").Replace("[?", "[");

                var dicMetadata = JsonConvert.DeserializeObject<GenericRoot>(this.vDataSource_DictionaryMetadada);
                // Json.NET returns null when the text holds no JSON, for example the "" that the
                // getter gives for an unset dictionary. In that case the cache is left untouched.
                if (dicMetadata != null)
                {
                    // Forces the root's PK to match this object. JSON copied from source 5 into
                    // source 9 is therefore cached under 9, and the key and the PK inside the
                    // cached object always agree.
                    if (dicMetadata.PK != this.vDataSource_Key)
                        dicMetadata.PK = this.vDataSource_Key;

                    string ltext = string.Empty;
                    // Looks up the name only for the log line. A missing dictionary entry throws
                    // inside the empty catch and leaves ltext as "".
                    try { ltext = Default.dicDataSource[dicMetadata.PK].vDataSource_Name + " ,"; } catch { }
                    Default.DSUtilLog(
                        string.Format("              Deserializing the DataSource {0}Key({1}) - JsonToDSRoot1", ltext, dicMetadata.PK)
                        , ""
                        , DSConstantArea.ETLExecutableName
                        , 20, false, DSLog.bDebug_on);

                    // Insert-or-replace, so calling this repeatedly for the same key keeps a
                    // single cached root, the latest one.
                    if (!Default.metadataObj.ContainsKey(dicMetadata.PK))
                        Default.metadataObj.Add(dicMetadata.PK, dicMetadata);
                    else
                        Default.metadataObj[dicMetadata.PK] = dicMetadata;
                }
            }
            catch (Exception err)
            {
                // Parse errors are logged and not rethrown, and no cache entry is written for that
                // call.
                Default.DSUtilLog(
                    string.Format("DS Error DSDatasource[0110,{0}] - {1}"
                    , DSToolkitBase.LineNumber(223), err.Message)
                    , Default.GetExceptionInformation(err)
                    , DSConstantArea.ETLExecutableName
                    , 1, true, DSLog.bDebug_on);
            }
        }

        /// <summary>    Deserializes a Json </summary>
        public static void JsonToDSRoot(int dsKey, string dicMetadata)
        {
            // Static form that takes the key and JSON explicitly. It never touches an instance
            // property, and it does not reset the PK inside the parsed JSON to dsKey.
            try
            {
                string ltext = string.Empty;
                try { ltext = Default.dicDataSource[dsKey].vDataSource_Name + " ,"; } catch { }
                // Same normalization as the instance method. A null dicMetadata throws here and is
                // handled by the outer catch.
                dicMetadata = dicMetadata.Replace("\"PropertyRef\": []", "\"PropertyRef\": {}").Replace("\"PropertyRef\":[]", "\"PropertyRef\": {}").Replace("[?", "[");

                // Placeholder root that carries only the key. It is cached when the text turns out
                // to be an error message rather than a dictionary.
                GenericRoot objMetadata = new GenericRoot() { PK = dsKey };
                // Case-insensitive test. Text such as "DS Error DSDatasource[...]" is never
                // parsed; instead the empty placeholder replaces whatever was cached for dsKey, so
                // the key's tables become empty.
                if (!dicMetadata.ToLower().Contains("ds error"))
                {
                    objMetadata = JsonConvert.DeserializeObject<GenericRoot>(dicMetadata);
                    // The indexer adds or overwrites, so this branch needs no ContainsKey test.
                    Default.metadataObj[dsKey] = objMetadata;
                }
                else
                {
                    if (!Default.metadataObj.ContainsKey(dsKey))
                        Default.metadataObj.Add(dsKey, objMetadata);
                    else
                        Default.metadataObj[dsKey] = objMetadata;
                }

            }
            catch (Exception err)
            {
               Default.DSUtilLog(
                string.Format("DS Error DSDatasource [0135,{0}] - {1}"
                , DSToolkitBase.LineNumber(255), err.Message)
                , Default.GetExceptionInformation(err)
                , DSConstantArea.ETLExecutableName
                , 1, true, DSLog.bDebug_on);

            }
        }


        /// <summary>    Deserializes a Json,  </summary>
        /// 
        /// <param name="metadataDictionary">   Metadata Dictionary. </param>
        /// 
        /// <returns>    <see cref="T:EvveRo.DSC.Model.GenericRoot"/>. </returns>
        public static GenericRoot JsonToGenericRoot(int dsKey, string metadataDictionary)
        {
            // Stays null unless deserialization succeeds. Callers get null both for unparsable
            // text and for text that holds no JSON, and must check for it.
            GenericRoot metadataGeneric = null;
            try
            {
                string ltext = string.Empty;
                try { ltext = Default.dicDataSource[dsKey].vDataSource_Name + " ,"; } catch { }
                // Logged at level 80 and governed by DSLog.bDebug_Mapping, unlike the level-20
                // messages of the other readers.
                Default.DSUtilLog(string.Format("              Deserializing the DataSource {0}Key({1}) - JsonToDSRoot2", ltext, dsKey), "", DSConstantArea.ETLExecutableName, 80, DSLog.bDebug_Mapping, DSLog.bDebug_on);

                // Same PropertyRef and "[?" normalization as the other readers. Unlike
                // JsonToDSRoot, the result is returned only and not placed in Default.metadataObj.
                metadataDictionary = metadataDictionary.Replace("\"PropertyRef\": []", "\"PropertyRef\": {}").Replace("\"PropertyRef\":[]", "\"PropertyRef\": {}").Replace("[?", "[");
                metadataGeneric = JsonConvert.DeserializeObject<GenericRoot>(metadataDictionary);
            }
            catch (Exception err)
            {
                Default.DSUtilLog(
                    String.Format("DS Error JsonToGenericRoot[0135,{0}]", DSToolkitBase.LineNumber(275))
                    , Default.GetExceptionInformation(err)
                    , DSConstantArea.ETLExecutableName
                    , 1
                    , true
                    , DSLog.bDebug_on, false, false);
            }
            // Null when an exception was logged above.
            return metadataGeneric;
        }

        /// <summary>    Copy of DataSource. </summary>
        /// 
        /// <param name="datasourceCopy">   Copy of datasource. </param>
        public void Copy(DSDatasource datasourceCopy)
        {
            // Copies the key first and then every field that CopyNoPK handles, so the target
            // becomes an identity-preserving copy of those settings.
            datasourceCopy.vDataSource_Key = this.vDataSource_Key;
            CopyNoPK(datasourceCopy);
        }

        /// <summary>    Copy of dataSource no PK. </summary>
        /// 
        /// <param name="datasourceCopy">   Copy of datasource. </param>
        public void CopyNoPK(DSDatasource datasourceCopy)
        {
            // Copies only the properties listed here. Properties not listed keep the target's own
            // values, for example status, isDW, AgentDevice_Key, InstanceName, Schema, Out_Schema,
            // the Tenant, Client and Secret IDs, and the encryption and timeout settings.
            datasourceCopy.vDataSource_ServerName = this.vDataSource_ServerName;
            datasourceCopy.vDataSource_DBName = this.vDataSource_DBName;
            datasourceCopy.vDataSource_ODBC_DNS = this.vDataSource_ODBC_DNS;
            datasourceCopy.vDataSource_ExcelFilePath = this.vDataSource_ExcelFilePath;
            datasourceCopy.vDataSource_OURL = this.vDataSource_OURL;
            datasourceCopy.vDataSource_OSchema = this.vDataSource_OSchema;
            datasourceCopy.vDataSource_Username = this.vDataSource_Username;
            datasourceCopy.vDataSource_Password = this.vDataSource_Password;
            datasourceCopy.vDataSource_AutenticationType = this.vDataSource_AutenticationType;
            datasourceCopy.vDataSource_PwdLocked = this.vDataSource_PwdLocked;
            datasourceCopy.vDataSource_CsvFilePath = this.vDataSource_CsvFilePath;
            datasourceCopy.vDataSource_CsvFileDelimiter = this.vDataSource_CsvFileDelimiter;
            datasourceCopy.vDataSource_ExcelFileVersion = this.vDataSource_ExcelFileVersion;
            datasourceCopy.vDataSource_FileHeader = this.vDataSource_FileHeader;
            datasourceCopy.vDataSource_ORead = this.vDataSource_ORead;
            datasourceCopy.vDataSource_OPause = this.vDataSource_OPause;
            datasourceCopy.vDataSource_TypeID = this.vDataSource_TypeID;
            datasourceCopy.vDataSource_CsvFileHeader = this.vDataSource_CsvFileHeader;
            datasourceCopy.vDataSource_CsvFileType = this.vDataSource_CsvFileType;
            datasourceCopy.vDataSource_CsvFlatFile = this.vDataSource_CsvFlatFile;
            datasourceCopy.sDataSource_Description = this.sDataSource_Description;
            datasourceCopy.vDataSource_ConnectionStrings = this.vDataSource_ConnectionStrings;
            datasourceCopy.vDataSource_Alias = this.vDataSource_Alias;

            datasourceCopy.vDataSource_Name = this.vDataSource_Name;

            datasourceCopy.vDataSource_AccessFilePath = this.vDataSource_AccessFilePath;
            datasourceCopy.vDataSource_AccessFileVersion = this.vDataSource_AccessFileVersion;
            datasourceCopy.vDataSource_DelimiterLeftChar = this.vDataSource_DelimiterLeftChar;
            datasourceCopy.vDataSource_DelimiterRightChar = this.vDataSource_DelimiterRightChar;
            datasourceCopy.vDataSource_DelimiterTableName = this.vDataSource_DelimiterTableName;
            datasourceCopy.vDataSource_DelimiterColumnName = this.vDataSource_DelimiterColumnName;
            datasourceCopy.vDataSource_GSpredsheetID = this.vDataSource_GSpredsheetID;
            // Copies the JSON text only. The GenericRoot cached in Default.metadataObj stays keyed
            // by the source's own key and is not duplicated.
            datasourceCopy.vDataSource_DictionaryMetadada = this.vDataSource_DictionaryMetadada;
            datasourceCopy.vDataSource_DeviceFullName = this.vDataSource_DeviceFullName;
        }


        /// <summary>   Atualiza DataSource. </summary>
        /// <param name="Status">   The status. </param>
        public void UpdateDatasource(int Status)
        {
            // Set to true here and not cleared by this method. UpdateDSetadataInfo(int, int)
            // clears it after this call returns.
            DSInstanceControl.Active_Refresh = true;

            // A data-warehouse source saves its dictionary per entity into DataWarehouseDictionary
            // and does not touch the DataSource table or the DSSocket protocol update in the else
            // branch.
            if (vDataSource_isDW)
            {
                string query = string.Empty;
                string jsonXML = string.Empty;

                if (!string.IsNullOrEmpty(this.vDataSource_DictionaryMetadada))
                {
                    // One batch. It first writes the return code and the dictionary into the
                    // matching DealingProtocol row, using the exact row when
                    // RefreshControl.DealingProtocolKey is set and otherwise the request code plus
                    // the command pattern. Then it updates DataWarehouseDictionary for the entity.
                    // @@ROWCOUNT reads the count of that UPDATE, not the DealingProtocol one, so
                    // the INSERT runs only when the entity has no dictionary row yet.
                    query = $@"
                    SET NOCOUNT ON;
                    --Update the DealingProtocol
                    Update [DealingProtocol] WITH (ROWLOCK, UPDLOCK)
                        SET ReturnCode = {Status}, 
                                [Return] = @Return
                            From [DealingProtocol] 
                                WHERE {(RefreshControl.DealingProtocolKey > 0
                                            ? $@"
                                     DealingProtocol_Key = {RefreshControl.DealingProtocolKey}"
                                            : $@"
                                         [RequestCode] = {(int)Add_Activity_Code.AddRefreshDataSourceLista} AND 
                                     ([RequestCommand] LIKE @RequestCommand OR [RequestCommand] LIKE @RequestCommand + '[^0-9]%')")};

                     UPDATE DataWarehouseDictionary
                        SET 
                            DataWarehouse_Key  = @DataWarehouse_Key,
                            MetadataDictionary = @MetadataDictionary,
                            UpdatedAt          = GETDATE(),
                            UpdateMDictionary  = GETDATE()
                        WHERE Entity_Key = @Entity_Key;

                        IF @@ROWCOUNT = 0
                        BEGIN
                            INSERT INTO DataWarehouseDictionary (
                                DataWarehouse_Key,
                                Entity_Key,
                                MetadataDictionary,
                                UpdatedAt,
                                CreatedAt,
                                UpdateMDictionary
                            )
                            VALUES (
                                @DataWarehouse_Key,
                                @Entity_Key,
                                @MetadataDictionary,
                                GETDATE(),
                                GETDATE(),
                                GETDATE()
                            );
                        END;

                    SET NOCOUNT OFF;";

                    // With key 7, @RequestCommand becomes "%-rd 7". It matches the "-rd 7" command
                    // written by RefreshDataSourceFull, at the end or followed by a non-digit.
                    var parameters = new[] {
                            new SqlParameter("@Return", SqlDbType.VarChar) { Value = this.vDataSource_DictionaryMetadada },
                            new SqlParameter("@RequestCommand", SqlDbType.VarChar) { Value = string.Format("%-rd {0}", this.vDataSource_Key) },
                            new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = string.IsNullOrEmpty(Default.vEntity_Key) ? -1 : int.Parse(Default.vEntity_Key) },
                            new SqlParameter("@MetadataDictionary", SqlDbType.VarChar) { Value = this.vDataSource_DictionaryMetadada },
                            new SqlParameter("@DataWarehouse_Key", SqlDbType.Int) { Value = DSDataWarehouse.Key }
                        };
                    // Uses the shared command timeout and the logging and retry switches of
                    // MetaDataSystem. An exception here leaves this method, because this branch
                    // has no catch.
                    MetaDataSystem.ExecuteNonQuery(query, MetaDataSystem.SQLCommandTimeoutSeconds, MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On, parameters);
                }

                // Logged only when there was something to save, the same condition as the query
                // above.
                if (!string.IsNullOrEmpty(this.vDataSource_DictionaryMetadada))
                    Default.DSUtilLog($@"              Saving information from the DataWarehouse.", "", DSConstantArea.ETLExecutableName, 20, false, DSLog.bDebug_on);
            }
            else
            {
                string query = string.Empty;

                if (!string.IsNullOrEmpty(this.vDataSource_DictionaryMetadada))
                    Default.DSUtilLog($@"              Saving information from the {this.vDataSource_Name} Key({this.vDataSource_Key}) DataSource.", "", DSConstantArea.ETLExecutableName, 20, false, DSLog.bDebug_on);
                // -1 maps to the master device. Other values, including 0, are used as they are
                // for the device comparison and the protocol update.
                int ADeviceKey = this.vDataSource_AgentDevice_Key;
                if (ADeviceKey == -1)
                    ADeviceKey = DSUtil.MasterDevicePK;


                // The DataSource table is written only by the process running on the source's own
                // device. Every other process skips the write and only updates the protocol below.
                if (DSConstantArea.EnvrmDeviceKey == ADeviceKey && !String.IsNullOrEmpty(this.vDataSource_DictionaryMetadada))
                {
                    // The trailing SELECT returns the server time as text, and
                    // ExecuteScalar_String stores it in vDataSource_UpdateMDic. VerifyOutdated
                    // later compares that value with the local clock.
                    query += $@"UPDATE [DataSource]  SET [MetadataDictionary] = @MetadataDictionary, 
                                     [UpdateMDictionary] = GETDATE()  WHERE [DataSource_Key] = @DataSource_Key;
                            SELECT Replace(convert(char(23), GETDATE(), 126), 'T', ' ')";
                    try
                    {
                        // Text made only of spaces passes the IsNullOrEmpty test above but is
                        // replaced by DSConstantArea.valueNullable here. For example, "   " is not
                        // stored as spaces.
                        Object LmetadataDictionary = DSConstantArea.valueNullable;
                        if (this.vDataSource_DictionaryMetadada.Trim() != "")
                            LmetadataDictionary = this.vDataSource_DictionaryMetadada;

                        var parameters = new[] {
                            new SqlParameter("@MetadataDictionary", SqlDbType.VarChar) { Value = LmetadataDictionary },
                            new SqlParameter("@DataSource_Key", SqlDbType.Int) { Value = this.vDataSource_Key }
                        };

                        this.vDataSource_UpdateMDic = MetaDataSystem.ExecuteScalar_String(query, true, parameters);
                    }
                    catch (Exception err)
                    {
                        // A failed save sets the RefreshControl result and logs the query with the
                        // exception. The protocol update below still runs.
                        RefreshControl.SetMessageResult($@"DS Error DSDatasource[0150,{DSToolkitBase.LineNumber(422)}]", false, Default.GetExceptionInformation(err));
                        Default.DSUtilLog(RefreshControl.ComandResult, Default.GetExceptionInformation(err) + query, DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on);
                    }
                }

                try
                {
                    // Reports the status code and the dictionary for this source and device to the
                    // protocol. Busy is set only if this call does not throw, and Busy suppresses
                    // MappingDatasource's empty-dictionary error.
                    DSSocket.UpdateStatusProtocol((int)Add_Activity_Code.AddRefreshDataSourceLista, (int)GenericStatus.Waiting, vDataSource_Key, ADeviceKey, Status, vDataSource_DictionaryMetadada);
                    this.vDataSource_Status = DataSourceStatus.Busy;

                }
                catch (Exception err)
                {
                    Default.DSUtilLog("DS Error [380] - UpdateDatasource", Default.GetExceptionInformation(err) + query, DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on);
                }
            }
        }
        #region MappingDataSource
        /// <summary>
        /// Rebuilds a source's dictionary. It validates state, then saves with status 1 unless
        /// keepRoot, mounts the GenericRoot according to the source type, saves with status 2, and
        /// reports an empty result as an error. MappingDatasource is the method that
        /// BuildNowDictionaryMetadada starts on a background task, and
        /// CallMappingDatasourceFullStatic calls it directly.
        /// </summary>
        public static void MappingDatasource(bool keepRoot, int dataSourceKey, string tableName = "", bool justTables = false)
        {
            try
            {
                // Turned off before anything else. The finally block turns it back on, including
                // after the early returns below, because a return inside try still runs finally.
                DSTimers.AsyncUICntrlUserWatchDog_Off();
                // Returns at once when the interface flag is set. The finally block still runs, so
                // the protocol close or update there happens even though nothing was mapped.
                if (DSConstantArea.IsActiveInterface) return;

                // An Unavailable source first gets a chance to rebuild through VerifyOutdated.
                // That starts another MappingDatasource on a background task and waits for it.
                // Only when that returns false is the error message recorded. Mapping continues
                // either way unless the process is aborted.
                if (!RefreshControl.IsAbortProcess() && Default.dicDataSource[dataSourceKey].vDataSource_Status == DataSourceStatus.Unavailable && !VerifyOutdated(dataSourceKey))
                {
                    RefreshControl.SetMessageResult($"[DS ERROR: 0404,{DSToolkitBase.LineNumber(456)}] There was an error communicating with the data source({Default.dicDataSource[dataSourceKey].vDataSource_Name}).Check your credentials and try again.If this error persists, contact your data base administrator.");
                }
                if (RefreshControl.IsAbortProcess()) return;

                // With keepRoot false, the current dictionary is saved with status 1 before
                // remapping starts.
                if (!keepRoot) UpdateDSetadataInfo(dataSourceKey, 1);

                // Key 0 goes through the loop over Default.dicDataSource. The equality test means
                // only an entry stored under key 0 is mapped, and only this branch updates the UI
                // title.
                if (dataSourceKey == 0)
                {
                    foreach (KeyValuePair<int, DSDatasource> kvp in Default.dicDataSource)
                    {
                        if (dataSourceKey == kvp.Key)
                        {
                            string ldictionaryMetadata = string.Empty;
                            RefreshUIDisplay.DSTskTitleSup = kvp.Value.vDataSource_DBName;
                            // GSHEET sources use the spreadsheet-specific builder with its fifth
                            // argument set to true. Extract_API sources are not mapped at all and
                            // only log a message. Every other type uses the generic builder.
                            switch ((DataSource_Type)kvp.Value.vDataSource_TypeID)
                            {
                                case DataSource_Type.GSHEET:
                                    DSControlMetaData.MountGenericRoot4GSheet(justTables, ref ldictionaryMetadata, kvp.Value, tableName, true);
                                    break;
                                case DataSource_Type.Extract_API:
                                    Default.DSUtilLog("This data source can only be configured via ETL Web.", "", DSConstantArea.ETLExecutableName, 1);
                                    break;
                                default:
                                    DSControlMetaData.MountGenericRoot(ref ldictionaryMetadata, kvp.Value, justTables, tableName);
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    // The indexer throws for an unknown key, which sends control to the catch
                    // block.
                    DSDatasource dsd = Default.dicDataSource[dataSourceKey];
                    string ldictionaryMetadata = string.Empty;
                    switch ((DataSource_Type)dsd.vDataSource_TypeID)
                    {
                        case DataSource_Type.GSHEET:
                            DSControlMetaData.MountGenericRoot4GSheet(justTables, ref ldictionaryMetadata, dsd, tableName, true);
                            break;
                        case DataSource_Type.Extract_API:
                            Default.DSUtilLog("This data source can only be configured via ETL Web.", "", DSConstantArea.ETLExecutableName, 1);
                            break;
                        default:
                            DSControlMetaData.MountGenericRoot(ref ldictionaryMetadata, dsd, justTables, tableName);
                            break;
                    }
                }
                // Saves the result with status 2. A non-DW source becomes Busy when its protocol
                // update succeeds, which skips the error block below.
                UpdateDSetadataInfo(dataSourceKey, 2);

                #region ERROR .JSON
                // The error block runs only when the save above did not mark the source Busy, for
                // example for a DW source or when the protocol update failed.
                if (Default.dicDataSource[dataSourceKey].vDataSource_Status != DataSourceStatus.Busy)
                {
                    // Treats as empty a missing dictionary or one whose tables object is empty,
                    // written "tables\":{}" or "tables\":{ }". For example, {"PK":7,"tables":{}}
                    // is reported as a communication error.
                    if (String.IsNullOrEmpty(Default.dicDataSource[dataSourceKey].vDataSource_DictionaryMetadada) ||
                    Default.dicDataSource[dataSourceKey].vDataSource_DictionaryMetadada.Contains("tables\":{ }") ||
                        Default.dicDataSource[dataSourceKey].vDataSource_DictionaryMetadada.Contains("tables\":{}")
                        )
                    {
                        string msgError = $"[DS ERROR: 0404,{DSToolkitBase.LineNumber(518)}] There was an error communicating with the data source({Default.dicDataSource[dataSourceKey].vDataSource_Name}).Check your credentials and try again.If this error persists, contact your data base administrator.";
                        // A specific message left by the builder in ErrorDictionaryMessage
                        // replaces the generic one.
                        if (!string.IsNullOrEmpty(Default.dicDataSource[dataSourceKey].ErrorDictionaryMessage))
                        {
                            msgError = Default.dicDataSource[dataSourceKey].ErrorDictionaryMessage;
                        }
                        RefreshControl.MergeMessageResult(msgError ?? "", true);
                        Default.DSUtilLog(RefreshControl.ComandResult, "", DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, false, true);

                        var returnObject = new ReturnErrorObject { JsonReturn = msgError, Code = "-1" };
                        string cleanJsonReturn = JsonConvert.SerializeObject(returnObject);
                        // Marks the protocol entry for this key with RefreshType.Synchronize,
                        // device 0 and an empty return.
                        DSSocket.UpdateStatusProtocol((int)Add_Activity_Code.AddRefreshDataSourceLista, (int)GenericStatus.Waiting,
                                                       dataSourceKey, 0, (int)RefreshType.Synchronize, "");

                    }
                }
                #endregion
            }
            catch (Exception err)
            {
                // Builds the message from Default.dicDataSource again, so the key must still be
                // present there.
                string msgError = $"[DS ERROR: 0405,{DSToolkitBase.LineNumber(535)}] Error when trying to remap Datasource ({dataSourceKey} - {Default.dicDataSource[dataSourceKey].vDataSource_Name}).";
                // Messages containing "cancel" in any case are not written to the log. They still
                // reach the RefreshControl result below.
                if (!err.Message.ToLower().Contains("cancel"))
                {
                    Default.DSUtilLog(msgError + " [With Cancel]",
                                      Default.GetExceptionInformation(err),
                                      DSConstantArea.ETLExecutableName, 1, true, DSLog.bDebug_on, false, true);
                }
                RefreshControl.SetMessageResult(msgError, true, Default.GetExceptionInformation(err));
            }
            finally
            {
                try
                {
                    // With no refresh steps pending, the object control is closed. Otherwise, with
                    // no ObjectStats_Key and no job step, a fixed status update is sent for this
                    // device. Failures here are swallowed so the watchdog line after always runs.
                    if (RefreshControl.DicRefreshSteps.Count == 0)
                        DSSocket.CloseObjectControl();
                    else if (RefreshControl.ObjectStats_Key == 0 && string.IsNullOrEmpty(RefreshControl.Job_ID_Step))
                        DSSocket.Update(10, 2, "0", "0", "", 0, DSConstantArea.EnvrmDeviceKey, "");
                }
                catch
                {
                }
                DSTimers.AsyncUICntrlUserWatchDog_On();
            }
        }
        #endregion
        /// <summary>
        /// Returns true only when all of these hold: the dictionary is empty, the source type is
        /// OData or GSheet, vDataSource_UpdateMDic is empty or lies in a different clock minute
        /// from now, and the forced rebuild succeeds. Example: a stored time of 10:15:42 seen at
        /// 10:15:59 is the same minute, so nothing happens; at 10:16:01 a rebuild starts.
        /// </summary>
        public static bool VerifyOutdated(int DataSource_Key)
        {
            Default.DSUtilLog("              Verify Outdated:" + Default.dicDataSource[DataSource_Key].vDataSource_Name, "", DSConstantArea.ETLExecutableName, 20, false, DSLog.bDebug_on);
            DSDatasource vDataSource = Default.dicDataSource[DataSource_Key];
            if (String.IsNullOrEmpty(vDataSource.vDataSource_DictionaryMetadada))
            {
                if (RefreshControl.IsOdata((DataSource_Type)vDataSource.vDataSource_TypeID) ||
                    RefreshControl.IsGSheet((DataSource_Type)vDataSource.vDataSource_TypeID))
                {
                    if (String.IsNullOrEmpty(vDataSource.vDataSource_UpdateMDic) ||
                        DateTime.Parse(vDataSource.vDataSource_UpdateMDic).ToString("yyyy-MM-dd HH:mm") != DateTime.Now.ToString("yyyy-MM-dd HH:mm"))
                    {
                        // The time is stamped before rebuilding. A second call within the same
                        // minute, including a nested one, then takes the same-minute path and
                        // returns false instead of starting another rebuild.
                        Default.dicDataSource[DataSource_Key].vDataSource_UpdateMDic = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                        return BuildNowDictionaryMetadada(DataSource_Key);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Clears the dictionary and status, starts MappingDatasource(false, key) on a thread-pool
        /// task, and polls until the task fills vDataSource_DictionaryMetadada. It returns true
        /// only on that success path and false on timeout, on a result message, on an empty task
        /// title, on Unavailable or on cancellation.
        /// </summary>
        public static bool BuildNowDictionaryMetadada(int DataSource_Key)
        {
            DateTime tinicial = DateTime.Now;
            DateTime tfinal = DateTime.Now;
            DSDatasource dsd = Default.dicDataSource[DataSource_Key];

            // Resetting status and dictionary is needed so that neither a leftover Unavailable nor
            // an old dictionary ends the polling loop before the new mapping finishes.
            dsd.vDataSource_Status = DataSourceStatus.None;
            dsd.vDataSource_DictionaryMetadada = "";
            // Clears the previous result text because any non-empty ComandResult ends the wait
            // below with false.
            RefreshControl.ClearResult();

            Default.DSUtilLog("             Force Mapping Dictionary Metadada:" + Default.dicDataSource[DataSource_Key].vDataSource_Name, "", DSConstantArea.ETLExecutableName, 20, false, DSLog.bDebug_on);

            // The task uses the shared cancellation token. Cancelling it is also detected by the
            // polling loop through ThrowIfCancellationRequested.
            System.Threading.Tasks.Task.Run(() => MappingDatasource(false, dsd.vDataSource_Key), Default.cancelToken.Token);

            do
            {
                // Minutes is the whole-minute component of the elapsed TimeSpan. If the limit were
                // 5, the check would first trip at 6 minutes. On timeout the source is marked
                // Unavailable, and MappingDatasource reads that mark on later calls.
                if ((tfinal - tinicial).Minutes > DSConstantArea.DefaultWaitingTimeMinutes)
                {
                    dsd.vDataSource_Status = DataSourceStatus.Unavailable;
                    Default.DSUtilLog("              Timeout the DataSource " + dsd.vDataSource_Name, "", DSConstantArea.ETLExecutableName, 20, false, DSLog.bDebug_on);
                    return false;
                }

                // Any of these conditions ends the wait early: an error or result message from the
                // mapping, an empty task title in RefreshUIDisplay, or the source turning
                // Unavailable.
                if (!String.IsNullOrEmpty(RefreshControl.ComandResult) ||
                    String.IsNullOrEmpty(RefreshUIDisplay.DSTskTitleInf) ||
                    dsd.vDataSource_Status == DataSourceStatus.Unavailable)
                {
                    return false;
                }
                try
                {
                    // Used as a test. The exception thrown when cancellation is requested is
                    // caught at once and turned into a false result.
                    Default.cancelToken.Token.ThrowIfCancellationRequested();
                }
                catch (Exception)
                {
                    return false;
                }

                // Sleeps three tenths of the default sleep time, truncated to whole milliseconds.
                // A default of 1000 gives 300 ms per poll.
                System.Threading.Thread.Sleep((int)((0.3) * DSConstantArea.DefaultTimeThreadSleep));

                tfinal = DateTime.Now;
            } while (String.IsNullOrEmpty(dsd.vDataSource_DictionaryMetadada));
            return true;
        }

        /// <summary>    Limpa o Dictionary Metadata do Datasource. </summary>
        /// 
        /// <param name="dataSourceKey">   Chave do datasource onde vai ser limpo o Dictionary Metadata. </param>
        private static void ClearAllDictionaryMetadataInfoFromDataSources(int dataSourceKey = 0)
        {
            // Acts only when the key exists. The default of 0 therefore clears only an entry
            // stored under key 0, not every source.
            DSDatasource dsd = Default.dicDataSource.ContainsKey(dataSourceKey) ? Default.dicDataSource[dataSourceKey] : null;
            if (dsd != null)
            {
                FormatDictionaryMetadataColumn(dsd);
            }
        }

        /// <summary>    Formata coluna dicionario de Metadata. </summary>
        /// 
        /// <param name="dsd">  O DS. </param>
        static void FormatDictionaryMetadataColumn(DSDatasource dsd)
        {
            // Empties both copies of the dictionary: the JSON text on the data source and the
            // tables of the cached GenericRoot, if one is cached.
            Default.DSUtilLog($@"             Clearing information from the ({dsd.vDataSource_Name}({dsd.vDataSource_Key}) DataSource.", "", DSConstantArea.ETLExecutableName, 20, false, DSLog.bDebug_on);

            dsd.vDataSource_DictionaryMetadada = string.Empty;
            if (Default.metadataObj.ContainsKey(dsd.vDataSource_Key))
            {
                // Clearing before replacing also empties the old Dictionary for any other code
                // still holding a reference to it. The new instance then gives the cached root a
                // fresh, unshared table map.
                Default.metadataObj[dsd.vDataSource_Key].tables.Clear();
                Default.metadataObj[dsd.vDataSource_Key].tables = new Dictionary<string, DsTable>();
            }
        }

        /// <summary>    Atualiza o Dictionary Metadata do datasource. </summary>
        /// 
        /// <param name="dataSourceKey">       Chave do datasource. </param>
        /// <param name="Status">  Estado do datasource. </param>
        private static void UpdateDSetadataInfo(int dataSourceKey = 0, int Status = 0)
        {
            // Calls the status-taking UpdateDatasource with Active_Refresh raised around it. A
            // missing key skips the save, but the flag is still lowered. Exceptions are swallowed,
            // and when one occurs the flag stays true.
            try
            {
                DSDatasource dsd = Default.dicDataSource.ContainsKey(dataSourceKey) ? Default.dicDataSource[dataSourceKey] : null;
                DSInstanceControl.Active_Refresh = true;
                if (dsd != null)
                {
                    dsd.UpdateDatasource(Status);
                }
                DSInstanceControl.Active_Refresh = false;
            }
            catch { }
        }
        /// <summary>    Renew DataSource. </summary>
        /// 
        /// <param name="dsKey">   Datasource key. </param>
        public static void RenewDataSource(int dsKey)
        {
            // Keys of 0 or less are ignored. A missing positive key throws and is logged.
            try
            {
                if (dsKey > 0)
                {
                    DSDatasource dsd = Default.dicDataSource[dsKey];

                    // Assigning null reads back as "" through the property getter. Callers then
                    // treat the source as unmapped, and the next save after remapping writes a
                    // fresh dictionary.
                    dsd.vDataSource_DictionaryMetadada = null;
                    dsd.vDataSource_ToolTip = null;
                    int ADeviceKey = dsd.vDataSource_AgentDevice_Key;
                    // Unlike UpdateDatasource, -1 is resolved through DSUtil.DSGetAgentMasterKey.
                    // Its flag is true only when the UI administration mode and local execution
                    // are both on.
                    if (ADeviceKey == -1)
                        ADeviceKey = DSUtil.DSGetAgentMasterKey(DSConstantArea.UIADM_on && Default.vEntity_LocalExecution);
                    dsd.IsDeviceHere = Default.IsDeviceHere(ADeviceKey, Default.vEntity_LocalExecution);

                }
            }
            catch (Exception err)
            {
                Default.DSUtilLog(string.Format("DS Error [4484,{0}] - bDsRefresh_Click.", DSToolkitBase.LineNumber(666)),
                    Default.GetExceptionInformation(err), DSConstantArea.ETLExecutableName, 1);
            }
        }

        /// <summary>    Faz o refresh do datasource. </summary>
        /// 
        /// <param name="dsKey">    Chave do datasource. </param>
        /// <param name="actCode">  Tipo de refresh que vai refazer no servidor. </param>
        public static void RefreshDataSourceFull(int dsKey, Add_Activity_Code actCode)
        {
            // Starts a new run instance, marks the source Busy and opens a protocol request
            // through DSSocket.StartProtocol. The request carries the command "-rd {dsKey}", the
            // same text that the "%-rd {key}" patterns in UpdateDatasource and the "% {key}"
            // pattern in RefreshDataSourceDictionary look for.
            try
            {
                DSTimers.AsyncUICntrlUserWatchDog_Off();

                DSInstanceControl.RunIDInstance_Force = string.Empty;
                string lRunID = DSInstanceControl.NewInstance(true);
                lRunID.Trim();

                long GlobalProcess_Key = DSInstanceControl.CreateInstance(true);
                string Comentario = "Refresh Metadata in " + Default.dicDataSource[dsKey].vDataSource_Name; ;

                if (DSConstantArea.DebugMapMActive)
                {
                    DSInstanceControl.RunIDInstance_Old = lRunID;
                }

                // Any configured device of 0 or less falls back to the master device here, which
                // covers 0 as well as -1.
                int LDeviceKey = Default.dicDataSource[dsKey].vDataSource_AgentDevice_Key > 0 ? Default.dicDataSource[dsKey].vDataSource_AgentDevice_Key : DSUtil.MasterDevicePK;
                string DSWSFullName = DSUtil.DSWSFullName(LDeviceKey);

                DSInstanceControl.RunIDInstance_Force = string.Empty;
                Default.dicDataSource[dsKey].vDataSource_Status = DataSourceStatus.Busy;

                // The request type passed to StartProtocol is 3 when the device belongs to this
                // machine and 1 otherwise. The log wording follows the same choice: "via UI" or
                // "via the Agent".
                int TIP_ID = Default.IsDeviceHere(LDeviceKey, Default.vEntity_LocalExecution) ? 3 : 1;
                if (TIP_ID == 1)
                    Default.DSUtilLog(DSSecurity.User_UserName + ": " + Comentario + ", Run requested via the Agent.", "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);
                else
                    Default.DSUtilLog(DSSecurity.User_UserName + ": " + Comentario + ", Run requested via UI.", "", DSConstantArea.ETLExecutableName, 100, true, DSLog.bDebug_on, DSConstantArea.ComandLineAtive);

                DSSocket.StartProtocol(
                    GlobalProcess_Key, true,
                    TIP_ID, (int)actCode,
                    (int)Add_Activity_Code.AddRefreshDataSourceLista, 0,
                    (int)GenericStatus.Waiting,
                    dsKey,
                    LDeviceKey,
                    "",
                    $"-rd {dsKey}",
                    $"-e {Default.vEntity_EntityID}"
                    );
            }
            catch (Exception err)
            {

                Default.DSUtilLog(string.Format("DS Error [4485,{0}] - bDsRefresh_Click.", DSToolkitBase.LineNumber(719)),
                    Default.GetExceptionInformation(err), DSConstantArea.ETLExecutableName, 1);
            }

            // Runs after the try/catch, so the watchdogs come back on even when starting the
            // protocol failed.
            DSInstanceControl.WatchDog_Enabled = true;
            DSTimers.AsyncUICntrlUserWatchDog_On();
        }


        /// <summary>
        /// Claims a pending refresh request and runs it. The batch marks the DealingProtocol row
        /// with this process's run ID, PID and device and closes the AgentProtocol rows. The method
        /// then loads the source if needed, maps it, saves it and reports Synchronize. Any
        /// exception ends the method silently and skips the protocol update and close.
        /// </summary>
        public static void RefreshDataSourceDictionary(int dsKey)
        {
            try
            {

                // Targets rows by key when RefreshControl holds them, and otherwise by pattern.
                // The pattern "% {dsKey}" for key 7 is "% 7", which matches a command ending in "
                // 7" such as "-rd 7". COALESCE keeps an existing ProcessRunID and fills only a
                // missing one. AgentProtocol rows already at status 3 are left alone.
                string query = $@"
                                Update [DealingProtocol] WITH (ROWLOCK, UPDLOCK) 
										SET [ReturnCode] = 0, 
											[RefreshRunID] = @RefreshRunID, 
											[PID] = {DSConstantArea.EnvrmProcessID},
											[ProcessRunID] = COALESCE([ProcessRunID], {DSInstanceControl.DSProcessRunID}),
											[AgentDevice_Key] = {DSConstantArea.EnvrmDeviceKey} 
                                        FROM [DealingProtocol]  Where {(RefreshControl.DealingProtocolKey > 0
                                        ? $@"
											[DealingProtocol_Key] = {RefreshControl.DealingProtocolKey}"
                                        : $@"
											[RequestCode] = {(int)Add_Activity_Code.AddRefreshDataSourceLista} and 
											[Entity_Key] = @Entity_Key and 
											[RequestCommand] like @RequestCommand")};
                                 UPDATE [AgentProtocol] WITH (ROWLOCK, UPDLOCK) 
                                        SET [Status] = 3, 
                                            [Comment] = 'R{DSToolkitBase.LineNumber(743)}|{RefreshControl.AgentProtocolKey}',
                                            [PID] = NULL
                                        FROM [AgentProtocol]  WHERE {(RefreshControl.AgentProtocolKey > 0
                                        ? $@"
											[Status] <> 3 and [AgentProtocol_Key] = {RefreshControl.AgentProtocolKey};"
                                        : $@"
											[Status] <> 3 and [RequestCode] = {(int)Add_Activity_Code.AddRefreshDataSourceLista} and 
											[RequestCommand] like @RequestCommand;")}";

                var parameters = new[] {
                new SqlParameter("@EntityID", SqlDbType.NVarChar, 200) { Value = Default.vEntity_EntityID },
                new SqlParameter("@DDeviceName", SqlDbType.NVarChar, 200) { Value = DSConstantArea.EnvrmFullNam },
                new SqlParameter("@RefreshRunID", SqlDbType.NVarChar, 200) { Value = DSInstanceControl.RunIDInstance_Old},
                new SqlParameter("@RequestCommand", SqlDbType.NVarChar, 200) { Value = string.Format("% {0}", dsKey) },
                new SqlParameter("@Entity_Key", SqlDbType.NVarChar, 200) { Value = Default.vEntity_Key }
            };
                MetaDataSystem.ExecuteNonQuery(query, MetaDataSystem.SQLCommandTimeoutSeconds, MetaDataSystem.LogOn, MetaDataSystem.RetryCommand_On, parameters);


                // Loads the agent device list on first use, before any device lookup below.
                if (DSUtil.dicAgentDeviceList.Count == 0)
                    Default.GetAgentDevice();

                // Key 1 is prepared by Default.AssignVirtualDw. Any other key missing from
                // Default.dicDataSource is loaded by DSMetaData.FillDictionaryDatasource before it
                // is indexed on the next line.
                if (dsKey == 1)
                    Default.AssignVirtualDw(true);
                else if (!Default.dicDataSource.ContainsKey(dsKey))
                    DSMetaData.FillDictionaryDatasource(dsKey);

                // Resetting to None keeps MappingDatasource from taking its Unavailable path for a
                // status left over from an earlier run.
                Default.dicDataSource[dsKey].vDataSource_Status = DataSourceStatus.None;
                CallMappingDatasourceFullStatic(dsKey);

                // Runs only if mapping did not throw, because CallMappingDatasourceFullStatic
                // handles its own errors. The protocol is then marked Synchronize and the object
                // control closed.
                DSSocket.UpdateStatusProtocol((int)Add_Activity_Code.AddRefreshDataSourceLista, (int)GenericStatus.Waiting, dsKey, 0, (int)RefreshType.Synchronize, "");
                DSSocket.CloseObjectControl();
            }
            catch { }

        }
        /// <summary>    Faz o mapeamento do Dictionary Metadata do Datasource. </summary>
        /// 
        /// <param name="dsKey">  Chave do datasource. </param>
        public static void CallMappingDatasourceFullStatic(int dsKey)
        {
            // Checks for an abort before raising Active_Refresh. An early return here therefore
            // leaves the flag as it was.
            try
            {
                if (RefreshControl.IsAbortProcess()) return;

                DSInstanceControl.Active_Refresh = true;

                // Maps tables only (justTables = true) without keeping the old root, which makes
                // MappingDatasource save with statuses 1 and 2 itself. The column list is then
                // filled from the result.
                DSDatasource.MappingDatasource(false, dsKey, "", true);
                Default.DSPopulateColumnList(dsKey);

                // Saves once more with status Active, but only when mapping produced text that is
                // not blank. Trim is safe because the getter never returns null.
                if (!string.IsNullOrEmpty(Default.dicDataSource[dsKey].vDataSource_DictionaryMetadada.Trim()))
                    Default.dicDataSource[dsKey].UpdateDatasource((int)GenericStatus.Active);
            }
            catch (Exception err)
            {
                Default.DSUtilLog("DS Error [8199] - CallMappingDatasourceFullStatic -" + err.Message, Default.GetExceptionInformation(err), DSConstantArea.ETLExecutableName, 1, false, DSLog.bDebug_on, false, true);
            }

            // Lowered outside the try, so it is reset after a logged error as well as after
            // success.
            DSInstanceControl.Active_Refresh = false;
        }



        /// <summary>    Faz a conexão com o Datasource. </summary>
        /// 
        /// <param name="dsKey">   Chave do DataSource. </param>
        public static void Connect(int dsKey, Add_Activity_Code actCode = Add_Activity_Code.Monitor)
        {
            // Order matters. The old result text is cleared, RenewDataSource empties the
            // dictionary and resolves the device, and then the refresh request is queued. The UI
            // flags are set last, so a failure inside the refresh, which that method logs itself,
            // still flags the change.
            RefreshControl.ClearResult();
            DSDatasource.RenewDataSource(dsKey);
            DSDatasource.RefreshDataSourceFull(dsKey, actCode);

            Default.ConfirmReturn = true;
            Default.changeDataSource = -1;
            DSVariableArea.HasDataSourceChange = true;

        }

        #endregion
        // carried over from DSDatasource.cs
        /// <summary>
        /// Update the dictionary of a table and refrest the dictionary json in DW
        /// </summary>
        public void UpdateDatasource()
        {
            // Parameterless save. It raises CTL_UI_Refresh_On instead of Active_Refresh and leaves
            // it on; UpdateDSetadataInfo(int) lowers it. A DW source returns after the warehouse
            // save. Any other source may write the DataSource table and then clears the agent
            // protocol.
            string wsSql = "";
            DSInstanceControl.CTL_UI_Refresh_On = true;
            if (this.vDataSource_isDW)
            {
                //Set information about de DataWarehouse
                if (!string.IsNullOrEmpty(vDataSource_DictionaryMetadada))
                {
                    // ReturnCode 1 and RequestCode 7 are fixed through string.Format. MERGE on
                    // Entity_Key updates the entity's dictionary row or inserts it, doing in one
                    // statement what the UPDATE-then-INSERT batch in UpdateDatasource(int) does in
                    // two.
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

                    // The pattern "%-rd {key}%" also matches commands that carry more text after
                    // the key. For key 7, "-e E1 -rd 7 -fi run" matches, which is the form
                    // RefreshDataSourceFull(int) writes.
                    SqlParameter[] wrkParams = new[]
                        {
               new SqlParameter("@Return", SqlDbType.VarChar) { Value = this.vDataSource_DictionaryMetadada },
                new SqlParameter("@RequestCommand", SqlDbType.VarChar) { Value = string.Format("%-rd {0}%", this.vDataSource_Key) },
                 new SqlParameter("@Entity_Key", SqlDbType.Int) { Value = (string.IsNullOrEmpty(Default.vEntity_Key) ? -1 : int.Parse(Default.vEntity_Key)) },
                new SqlParameter("@MetadataDictionary", SqlDbType.VarChar) { Value = this.vDataSource_DictionaryMetadada },
                new SqlParameter("@DataWarehouse_Key", SqlDbType.Int) { Value = DSDataWarehouse.Key }
            };                   
                    // Runs with DSConstantArea.DefaultCommandTimeout and both switches set to
                    // true, not with the MetaDataSystem settings used by the status-taking
                    // overload.
                    MetaDataSystem.ExecuteNonQuery(wsSql, DSConstantArea.DefaultCommandTimeout, true, true, wrkParams);
                }                

                if (!string.IsNullOrEmpty(this.vDataSource_DictionaryMetadada))
                {
                    Default.DSUtilLog("              Saving information from the DataWarehouse.", "", Default.gAppCnstETLProdNam, 20, false, ds.tools.lib.DSLog.bDebug_on);
                }
                // DW sources stop here. They never reach the DataSource update, ClearAgentProtocol
                // or the Busy status below.
                return;
            }

            if (!string.IsNullOrEmpty(this.vDataSource_DictionaryMetadada))
            {
                Default.DSUtilLog(string.Format("              Saving information from the {0} Key({1}) DataSource.", this.vDataSource_Name, this.vDataSource_Key), "", Default.gAppCnstETLProdNam, 20, false, DSLog.bDebug_on);
            }

            // Only -1 falls back to the master device. The DataSource row is written only when
            // that device is this process's device.
            int devicePk = this.vDataSource_AgentDevice_Key;
            if (devicePk == -1)
            {
                devicePk = DSUtil.MasterDevicePK;
            }

            bool deviceIsHere = DSConstantArea.EnvrmDeviceKey == devicePk;
            if (deviceIsHere && !string.IsNullOrEmpty(this.vDataSource_DictionaryMetadada))
            {
                wsSql = @"UPDATE [DataSource]  SET [MetadataDictionary] = @MetadataDictionary, 
                                     [UpdateMDictionary] = GETDATE()  WHERE [DataSource_Key] = @DataSource_Key;
                            SELECT Replace(convert(char(23), GETDATE(), 126), 'T', ' ')";
                try
                {
                    object wsMetadata = DSConstantArea.valueNullable;
                    // Whitespace-only JSON is replaced by DSConstantArea.valueNullable, as in the
                    // status-taking overload.
                    if (vDataSource_DictionaryMetadada.Trim() != "")
                    {
                        wsMetadata = this.vDataSource_DictionaryMetadada;
                    }
                    SqlParameter[] wrkParams = {
                            new SqlParameter("@MetadataDictionary", SqlDbType.VarChar) { Value = wsMetadata },
                            new SqlParameter("@DataSource_Key", SqlDbType.Int) { Value = this.vDataSource_Key } };
                    // Stores the server timestamp returned by the batch, which VerifyOutdated
                    // later compares by minute.
                    this.vDataSource_UpdateMDic = MetaDataSystem.ExecuteScalar_String(wsSql, true, wrkParams);
                }
                catch (Exception er)
                {
                    RefreshControl.SetMessageResult(string.Format("DS Error DSDatasource[0150,{0}]", DSToolkitBase.LineNumber()), false);
                    Default.DSUtilLog(RefreshControl.ComandResult, Default.GetExceptionInformation(er).ToString() + wsSql, Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on);
                }
            }            

            try
            {                
                // Uses the same "%-rd {key}%" pattern to clear the agent protocol entries for this
                // source and passes the dictionary along. The source is marked Busy only if the
                // call does not throw.
                DSSocket.ClearAgentProtocol(string.Format("%-rd {0}%", this.vDataSource_Key), 7, 0, 0, 2, this.vDataSource_DictionaryMetadada);
                this.vDataSource_Status = DataSourceStatus.Busy;
            }
            catch (Exception er)
            {
                Default.DSUtilLog("DS Error [380] - UpdateDatasource", Default.GetExceptionInformation(er).ToString() + wsSql, Default.gAppCnstETLProdNam, 1, true, DSLog.bDebug_on);
            }
        }

        /// <summary>
        /// Form the Full Dictonary about the table
        /// </summary>
        /// <param name="dataSourceKey">O Id do DataSource ao qual os metadados serao formatados (default = Todos os DataSources)</param>
        private static void UpdateDSetadataInfo(int dataSourceKey = 0)
        {
            // A call with one argument binds to this overload and not to UpdateDSetadataInfo(int,
            // int), because C# prefers the candidate that needs no default argument filled in.
            // Exceptions are swallowed, and when one occurs CTL_UI_Refresh_On stays raised.
            try
            {
                DSDatasource ds = Default.dicDataSource.ContainsKey(dataSourceKey) ? Default.dicDataSource[dataSourceKey] : null;

                DSInstanceControl.CTL_UI_Refresh_On = true;
                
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

        public static void RefreshDataSourceFull(int dsKey) 
        {
            // Creates a fresh run. It queues the refresh in DealingProtocol, plus AgentProtocol
            // for a remote device, starts it directly when the device is local, clears the
            // dictionary and status so pollers wait, and starts the progress monitor. Unlike the
            // overload that takes actCode, it has no try/catch, so a failure leaves the UI
            // watchdog off.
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

            // Arguments passed to the run. For a run ID "abc" with async mode on and a limit of 4,
            // the text is "-fi abc -async 4". Without async mode it is just "-fi abc".
            string commandParms = "-fi " + fullInstance + (DSConstantArea.bAsyncMode ? $" -async {DSConstantArea.DefaultAsyncThreadLimit}" : "");
            string agentDeviceFullName = "";
            /// init with MasterDeiceKey
            int agentDevice = Default.dicDataSource[dsKey].vDataSource_AgentDevice_Key > 0 ?
              Default.dicDataSource[dsKey].vDataSource_AgentDevice_Key : DSUtil.MasterDevicePK;
            agentDeviceFullName = DSUtil.DSAgentFullName(agentDevice);



            // Logs a device change only when the configured key is 0 or less, yet not -1, and so
            // was replaced by the master device. A key of 0 is one example.
            if (agentDevice != Default.dicDataSource[dsKey].vDataSource_AgentDevice_Key && Default.dicDataSource[dsKey].vDataSource_AgentDevice_Key != -1)
            {
                Default.DSUtilLog("            Device exchange ('" + Default.dicDataSource[dsKey].vDataSource_DeviceFullName + "' to " + agentDeviceFullName + ")", "_", Default.gAppCnstETLProdNam, 39, true, true, true);
            }
            bool deviceIsHere = Default.IsDeviceHere(agentDevice, Default.vEntity_LocalExecution);
            if (!deviceIsHere)
            {
                // A version mismatch on a remote agent only logs a warning. The request is still
                // queued below.
                if (!DSUtil.DSAgentVersion(agentDevice, DSConstantArea.version))
                    Default.DSUtilLog($"[Warning :  {DSToolkitBase.LineNumber()} ] Remote process skip, Device({agentDeviceFullName}) not updated, check the version, there is a discrepancy between the applicant and the agent executing the process.", "", Default.gAppCnstETLProdNam, 39, false, false, false, true);
            }

            // Deletes earlier DealingProtocol rows for this entity, request code and "%-rd {key}%"
            // pattern before inserting, so repeated refreshes leave one request row for the source
            // instead of piling up.
            string wsSql = @"
                    Delete [DealingProtocol] FROM [DealingProtocol] WITH (ROWLOCK) where [RequestCode] = @RequestCode and [Entity_Key] = @Entity_Key and [RequestCommand] like @RequestFind;
					INSERT INTO [DealingProtocol]
							 ([Entity_Key], [EntityID], DataSource_Key,[ReceivedAt_DT],[UpdatedAt],[CreatedAt], [RequestCode], [RequestCommand], [DeviceName],[AgentDevice_Key], [Status],[Demandant_PID],[Demandant_DeviceName],[RefreshRunID],ProcessRunID) values
							 (@Entity_Key,@EntityID,@DataSource_Key,Getdate(),Getdate(),Getdate(),@RequestCode,@RequestCommand, @DeviceName,@AgentDevice_Key,@Status,@PID,@DDeviceName,@RefreshRunID,@ProcessRunID);";
            if (!deviceIsHere)//se o device nao é o atual faz o direcionamento da execucao 
            {
                // Adds an AgentProtocol row for a remote device only if no row for the same code,
                // device and pattern is already at status 0 (the {0} placeholder). This prevents
                // duplicate pending agent requests.
                wsSql += string.Format(@"
                    IF NOT EXISTS(Select 1 FROM [AgentProtocol] WITH (NOLOCK) where [RequestCode] = @RequestCode and 
                           [AgentDevice_Key] = @AgentDevice_Key and [RequestCommand] like @RequestFind and Status = {0}) 
					INSERT INTO [AgentProtocol]
							 ([Entity_Key],[EntityID],Job_Key,[LastRun_DT],[NextRun_DT],[RequestCode],[RequestCommand],[DeviceName],[AgentDevice_Key],[Status],[Enabled],RefreshRunID,ProcessRunID) values
							 (@Entity_Key,@EntityID,0,Getdate(),Getdate(),@RequestCode,@RequestCommand,@DeviceName,@AgentDevice_Key,@Status,@Enabled,@RefreshRunID,@ProcessRunID);",
                    0);
            }

            // int.Parse requires vEntity_Key to be numeric. There is no -1 fallback here, unlike
            // UpdateDatasource. @Enabled is supplied even when the AgentProtocol insert is not
            // part of the batch.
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

            Default.DSUtilLog($"Transferring execution control Device {DSConstantArea.EnvrmFullNam}({DSConstantArea.EnvrmDeviceKey}) to {agentDeviceFullName}({agentDevice})", $"-e {Default.vEntity_EntityID}{(DSLog.bWriteLocalTXT ? $" -dk {agentDevice} R{DSToolkitBase.LineNumber()}" : "")} -rd {dsKey } {commandParms}", Default.gAppCnstETLProdNam, (int)ds.tools.lib.DSLog.DSLogType.Niche, true, ds.tools.lib.DSLog.bDebug_on);
            // Swaps RunIDInstance_Old to the new run ID only for the title log line, so that entry
            // belongs to the new run, then restores the previous value.
            string OldRunID = DSInstanceControl.RunIDInstance_Old;
            DSInstanceControl.RunIDInstance_Old = runID;
            Default.DSUtilLog(logTitle, "", Default.gAppCnstETLProdNam, (int)ds.tools.lib.DSLog.DSLogType.Normal, true, ds.tools.lib.DSLog.bDebug_on);
            DSInstanceControl.RunIDInstance_Old = OldRunID;
            if (deviceIsHere)
            {
                // Local execution starts the instance with the same command text. Here the " -dk
                // {device}" part depends on DSLog.bDebug_on, while in the queued command it
                // depends on bWriteLocalTXT.
                Default.StartDsInstance($"-e {Default.vEntity_EntityID}{(DSLog.bDebug_on ? $" -dk {agentDevice} R{DSToolkitBase.LineNumber()}" : "")} -rd {dsKey} {commandParms}");
            }
            Default.DSUtilLog($"Transferring execution control Device {DSConstantArea.EnvrmFullNam}({DSConstantArea.EnvrmDeviceKey}) to {agentDeviceFullName}({agentDevice })", $"-e {Default.vEntity_EntityID}{(DSLog.bWriteLocalTXT ? $" -dk {agentDevice} R{DSToolkitBase.LineNumber()}" : "")} -rd {dsKey } {commandParms}", Default.gAppCnstETLProdNam, (int)ds.tools.lib.DSLog.DSLogType.Niche, true, ds.tools.lib.DSLog.bDebug_on);
            // Busy plus an empty dictionary marks the source as refreshing. Callers that wait for
            // a non-empty dictionary keep waiting until the new run saves one.
            Default.dicDataSource[dsKey].vDataSource_Status = DataSourceStatus.Busy;
            Default.dicDataSource[dsKey].vDataSource_DictionaryMetadada = string.Empty;

            // The monitor receives the run ID, process key, device and title created above, so it
            // follows this run.
            DSSocket.StartProgressMonitor(fullInstance, processKey, agentDevice, logTitle);
            DSInstanceControl.CTL_UI_WDogEnabled = true;

            DSTimers.AsyncUICntrlUserWatchDog_On();
        }

        /// <summary>
        /// rotina de refresh do metadado agintando diretamente do agent device, é do tipo partial não verifica o protocolo 
        /// e é somente roda a refresh e trata as coisas no module GenericColumns
        /// </summary>
        public static void RefreshDataSourcePartial(int dsKey)
        {
            // Creates a run like the full refresh but only inserts a DealingProtocol row. It
            // deletes no earlier rows, queues no AgentProtocol row, does not start a local
            // instance and opens no progress monitor.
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

            // Only the insert runs. Earlier requests with the same pattern stay in
            // DealingProtocol, and no agent-side row is queued, so nothing in this method starts
            // the run.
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
            // Unlike the full refresh, the warning and exchange checks above do not change what is
            // written, so the same row is inserted for a local or a remote device.
            MetaDataSystem.ExecuteNonQuery(wsSql, DSConstantArea.DefaultCommandTimeout, true, true, wrkParams);

            //Adicionado para disparar o processo somente no momento do Rerfesh
            Default.dicDataSource[dsKey].vDataSource_Status = DataSourceStatus.Busy;
            // Clearing the dictionary together with setting Busy makes pollers, such as
            // BuildNowDictionaryMetadada's loop, keep waiting until the run stores a new
            // dictionary.
            Default.dicDataSource[dsKey].vDataSource_DictionaryMetadada = string.Empty;
            DSInstanceControl.CTL_UI_WDogEnabled = true;
            DSTimers.AsyncUICntrlUserWatchDog_On();

        }
    }
}
