namespace Tallatix.BusinessComponents.Core.Objects
{
    /// <summary>
    /// The values of <see cref="IDatabaseInformation"/>.
    /// </summary>
    public enum DatabaseInformationParameter
    {
        Dsn,
        OfflineDsn,
        ServerName,
        OfflineServerName,
        DatabaseName,
        OfflineDatabaseName,
        GlobalConnectionName,
        CompanyConnectionName,

        // Names under which the log-on reads the same values.
        GlobalDatabaseProvider = GlobalConnectionName,
        CompanyDatabaseProvider = CompanyConnectionName,
        GlobalDatabaseHost = ServerName,
        GlobalDatabaseName = DatabaseName,
        GlobalDatabaseConnectionString = Dsn,
    }
}
