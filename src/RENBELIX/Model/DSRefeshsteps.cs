/*
 * Plain data holder with no behaviour of its own, with fields for an object, its parameter and
 * load type, a device, and result fields. Strings start empty, DeviceKey starts at -1 and the
 * other integers start at 0, so an unset device key differs from key 0.
 */
using EvveRo.RENBELIX.DatabaseObjects;
using EvveRo.RENBELIX.Model;

namespace EvveRo.RENBELIX.Model
{
    public class DSRefeshsteps
    {
        public int ObjectID { get; set; }
        public int ObjectType { get; set; }
        public string ObjectName { get; set; } = string.Empty;
        public string Obj_Parameter { get; set; } = string.Empty;
        public bool Obj_Checkd { get; set; }
        public string Obj_LoadType { get; set; } = string.Empty;
        public string Device { get; set; } = string.Empty;
        public int DeviceKey { get; set; } = -1;
        public int Return { get; set; }
        public string Ret_MSNError { get; set; } = string.Empty;
        public int SenseMarker { get; set; }
        public int ObjectStats_Key { get; set; }
    }
}
