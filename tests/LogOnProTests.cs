/*
 * Drives LogOnPro through its log-on life cycle and checks the outcome in the parameters of the
 * Global and Company providers, read through TestSession.Provider. The order the tests follow is
 * LogOn, then SelectCompany, then CloseCompany or LogOff; Reconnect restores what LogOff ended.
 * The expected database user is U followed by the user's id (U1 for anna, U0 for the CRM
 * supervisor), and the company database is F followed by the company id.
 */
namespace Tallatix.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Security.Authentication;
    using System.Threading;
    using Tallatix.BusinessComponents.Environment.Objects.Pro;
    using Tallatix.Common;
    using Tallatix.Common.Exceptions;
    using Valvavel.Core.Persistence;
    using Xunit;

    public class LogOnProTests
    {
        [Fact]
        public void StartDatabase_LogsOnToTheGlobalDatabaseAsLoginUser()
        {
            using (LogOnPro logOn = TestSession.Start())
            {
                logOn.StartDatabase();

                // Before any user logs on, StartDatabase connects the global provider as _login_,
                // which is already enough to load user 2 by id.
                Assert.Equal("_login_", TestSession.Provider("Global")[DatabaseParameter.Username]);
                User user = new User();
                user.Init(2);
                Assert.Equal("bernd", user.Name);
            }
        }

        [Fact]
        public void LogOn_ConnectsAsTheUser()
        {
            using (LogOnPro logOn = TestSession.Start())
            {
                logOn.LogOn("anna", "anna1");

                // A successful LogOn leaves the global connection open under a database user
                // derived from the id, not under the log-on name.
                Assert.Equal(1, logOn.UserId);
                Assert.True(logOn.IsConnected());
                Assert.Equal("U1", TestSession.Provider("Global")[DatabaseParameter.Username]);

                // An empty password stands for ".".
                logOn.LogOn("bernd", "");
                Assert.Equal(2, logOn.UserId);
            }
        }

        [Fact]
        public void LogOn_RefusesAnUnknownUserAndAWrongPassword()
        {
            using (LogOnPro logOn = TestSession.Start())
            {
                // An unknown name and a wrong password fail with different exception types, and
                // neither leaves a connection open.
                Assert.Throws<KeyNotFoundException>(() => logOn.LogOn("nobody", "anna1"));
                Assert.Throws<AuthenticationException>(() => logOn.LogOn("anna", "bernd"));
                Assert.False(logOn.IsConnected());
            }
        }

        [Fact]
        public void LogOn_RefusesAnUninitializedSession()
        {
            // A new application domain has a session of its own, which nothing has initialized.
            AppDomain domain = AppDomain.CreateDomain("uninitialized", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // DoCallBack runs LogOnWithoutSession inside the new domain and the exception
                // comes back across the boundary; its message is compared word for word.
                InvalidOperationException e = Assert.Throws<InvalidOperationException>(() => domain.DoCallBack(LogOnWithoutSession));
                Assert.Equal("The session object is not initialized.", e.Message);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void LogOn_AsCrmUserWithAFreshTicketIsTheSupervisor()
        {
            using (LogOnPro logOn = TestSession.Start())
            {
                // The CRM user's password is a ticket: the current time's Ticks as a decimal
                // string, encoded with Encryption. A ticket made now logs on as user 0, and one
                // made two minutes earlier is refused.
                logOn.LogOn("_CrmUser_", Encryption.EncodeString(DateTime.Now.Ticks.ToString()));

                Assert.Equal(0, logOn.UserId);
                Assert.Equal("U0", TestSession.Provider("Global")[DatabaseParameter.Username]);
                string oldTicket = Encryption.EncodeString(DateTime.Now.AddMinutes(-2).Ticks.ToString());
                Assert.Throws<AuthenticationException>(() => logOn.LogOn("_CrmUser_", oldTicket));
            }
        }

        [Fact]
        public void LogOnWithWindowsUserCredentials_LogsOnAsTheUserOfThatName()
        {
            using (LogOnPro logOn = TestSession.Start())
            {
                // The Windows name is split at the backslash, and without one the domain is empty.
                // anna1 is anna's log-on password, not her Windows one, so both the check and the
                // Windows log-on refuse it.
                Assert.Equal("anna", logOn.GetUserFromUsername(@"TALLATIX\anna"));
                Assert.Equal("TALLATIX", logOn.GetDomainFromUsername(@"TALLATIX\anna"));
                Assert.Equal(string.Empty, logOn.GetDomainFromUsername("anna"));
                Assert.False(logOn.IsWindowsPasswordValid(@"TALLATIX\anna", "anna1"));
                Assert.Throws<AuthenticationException>(() => logOn.LogOnWithWindowsUserCredentials(@"TALLATIX\anna", "anna1"));

                // With the Windows password, the log-on takes the user named after the backslash,
                // anna with id 1.
                Assert.True(logOn.IsWindowsPasswordValid(@"TALLATIX\anna", "winpass"));
                logOn.LogOnWithWindowsUserCredentials(@"TALLATIX\anna", "winpass");
                Assert.Equal(1, logOn.UserId);
                Assert.True(logOn.IsConnected());
            }
        }

        [Fact]
        public void SelectCompany_OpensTheCompanyDatabase()
        {
            using (LogOnPro logOn = TestSession.Start())
            {
                logOn.LogOn("anna", "anna1");

                // The company connection uses the same database user as the global one, and
                // company 1's database F1.
                logOn.SelectCompany(1);

                Assert.Equal(1, logOn.CompanyId);
                Assert.True(logOn.IsConnectedToCompany());
                Assert.Equal("F1", TestSession.Provider("Company")[DatabaseParameter.Database]);
                Assert.Equal("U1", TestSession.Provider("Company")[DatabaseParameter.Username]);
            }
        }

        [Fact]
        public void SelectCompany_RefusesUnknownForbiddenAndMissingCompanies()
        {
            using (LogOnPro logOn = TestSession.Start())
            {
                logOn.LogOn("anna", "anna1");

                // Company 99 doesn't exist, anna may not open 2, and 3 has no database to connect
                // to; after each failure CompanyId stays 0 and no company connection is open.
                Assert.Throws<KeyNotFoundException>(() => logOn.SelectCompany(99));
                Assert.Throws<UnauthorizedAccessException>(() => logOn.SelectCompany(2));
                Assert.Throws<ConnectionException>(() => logOn.SelectCompany(3));
                Assert.Equal(0, logOn.CompanyId);
                Assert.False(logOn.IsConnectedToCompany());
            }
        }

        [Fact]
        public void CloseCompanyLogOffAndDispose_EndTheConnections()
        {
            // No using block: the test ends the log-on itself, and Dispose after a fresh LogOn
            // must close the global connection too.
            LogOnPro logOn = TestSession.Start();
            logOn.LogOn("anna", "anna1");
            logOn.SelectCompany(1);

            logOn.CloseCompany();
            Assert.False(logOn.IsConnectedToCompany());
            Assert.Null(TestSession.Provider("Company")[DatabaseParameter.Database]);

            logOn.LogOff();
            Assert.False(logOn.IsConnected());

            logOn.LogOn("anna", "anna1");
            logOn.Dispose();
            Assert.False(logOn.IsConnected());
        }

        [Fact]
        public void Reconnect_ReopensTheGlobalAndCompanyConnections()
        {
            using (LogOnPro logOn = TestSession.Start())
            {
                // bernd, unlike anna, may open company 2. Reconnect after LogOff reopens both
                // connections with the same user and company, so LogOff keeps them.
                logOn.LogOn("bernd", "");
                logOn.SelectCompany(2);
                logOn.LogOff();

                logOn.Reconnect();

                Assert.True(logOn.IsConnected());
                Assert.True(logOn.IsConnectedToCompany());
                Assert.Equal("F2", TestSession.Provider("Company")[DatabaseParameter.Database]);
            }
        }

        [Fact]
        public void AttachedToTheHostsConnections_TheCompanyIsTheHosts()
        {
            using (LogOnPro logOn = TestSession.Start())
            {
                // Attaching takes over the host's connections for user 2 instead of logging on,
                // and RunningAttached reports it.
                logOn.AttachToGlobalConnection(2);
                logOn.AttachToCompanyConnection(2);

                Assert.Equal(2, logOn.UserId);
                Assert.True(logOn.IsConnected());
                Assert.True(logOn.RunningAttached);
                Assert.True(logOn.IsConnectedToCompany());

                logOn.DetachFromCompanyConnection();
                Assert.False(logOn.IsConnectedToCompany());
            }
        }

        [Fact]
        public void ProvidersOfOtherThreads_GetTheSessionsCredentials()
        {
            using (LogOnPro logOn = TestSession.Start())
            {
                logOn.LogOn("anna", "anna1");
                logOn.SelectCompany(1);
                IDatabaseProvider global = null, company = null;
                string name = null;

                // EntityContext gives each thread its own provider per name, holding only the data
                // source at first, so the values read on this thread must have been filled in for
                // it after the log-on.
                Thread thread = new Thread(() =>
                {
                    global = TestSession.Provider("Global");
                    company = TestSession.Provider("Company");
                    User user = new User();
                    user.Init(2);
                    name = user.Name;
                });
                thread.Start();
                thread.Join();

                Assert.Equal("U1", global[DatabaseParameter.Username]);
                // The provider holds the password encoded, and Encryption gives the same code for
                // the same string, so the two can be compared.
                Assert.Equal(Encryption.EncodeString("anna1"), global[DatabaseParameter.Password]);
                Assert.Equal("LXOffice", global[DatabaseParameter.Database]);
                Assert.Equal("F1", company[DatabaseParameter.Database]);
                Assert.Equal("bernd", name);
            }
        }

        /// <summary>
        /// Static and parameterless so DoCallBack can run it in the other domain, whose Session
        /// instance has never been initialized.
        /// </summary>
        private static void LogOnWithoutSession()
        {
            new LogOnPro().LogOn("anna", "anna1");
        }
    }
}
