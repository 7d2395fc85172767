/*
 * Plain data holder with six settable string properties; it has no logic, validation or defaults.
 */
namespace EvveRo
{
    public class EntityPart
    {
        public string name { get; set; }
        public string id { get; set; }
        public string pk { get; set; }
        public string actualIdx { get; set; }
        public string version { get; set; }
        public string locked { get; set; }
    }
}
