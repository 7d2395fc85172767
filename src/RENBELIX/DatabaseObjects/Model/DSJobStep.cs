namespace EvveRo.RENBELIX.DatabaseObjects.Model
{
    /// <summary>
    /// One row of [JobStep], as DSExport.FillJobStep fills it.
    /// </summary>
    public class DSJobStep
    {
        /// <summary>[JobStep].[Type]: a statement step is written with Type 1.</summary>
        public enum JobStepType
        {
            Statement = 1
        }

        public int Entity_Key { get; set; }
        public int Job_Key { get; set; }
        public string Statement_Key { get; set; }
        public string Script_Key { get; set; }
        public int LineID { get; set; }
        public int Type { get; set; }
        public int Enabled { get; set; }
        public int Status { get; set; }
        public string UpdatedAt { get; set; }
        public string CreatedAt { get; set; }
        public string Statement_ID { get; set; }
        public string LineOwnerID { get; set; }
    }
}
