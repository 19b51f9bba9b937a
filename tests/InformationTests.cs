/*
 * Checks the Pro line's information objects against the settings of the machine the tests run on,
 * so the expected DSN, server, database and folder values must be present there. Each test builds
 * its own DatabaseInformationPro, PathsPro or OptionsPro and goes through the enum indexers, where
 * members that share a value reach the same entry. Setting a parameter that may not be set, or
 * reading one outside the enum, must throw.
 */
namespace Tallatix.Tests
{
    using System;
    using Microsoft.Win32;
    using Tallatix.BusinessComponents.Core.Objects;
    using Tallatix.BusinessComponents.Environment.Objects.Pro;
    using Xunit;

    public class InformationTests
    {
        [Fact]
        public void Information_NamesTheProductAndGivesTheProLineObjectsOnce()
        {
            Information information = new Information();

            Assert.Equal("Tallatix professional", information.ApplicationName);
            Assert.IsType<DatabaseInformationPro>(information.DatabaseInformation);
            Assert.IsType<PathsPro>(information.Paths);
            Assert.IsType<OptionsPro>(information.Options);
            // Same, not Equal: reading Paths twice must give the one instance, so a value set on
            // it stays.
            Assert.Same(information.Paths, information.Paths);
        }

        [Fact]
        public void DatabaseInformation_ReadsTheRegistryAndHoldsTheNames()
        {
            IDatabaseInformation info = new DatabaseInformationPro();

            Assert.Equal("LXSYDSN", info[DatabaseInformationParameter.Dsn]);
            Assert.Equal("localhost", info[DatabaseInformationParameter.ServerName]);
            Assert.Equal("LXOffice", info[DatabaseInformationParameter.DatabaseName]);
            Assert.Equal("Global", info[DatabaseInformationParameter.GlobalConnectionName]);
            Assert.Equal("Company", info[DatabaseInformationParameter.CompanyConnectionName]);
            Assert.Equal("LXDBSRV", info[DatabaseInformationParameter.OfflineServerName]);
            // NeedsDatabaseStart is expected true here, while the Theory below writes FALSE to
            // turn it off, so that value has to be gone before this test runs.
            Assert.True(info.NeedsDatabaseStart);

            // GlobalDatabaseHost has the same enum value as ServerName, so the write shows under
            // both names; OfflineServerName is a separate member and keeps LXDBSRV.
            info[DatabaseInformationParameter.ServerName] = "other";
            Assert.Equal("other", info[DatabaseInformationParameter.GlobalDatabaseHost]);
            Assert.Equal("LXDBSRV", info[DatabaseInformationParameter.OfflineServerName]);
        }

        [Theory]
        [InlineData("ServerLokal")]
        [InlineData("EngineLokal")]
        public void DatabaseInformation_NeedsNoDatabaseStartWhenServerOrEngineIsRemote(string name)
        {
            // Either of the two values set to FALSE is enough to make NeedsDatabaseStart false.
            Registry.SetValue(RegistryPath.HKLMPro, name, "FALSE");
            try
            {
                Assert.False(new DatabaseInformationPro().NeedsDatabaseStart);
            }
            finally
            {
                // Deletes the value even when the assertion fails, so later tests that expect a
                // database start don't see it.
                Registry.LocalMachine.OpenSubKey(@"Software\Tallatix\Tallatix Professional", true).DeleteValue(name);
            }
        }

        [Fact]
        public void DatabaseInformation_RefusesToSetOfflineValues()
        {
            IDatabaseInformation info = new DatabaseInformationPro();

            // Online values can be set, as the ServerName write above shows, but each offline one
            // throws NotSupportedException.
            Assert.Throws<NotSupportedException>(() => info[DatabaseInformationParameter.OfflineDsn] = "x");
            Assert.Throws<NotSupportedException>(() => info[DatabaseInformationParameter.OfflineServerName] = "x");
            Assert.Throws<NotSupportedException>(() => info[DatabaseInformationParameter.OfflineDatabaseName] = "x");
        }

        [Fact]
        public void Paths_ReadTheFoldersFromTheRegistryAndSetTheDatabaseFolders()
        {
            IPathInformation paths = new PathsPro();

            Assert.Equal("/var/lib/tallatix/db", paths[PathParameter.DatabasePath]);
            Assert.Equal("/var/lib/tallatix/server", paths[PathParameter.DatabaseServerPath]);
            Assert.Equal("/opt/tallatix/help", paths[PathParameter.HelpPath]);
            Assert.Equal("/opt/tallatix/html", paths[PathParameter.HtmlPath]);
            Assert.Equal("/opt/tallatix/forms", paths[PathParameter.FormsPath]);
            // TempPath is a defined member with no value here: it reads as null instead of
            // throwing as an undefined member does.
            Assert.Null(paths[PathParameter.TempPath]);

            // ServerInstallPath is an alias of DatabaseServerPath, so after this write it reads
            // /server.
            paths[PathParameter.DatabasePath] = "/data";
            paths[PathParameter.DatabaseServerPath] = "/server";
            Assert.Equal("/data", paths[PathParameter.DatabasePath]);
            Assert.Equal("/server", paths[PathParameter.ServerInstallPath]);
        }

        [Fact]
        public void PathsAndOptions_RefuseOtherParameters()
        {
            IPathInformation paths = new PathsPro();
            IOptions options = new OptionsPro();

            // HelpPath and OpenServices can be read but not set, and a cast outside the enum such
            // as 99 can't be read; all of these throw ArgumentOutOfRangeException, not the
            // NotSupportedException of the offline database values.
            Assert.Throws<ArgumentOutOfRangeException>(() => paths[PathParameter.HelpPath] = "/help");
            Assert.Throws<ArgumentOutOfRangeException>(() => paths[(PathParameter)99]);
            Assert.Throws<ArgumentOutOfRangeException>(() => options[OptionParameter.OpenServices] = 1);
            Assert.Throws<ArgumentOutOfRangeException>(() => options[(OptionParameter)99]);
        }

        [Fact]
        public void Options_ReadOpenServicesAsZero()
        {
            // OpenServices is the enum's only member and reads as 0.
            Assert.Equal(0, new OptionsPro()[OptionParameter.OpenServices]);
        }
    }
}
