namespace EvveRo
{
    /// <summary>
    /// One [DataWarehouse] row as the warehouse lists (CTDataWarehouse, TBDataWarehouse) and
    /// CTDataWSQL pass it around; Password holds the decrypted PasswordE.
    /// </summary>
    public struct StDataWarehouse
    {
        public string DataWarehouse_key { get; set; }
        public string ServerName { get; set; }
        public string DBName { get; set; }
        public string Schema { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public int AuthenticationType { get; set; }
        public string Enabled { get; set; }
        public string MultiTenant { get; set; }
        public string DeviceFullName { get; set; }
        public int AgentDevice_Key { get; set; }
        public string SqlConnString { get; set; }
    }
}
