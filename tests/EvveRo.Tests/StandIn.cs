// Points the program at the SQL Server stand-in (bash stubs/sqlserver/start.sh, run by .ci/run) the way
// a saved metadata connection does, and opens the seeded entity the way an unattended run does
// (RefreshControl.SRVCommand): the user, the entity's data warehouse, then the metadata.
using System;
using EvveRo.RENBELIX;
using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
using EvveRo.RENBELIX.DatabaseObjects.LoadControl;
using EvveRo.RENBELIX.DatabaseObjects.MetaData;
using Xunit;


namespace EvveRo.Tests
{
    public static class StandIn
    {
        public static string Port => Environment.GetEnvironmentVariable("EVVERO_SQLSERVER_PORT") ?? "14330";

        public static string Connection(string database) =>
            $"Data Source=127.0.0.1,{Port};Initial Catalog={database};User ID=sa;Password=standin;Encrypt=False";

        public static void Connect()
        {
            DSConstantArea.ComandLineAtive = true;
            MetaDataSystem.ConnectionStrings = Connection("EvveRoMetadata");
            MetaDataSystem.ConnectionFailure = false;
        }

        /// <summary>Opens entity 1 as the seeded administrator, as SRVCommand does before a load.</summary>
        public static void OpenEntity(string entityKey = "1")
        {
            Connect();
            DSSecurity.User_UserName = "admin";
            DSSecurity.User_Select_Entity_Key = entityKey;
            string key = entityKey, id = "";
            Assert.True(Default.ValidUserInEntity(DSSecurity.User_UserName, ref key, ref id));
            Default.vEntity_Key = entityKey;
            Default.GetDataWarehouse(@"SELECT top (1) DataWarehouse.Username, COALESCE(DataWarehouse.AuthenticationType,'0') as AuthenticationType, COALESCE(DataWarehouse.PasswordE,'') as PasswordE, DataWarehouse.DBName,DataWarehouse.ServerName,
                       DataWarehouse.[Schema], DataWarehouse.DataWarehouse_Key, DataWarehouse.[DataWarehouse_Key],COALESCE(DataWarehouse.MultiTenant,0) , Entity.Entity_Key,
                       COALESCE(DataWarehouse.DeviceFullName,'') as DeviceFullName, COALESCE(DataWarehouse.AgentDevice_Key,0) as AgentDevice_Key, COALESCE(DataWarehouse.SqlConnString,'') AS SqlConnString
                  FROM Entity INNER JOIN DataWarehouse ON Entity.DataWarehouse_Key = DataWarehouse.[DataWarehouse_Key]
                  Where Entity.Enabled = 1 AND Entity.Entity_Key = " + int.Parse(entityKey));
            Default.ActivateDataWarehouse();
            DSMetaData.Load(false);
        }
    }
}
