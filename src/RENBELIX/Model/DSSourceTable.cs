/*
 * Returns one data source's metadata as a JSON string. Both public methods call StartEnvironment
 * first, then DSControlMetaData.LoadMetadataObject for the single source key, and then serialize
 * that key's entry in the shared Default.metadataObj dictionary.
 */
using System.Web.Script.Serialization;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;

using Microsoft.Data.SqlClient;
using System.Data.SqlClient;


namespace EvveRo.RENBELIX.Model {
    public class DSSourceTable
    {
        public string GetTablesFromSource(int vDataSource_Key, int vEntity_Key)
        {
            JavaScriptSerializer serializer =  StartEnvironment( vEntity_Key);
            // Passes true and an empty table name, where the column variant below passes false and
            // the caller's table name.
            DSControlMetaData.LoadMetadataObject (true,"",new int[] { vDataSource_Key });
            string retval_json = string.Empty;

            // When loading leaves no entry for the key, the caller gets an empty string rather
            // than a JSON value.
            if (Default.metadataObj.ContainsKey(vDataSource_Key))                                 { retval_json = serializer.Serialize(Default.metadataObj[vDataSource_Key]); }
            
            return retval_json;
        }

        public string GetTablesAndColumnsFromSource(int vDataSource_Key, int vEntity_Key, string tableName)
        {
            JavaScriptSerializer serializer = StartEnvironment(vEntity_Key);
            DSControlMetaData.LoadMetadataObject(false, tableName, new int[] { vDataSource_Key });
            string retval_json = string.Empty;

            if (Default.metadataObj.ContainsKey(vDataSource_Key)) { retval_json = serializer.Serialize(Default.metadataObj[vDataSource_Key]); }
            return retval_json;
        }

        private static JavaScriptSerializer StartEnvironment(int vEntity_Key)
        {
            // The entity key goes into shared Default state before DSMetaData.Load runs, so any
            // read of it during the load sees this call's value, and it stays set after the call
            // returns. A new serializer is made for each call.
            Default.vEntity_Key = vEntity_Key.ToString();
            DSMetaData.Load(true, 0, "");
            JavaScriptSerializer serializer = new JavaScriptSerializer();

            return serializer;
        }

    }

}
