using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace EvveRo.RENBELIX.Model
{
    /// <summary>
    /// Root of a data-source description. Its tables are keyed by table name, ignoring case.
    /// Json.NET fills the existing dictionary by default, so the case-insensitive comparer is kept
    /// after deserialization.
    /// </summary>
    public class GenericRoot
    {
        [JsonProperty("id")]
        public string id { get; set; }

        [JsonProperty("alias")]
        public string alias { get; set; }
        [JsonProperty("type")]
        public string type { get; set; }
        [JsonProperty("database")]
        public string database { get; set; }

        /// <summary>
        /// These three have no JsonProperty attribute, so Json.NET reads and writes them under
        /// their C# names.
        /// </summary>
        public string user { get; set; }
        public string password { get; set; }
        public string ConnString { get; set; }

        /// <summary>
        /// PK and Entity_Key stay 0 when the JSON omits them.
        /// </summary>
        [JsonProperty("PK")]
        public int PK { get; set; } = 0;

        [JsonProperty("Entity_Key")]
        public int Entity_Key { get; set; } = 0;

        [JsonProperty("isDW")]
        public bool isDW { get; set; } = false;

        /// <summary>
        /// Replacing this dictionary through the setter drops the case-insensitive lookup unless
        /// the new one uses the same comparer.
        /// </summary>
        [JsonProperty("tables")]
        public Dictionary<string, DsTable> tables { get; set; } = new Dictionary<string, DsTable>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Key columns are held in their int position order, so enumeration follows position and not
    /// insertion order. Adding a position that already exists throws.
    /// </summary>
    public class Key
    {
        [JsonProperty("PropertyRef")]
        public SortedList<int, string> PropertyRef { get; set; } = new SortedList<int, string>();
    }


    /// <summary>
    /// Classe que representa uma tabela dentro do banco de dados.
    /// </summary>
    public class DsTable
    {

        /// <summary>
        /// Nome da tabela
        /// </summary>
        [JsonProperty("name")]
        public string name { get; set; }

        [JsonProperty("schema")]
        public string schema { get; set; }

        [JsonProperty("baseTypeName")]
        public string baseTypeName { get; set; } // example UDT (user defined type)

        [JsonProperty("showName")]
        public string showName { get; set; }

        [JsonProperty("statement")]
        public string statement { get; set; }

        [JsonProperty("modify_date")]
        public string modify_date { get; set; }

        public string create_date { get; set; }

        [JsonProperty("object_id")]
        public string object_id { get; set; }

        /// <summary>
        /// Indica o tipo da sincronização, se é do tipo "1"=SRC, "2"=DSTG, "3"=DW.
        /// </summary>
        [JsonProperty("Type")]
        public string Type { get; set; } = "1";


        /// <summary>
        /// Starts as an empty Key, so key.PropertyRef can be read without a null check.
        /// </summary>
        [JsonProperty("key")]
        public Key key { get; set; } = new Key();

        /// <summary>
        /// Lista de DsField que contem os campos da tabela.
        /// </summary>
        [JsonProperty("fields")]
        public List<DsField> fields { get; set; } = new List<DsField>();
    }


    /// <summary>
    /// Descreve os campos da tabela.
    /// </summary>
    public class DsField : ICloneable, IComparable<DsField>
    {
        /// <summary>
        /// Nome do campo.
        /// </summary>
        [JsonProperty("name")]
        public string name { get; set; }

        /// <summary>
        /// Tipo de dado.
        /// </summary>
        [JsonProperty("type")]
        public string type { get; set; }

        /// <summary>
        /// Alias do campo
        /// </summary>
        [JsonProperty("alias")]
        public string alias { get; set; }

        /// <summary>
        /// Tamanho do campo.
        /// </summary>
        [JsonProperty("size")]
        public string size { get; set; }

        /// <summary>
        /// Precisão do campo (para o typo DECIMAL é obrigatório).
        /// </summary>
        [JsonProperty("precision")]
        public string precision { get; set; }

        /// <summary>
        /// Escala do campo (para o typo DECIMAL é obrigatório).
        /// </summary>
        [JsonProperty("scale")]
        public string scale { get; set; }

        /// <summary>
        /// True = campo é chave da tabela, caso contrario = false
        /// </summary>
        [JsonProperty("isPk")]
        public Boolean isPk { get; set; } = false;

        [JsonProperty("isPkDw")]
        public Boolean isPkDw { get; set; } = false;

        /// <summary>
        /// True = campo aceita nulo, caso contrario = false
        /// </summary>
        [JsonProperty("isNull")]
        public Boolean isNull { get; set; } = false;

        /// <summary>
        /// Tipo de dado na origem (will be change to source type).
        /// </summary>
        [JsonProperty("sourceType")]
        public string sourceType { get; set; }

        /// <summary>
        /// True = campo é default do modelo, caso contrario = false
        /// </summary>
        [JsonProperty("isDefault")]
        public Boolean isDefault { get; set; } = false;

        /// <summary>
        /// Has no JsonProperty attribute. It keeps the default 0 unless set in code or sent as
        /// "PkOrder".
        /// </summary>
        public int PkOrder { get; set; } = 0;

        /// <summary>
        /// Shallow copy. All members are strings, bools or an int, so changing the copy never
        /// alters the original.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Explicit implementation, so it is only reached through IComparable&lt;DsField&gt;, for
        /// example by List.Sort. A null other sorts before this field. name must not be null here.
        /// The order follows the current culture's string comparison.
        /// </summary>
        int IComparable<DsField>.CompareTo(DsField other)
        {
            if (other == null)
            {
                return 1;
            }

            return this.name.CompareTo(other.name);
        }
    }
    public class SourceTargetNew
    {
        public string fieldName { get; set; }
        public string columnType { get; set; }
        public string xpress { get; set; }
        public string isPk { get; set; }
        public string isPkDw { get; set; }
        public string isVMax { get; set; }
    }


    /// <summary>
    /// Same shape as Root.
    /// </summary>
    public class ODataV4Root
    {
        public string OdataContext { get; set; }
        public List<Value> value { get; set; }

    }

    public class Value
    {
        public string name { get; set; }

        public string kind { get; set; }

        public string url { get; set; }

        public string LastModifiedDateTime { get; set; }
    }

    public class Root
    {
        public string OdataContext { get; set; }
        public List<Value> value { get; set; }
    }
}
