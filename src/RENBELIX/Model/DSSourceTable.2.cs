using System.Web.Script.Serialization;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;

namespace EvveRo.RENBELIX.Model
{
    public class DSSourceTable
    {
        /// <summary>
        /// Informações da tabela fonte
        /// </summary>
        /// <param name="vDataSource_Key"></param>
        /// <param name="vEntity_Key"></param>
        /// <returns></returns>
        public string GetTablesFromSource(int vDataSource_Key, int vEntity_Key)
        {
            // Start Automation Env
            JavaScriptSerializer oSerializer = StartEnvironment(vEntity_Key);

            // Returns an empty string rather than an empty JSON value when the metadata load
            // leaves no entry for this data source key.
            DSControlMetaData.LoadMetadataObject(true, "", vDataSource_Key);

            string StrMetada = string.Empty;
            if (Default.metadataObj.ContainsKey(vDataSource_Key))
                StrMetada = oSerializer.Serialize(Default.metadataObj[vDataSource_Key]);
            return StrMetada;
        }

        /// <summary>
        /// Obtem a estrutura dos objetos de mapeamento
        /// </summary>
        /// <param name="vDataSource_Key"></param>
        /// <param name="vEntity_Key"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public string GetTablesAndColumnsFromSource(int vDataSource_Key, int vEntity_Key, string tableName)
        {
            // Start Automation Env
            JavaScriptSerializer oSerializer = StartEnvironment(vEntity_Key);

            // Same flow as GetTablesFromSource, but with the false flag and a table name passed to
            // the metadata load.
            DSControlMetaData.LoadMetadataObject(false, tableName, vDataSource_Key);

            string StrMetada = string.Empty;
            if (Default.metadataObj.ContainsKey(vDataSource_Key))
                StrMetada = oSerializer.Serialize(Default.metadataObj[vDataSource_Key]);
            return StrMetada;
        }


        /// <summary>
        /// Writes the entity key into shared Default state before DSMetaData.Load, so the load and
        /// every later caller see this entity.
        /// </summary>
        private static JavaScriptSerializer StartEnvironment(int vEntity_Key)
        {
            // Preenche Key da Entidade para Load Metadados.
            Default.vEntity_Key = vEntity_Key.ToString();
            DSMetaData.Load(true);

            // Load Fields metadata for table
            return new JavaScriptSerializer();
        }
    }
}
