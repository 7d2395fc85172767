/*
 * Holds one script record as a plain data class, with DataAnnotations marking Script_Key as the
 * key and Entity_Key, Script_Key and Type as required; it has no behaviour of its own.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace EvveRo.RENBELIX.Model
{
    public class DSScript
    {
        [Required]
        public int Entity_Key { get; set; }

        /// <summary>
        /// Script_Key is the only property marked Key, so it alone identifies a record.
        /// </summary>
        [Key]
        [Required]
        public int Script_Key { get; set; }
        
        public int Timeout { get; set; }

        [Required]
        public int Type { get; set; }
        
        public string ScriptName { get; set; }

        /// <summary>
        /// SPName and SPParameters are plain strings; no format is checked here.
        /// </summary>
        public string SPName { get; set; }

        public string Description { get; set; }

        public string SPParameters { get; set; }

        public int Enabled { get; set; }
        public int Status { get; set; }

        public DateTime UpdatedAt { get; set; }

        public DateTime CreatedAt { get; set; }

        public string Tag { get; set; }

        public int Analytics_Key { get; set; }

        public bool TagIn { get; set; }

        public string RowMetadata { get; set; }

        public int AgentDevice_Key { get; set; }

        public int Agent_Key { get; set; }

        public string LineOwnerID { get; set; }

        public int ObjectType { get; set; }

        public int ObjectID { get; set; }

    }
}
