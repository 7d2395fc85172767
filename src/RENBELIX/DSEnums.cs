namespace EvveRo.RENBELIX
{
    /// <summary>
    /// [DataSource].[TypeID] of each kind of data source (the numbers the code writes with
    /// TypeDesc); SQLServer, SQLite, n_SQLite and n_DSAPI are older names of the same kinds.
    /// </summary>
    public enum DataSource_Type
    {
        Configuration = -1,
        MSSQL = 0,
        SQLServer = MSSQL,
        ODBC = 1,
        ODATA = 2,
        EXCEL = 3,
        CSV = 4,
        File = CSV,
        ACCESS = 5,
        POSTGRES = 6,
        GSHEET = 7,
        MYSQL = 8,
        ORACLE = 9,
        CLICKUP = 10,
        SQLITE = 11,
        SQLite = SQLITE,
        n_SQLite = SQLITE,
        MARIADB = 12,
        Extract_API = 13,
        n_DSAPI = Extract_API,
        EXCEL_ONLINE = 14,
        OBJECT = 99
    }

    /// <summary>
    /// Connection state of a data source, also the [ReturnCode] of its DealingProtocol rows.
    /// </summary>
    public enum DataSourceStatus
    {
        None = 0,
        Available = 1,
        Connected = 2,
        Busy = 3,
        Unavailable = 4,
        Recharged = 5,
        Return = 6
    }

    /// <summary>
    /// [Status] of a DealingProtocol row this instance asked for.
    /// </summary>
    public enum DStatus
    {
        Pending = 0,
        Received = 1,
        Completed = 2
    }

    /// <summary>
    /// Screen areas of the user watchdog (DSTimers.AsyncUICntrlUserWatchDog_SetArea); the data
    /// source forms use the icon code of their kind.
    /// </summary>
    public enum UIBlockUse
    {
        Main = 1,
        Settings = 2,
        ClientInformation = 3,
        Job = 4,
        DataWarehouse = 5,
        DataSource = 11,
        DataSource_CSV = 15,
        DataSource_Excel = 16,
        DataSource_GSheets = 17,
        DataSource_MSAccess = 18,
        DataSource_MYSQL = 19,
        DataSource_Odata = 20,
        DataSource_ODBC = 21,
        DataSource_ORACLE = 22,
        DataSource_PostgreSQL = 23,
        DataSource_MARIADB = 45,
        DataSource_SQLITE = 47,
        DataSource_CLICKUP = 49
    }

    /// <summary>
    /// Tabs of the settings window.
    /// </summary>
    public enum TabSettings
    {
        General,
        DataSource,
        Device,
        Job,
        Advanced,
        DataWarehouse,
        About
    }

    /// <summary>
    /// Object type of a job step and of its zLog_ObjectStats and AgentProtocol rows.
    /// </summary>
    public enum ObjectType
    {
        Table = 1,
        Tableau = 2,
        Script = 3,
        CommandLine = 4,
        Export2CSV = 5,
        PowerBI = 6,
        View = 7,
        Label = 8,
        Jobs = 18
    }
}
