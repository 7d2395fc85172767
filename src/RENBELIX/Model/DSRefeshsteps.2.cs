/*
 * Carries one refresh step as a plain record: the object it acts on and its type, a checked flag,
 * parameters, load type, device, timeout, and the return code and error text left after it runs.
 * The nested ObjectTypes enum gives short codes that keep DSObjectType's numbers, so casting
 * either way keeps the value.
 */
namespace EvveRo.RENBELIX.Model
{
    public class DSRefeshsteps
    {
        public int ObjectID { get; set; }
        public string ObjectName { get; set; } = string.Empty;
        public int ObjectType { get; set; }
        public bool Obj_Checkd { get; set; }
        public int Return { get; set; }
        public int SenseMarker { get; set; }
        public int ObjectStats_Key { get; set; }
        public string Obj_Parameter { get; set; } = string.Empty;
        public int LineID { get; set; }
        public string Obj_LoadType { get; set; } = string.Empty;

        public string Device { get; set; } = string.Empty;
        /// <summary>
        /// Defaults to -1, not 0, while no device key has been assigned.
        /// </summary>
        public int DeviceKey { get; set; } = -1;

        public string Ret_MSNError { get; set; } = string.Empty;

        public int timeout { get; set; }

        /// <summary>
        /// Step kinds as RefreshControl names them when it announces a step, on the values of
        /// ds.tools.lib.DSObjectType.
        /// </summary>
        public enum ObjectTypes
        {
            C22 = ds.tools.lib.DSObjectType.Table,
            CBK = ds.tools.lib.DSObjectType.Tableau,
            PAN = ds.tools.lib.DSObjectType.PowerBI,
            C31 = ds.tools.lib.DSObjectType.Export2CSV,
            DFM = ds.tools.lib.DSObjectType.CommandLine,
            PYT = ds.tools.lib.DSObjectType.Python,
            TSQ = ds.tools.lib.DSObjectType.TSQLScript
        }
    }
}
