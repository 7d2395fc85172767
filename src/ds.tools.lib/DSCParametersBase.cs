// ds.tools.lib: the maker's own library (no registry serves it), written from its callers.
using System.Linq;

namespace ds.tools.lib
{
    /// <summary>
    /// The stored working settings (user, selected entity, work path ...), kept as strings and
    /// serialised to the encrypted configuration file. Two sets are equal when every value is.
    /// </summary>
    public class DSCParametersBase
    {
        public string DSCP_Select_Entity_Entity_PK { get; set; } = string.Empty;
        public string DSCP_Select_Entity_Name_Entity { get; set; } = string.Empty;
        public string DSCP_User_UserName { get; set; } = string.Empty;
        public string DSCP_User_UserPassword { get; set; } = string.Empty;
        public string DSCP_User_UserToken { get; set; } = string.Empty;
        public string DSCP_WTS_User { get; set; } = string.Empty;
        public string DSCP_WTS_Password { get; set; } = string.Empty;
        public string DSCP_Login_WaitTime { get; set; } = string.Empty;
        public string DSCP_Login_Count { get; set; } = "0";
        public string DSCP_OnDemand_StartP { get; set; } = "0";
        public string DSCP_pOnDemand_StartC { get; set; } = "0";
        public string DSCP_iRefresh_Type { get; set; } = "0";
        public string DSCP_AlternativeMetadata { get; set; } = string.Empty;
        public string DSCP_IsAlternativeMetadata { get; set; } = string.Empty;
        public string DSCP_PathDirectoryWork { get; set; } = string.Empty;
        public string DSCP_SqlConnString { get; set; } = string.Empty;

        public override bool Equals(object obj)
        {
            var other = obj as DSCParametersBase;
            if (other == null)
                return false;
            return typeof(DSCParametersBase).GetProperties()
                .All(p => (string)p.GetValue(this) == (string)p.GetValue(other));
        }

        public override int GetHashCode()
        {
            return (DSCP_User_UserName ?? "").GetHashCode() ^ (DSCP_Select_Entity_Entity_PK ?? "").GetHashCode();
        }
    }
}
