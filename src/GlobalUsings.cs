// Names the code uses for namespaces and classes of this program that stand in src
// under another name (DSC is the old name of EvveRo.RENBELIX; MainConnector,
// DatabaseObjects, LoadControl and MetaData are namespaces called as if classes).
global using DSC = EvveRo.RENBELIX;
global using DatabaseObjects = EvveRo.RENBELIX.DatabaseObjects;
global using MainConnector = EvveRo.RENBELIX.DatabaseObjects.MainConnector;
global using LoadControl = EvveRo.RENBELIX.DatabaseObjects.LoadControl;
global using MetaData = EvveRo.RENBELIX.DatabaseObjects.MetaData;
global using EvveRo.RENBELIX.DatabaseObjects.MainConnector;
global using EvveRo.RENBELIX.DatabaseObjects.LoadControl;

// Classes renamed between DSC* and RENBELIX*.
global using DSCCrypto = EvveRo.RENBELIX.RENBELIXCrypto;
global using DSCPostgresLoad = EvveRo.RENBELIX.DatabaseObjects.RENBELIXPostgresLoad;
global using DSCClickupLoad = EvveRo.RENBELIX.DatabaseObjects.RENBELIXClickupLoad;
global using DSCOdbcMetaData = EvveRo.RENBELIX.RENBELIXOdbcMetaData;
global using RENBELIXMySqlLoad = EvveRo.RENBELIX.DatabaseObjects.DSCMySqlLoad;
global using RENBELIXOracleLoad = EvveRo.RENBELIX.DatabaseObjects.DSCOracleLoad;
global using RENBELIXParameters = EvveRo.RENBELIX.DSCParameters;
global using DSWindowsServiceControl = EvveRo.RENBELIX.DSAgentServiceControl;

// Members of Default (DSUtilLog, dicDataSource, ...) that other classes call unqualified.
global using static EvveRo.Default;

// Resources and Settings, which the forms name without Properties.
global using EvveRo.Properties;
