namespace Tallatix.BusinessComponents.Environment.Objects.Pro
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Security.Authentication;
    using System.Security;
    using NLog;
    using Valvavel.Core.Persistence;
    using Tallatix.BusinessComponents.Core.Objects;
    using Tallatix.Common;
    using Tallatix.Common.Exceptions;
    using Microsoft.Win32;
    using Tallatix.Pro.Persistence.GlobalEntities;

    /// <summary>
    /// Implementation for login and session handling for the Tallatix Pro Line database.
    /// </summary>
    public class LogOnPro : LogOnBase
    {
        /// <summary>
        /// Declaration for Windows API call to impersonate a user.
        /// </summary>
        [DllImport("advapi32.dll")]
        private static extern int LogonUser(
            string lpszUsername,
            string lpszDomain,
            string lpszPassword,
            LogonType dwLogonType,
            int dwLogonProvider,
            out IntPtr phToken
            );

        /// <summary>
        /// Declaration of Windows API call to close a handle.
        /// </summary>
        /// <param name="hObject">The handle to close.</param>
        /// <returns>True of False</returns>
        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(
            IntPtr hObject
            );


        /// <summary>
        /// Logon type declarations
        /// </summary>
        public enum LogonType
        {
            /// <summary>
            /// This logon type is intended for users who will be interactively using the computer, such as a user being logged on by a terminal server, remote shell, or similar process. 
            /// This logon type has the additional expense of caching logon information for disconnected operations; therefore, it is inappropriate for some client/server applications, such as a mail server.
            /// </summary>
            LOGON32_LOGON_INTERACTIVE = 2,

            /// <summary>
            /// This logon type is intended for high performance servers to authenticate plaintext passwords.
            /// The LogonUser function does not cache credentials for this logon type.
            /// </summary>
            LOGON32_LOGON_NETWORK = 3,

            /// <summary>
            /// This logon type is intended for batch servers, where processes may be executing on behalf of a user without their direct intervention. 
            /// This type is also for higher performance servers that process many plaintext authentication attempts at a time, such as mail or Web servers. 
            /// The LogonUser function does not cache credentials for this logon type.
            /// </summary>
            LOGON32_LOGON_BATCH = 4,

            /// <summary>
            /// Indicates a service-type logon. The account provided must have the service privilege enabled.
            /// </summary>
            /// <remarks>
            /// 
            /// This logon type is for services that are started by the service control manager. 
            /// If your service process connects to applications and services that can be secured via Windows credentials, services should use the credentials of a user account or a service account.
            /// User accounts are preferable because service accounts, such as Local System, Network Service, and Local Service, are all shared accounts. 
            /// If a service connects by using a service account, other service processes can connect by using the same credentials, making mutual authentication impossible. 
            /// If a less privileged process is able to access the credentials, the process can impersonate the service.
            /// 
            /// To connect to network services, the service must have a known set of credentials (such as a domain user account) that can be used to access these network services. 
            /// Using an analogous local user account typically does not work, because most server processes validate credentials against a domain account database.
            /// This differs from LOGON32_LOGON_NETWORK, in that the newly logged-on user does not cache credentials for this logon type. 
            /// This logon type is not for a user who is physically at the computer.
            /// 
            /// </remarks>
            LOGON32_LOGON_SERVICE = 5,

            /// <summary>
            /// Indicates a Terminal Server session unlock operation for a previously logged on interactive user.
            /// The username and password are verified with respect to the authentication package used for the initial LOGON32_LOGON_INTERACTIVE or LOGON32_LOGON_NETWORK_CLEARTEXT logon. 
            /// 
            /// Important  This logon type is reserved for internal operating system use.
            /// </summary>
            LOGON32_LOGON_UNLOCK = 7,

            /// <summary>
            /// This logon type preserves the name and password in the authentication package, which allows the server to make connections to other network servers while impersonating the client. 
            /// This option allows a client's credentials to be delegated across a network link to another host.			
            /// A server can accept plaintext credentials from a client, call LogonUser, verify that the user can access the system across the network, and still communicate with other servers.
            /// 
            /// </summary>
            /// <remarks>
            /// Important  This logon type is reserved for internal operating system use and is not guaranteed to work across Windows versions.
            /// Because the username and password are sent over the network in plaintext, this logon type is the least preferred for performing remote connections. 
            /// Use only when alternative logon types, such as LOGON32_LOGON_NEW_CREDENTIALS or LOGON32_LOGON_INTERACTIVE, do not work in your scenario. 
            /// You can use LOGON32_LOGON_NEW_CREDENTIALS without having the credentials validated on the machine on which it is called.
            /// </remarks>
            LOGON32_LOGON_NETWORK_CLEARTEXT = 8,

            /// <summary>
            /// This logon type allows the caller to clone its current token and specify new credentials for outbound connections.			
            /// The new logon session has the same local identifier but uses different credentials for other network connections.
            /// By default, this logon type caches credentials only for outbound connections.
            /// 
            /// </summary>
            /// <remarks>
            /// Important  This logon type is reserved for internal operating system use and is not guaranteed to work across Windows versions.
            /// </remarks>
            LOGON32_LOGON_NEW_CREDENTIALS = 9,
        }

        /// <summary>
        /// Shared by all instances; debug output for password decryption errors and company
        /// database logon failures goes here.
        /// </summary>
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Name of the user in the global database.
        /// </summary>
        private string _databaseUserGlobal;

        /// <summary>
        /// The password for the global database
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SecureString _databasePasswordGlobal;

        /// <summary>
        /// Connection to the database context during the object lifetime.
        /// </summary>
        private DatabaseConnectionScope _connGlobal;

        /// <summary>
        /// Connection to the database context during the object lifetime.
        /// </summary>
        private DatabaseConnectionScope _connCompany;

        /// <summary>
        /// Event handler for <see cref="IEntityContext.DatabaseProviderNewedEvent"/>.
        /// </summary>
        private EventHandler<DatabaseProviderNewEventArgs> _newDatabaseProviderEvent;

        /// <summary>
        /// The id of the managed thread that created this instance. 
        /// </summary>
        private int _mainThreadId;

        /// <summary>
        /// Initializes a new instance of the <see cref="LogOnPro"/> class.
        /// </summary>
        public LogOnPro()
        {
        }

        /// <summary>
        /// Clears and disposes the <see cref="_databasePasswordGlobal"/> property.
        /// </summary>
        private void DisposePassword()
        {
            // The secret is cleared before disposing, and the field is set to null so repeated
            // calls do nothing and a new SecureString can be assigned.
            if (this._databasePasswordGlobal != null)
            {
                this._databasePasswordGlobal.Clear();
                this._databasePasswordGlobal.Dispose();
                this._databasePasswordGlobal = null;
            }
        }

        /// <summary>
        /// Sets the connection password.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <param name="password">The password.</param>
        /// <exception cref="System.ArgumentNullException">
        /// provider
        /// or
        /// password
        /// </exception>
        private static void SetConnectionPassword(IDatabaseProvider provider, SecureString password)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }

            if (password == null)
            {
                throw new ArgumentNullException("password");
            }

            // The BSTR is an unmanaged copy of the secret. ZeroFreeBSTR overwrites it with zeros
            // before freeing it, so it must run only after PtrToStringBSTR has copied the text
            // into the provider.
            IntPtr sourcePtr = Marshal.SecureStringToBSTR(password);
            provider[DatabaseParameter.Password] = Marshal.PtrToStringBSTR(sourcePtr);
            Marshal.ZeroFreeBSTR(sourcePtr);
        }


        /// <summary>
        /// Disposes a database connection scope.
        /// </summary>
        /// <param name="scope">The scope to dispose</param>
        private static void DisposeDatabaseScope(ref DatabaseConnectionScope scope)
        {
            // The caller's field is set to null so a second call, or a later null check on the
            // field, sees the scope as gone.
            if (scope != null)
            {
                scope.Dispose();
                scope = null;
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c>, to release both managed and unmanaged resources; 
        /// <c>false</c>, to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The company scope is released before the global scope, in the same order LogOff
                // uses.
                DisposeDatabaseScope(ref this._connCompany);
                DisposeDatabaseScope(ref this._connGlobal);
                if (this._databasePasswordGlobal != null)
                {
                    this.DisposePassword();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Starts the database. So users can login at the global database.
        /// </summary>
        public override void StartDatabase()
        {
            // Connects as the "_login_" default user so that user lookups against the global
            // database can run before anyone has logged on.
            this.LoginWithDefaultUser();
        }


        /// <summary>
        /// Logons the user with the specified user name.
        /// </summary>
        /// <exception cref="KeyNotFoundException">The user was not found.</exception>
        public override void LogOn(string username, string password)
        {
            // Throws unless the session was initialized, because the entity context below comes
            // from that instance.
            Check.Ensure(this.Instance.Initialized, Resources.Exceptions.SessionNotInitialized);

            IEntityContext context = this.Instance.Context;

            // Every logon first reconnects as the default user and replaces any existing global
            // scope, even if the credentials checked below then turn out to be wrong.
            this.LoginWithDefaultUser();

            // This user name does not use a stored password. The password is treated as a time
            // token and checked by LogOnWithOutlookUser.
            if (username == "_CrmUser_")
            {
                this.LogOnWithOutlookUser(password);
                return;                
            }

            //Hole Passwort des Users
            UserQueryEntity user;

            using (new EntityContextScope(context))
            {
                QueryEntityAccessor<UserQueryEntity> accessor = new QueryEntityAccessor<UserQueryEntity>();
                SqlParameterCollection parameters = new SqlParameterCollection
                {
                    new SqlParameter(UserQueryEntity.Parameters.Name, username),
                };
                if (!accessor.TryLoadEntity(parameters, UserQueryEntity.Selects.UserByName, out user))
                {
                    throw new KeyNotFoundException(string.Format("A user with the name {0} does not exist.", username));
                }

                // Lege .-Passwort an
                if (password == "")
                    password = ".";
                // An empty password is turned into "." before encoding, so "" and "." are accepted
                // for the same stored password. The encoded input is then compared with the
                // decrypted stored password using string.CompareTo, which is culture-sensitive.
                string encodedPassword = Encryption.EncodeString(password);

                // Vergleiche Passwort
                if (this.GetUxPwd(user.Password).CompareTo(encodedPassword) != 0)
                {
                    throw new AuthenticationException(string.Format("The password is not correct."));
                }

                // UserId and the credentials below are set only after the password comparison
                // succeeds.
                this.UserId = user.Id;

                // Setze Datenbankname für Verbindung
                this._databaseUserGlobal = string.Format("U{0}", user.Id);
                // Any earlier secret is wiped before the field is replaced.
                this.DisposePassword();
                // Zugriff auf neue globale Datenbank
                this._databasePasswordGlobal = new SecureString();
                // The encoded input, not the plain password, becomes the database password for the
                // per-user account "U{id}". For example, user id 12 connects as "U12".
                foreach(char ch in encodedPassword.ToCharArray())
                {
                    this._databasePasswordGlobal.AppendChar(ch);
                }
            }

            // Runs outside the entity context scope and opens the global connection with the
            // credentials just stored.
            this.ConnectToGlobal();
        }

        /// <summary>
        /// Logs on with supervisor id = 0.
        /// </summary>
        /// <exception cref="KeyNotFoundException">the superuser entity in the global database was not found.</exception>
        /// <exception cref="AuthenticationException">The credentials are not matching.</exception>
        private void LogOnWithSupervisor()
        {
            //Hole Passwort des Users
            UserQueryEntity user;
            // The account is fixed to id 0 and no password is checked here. Whether this logon is
            // allowed is decided entirely by the caller.
            using (new EntityContextScope(this.Instance.Context))
            {
                QueryEntityAccessor<UserQueryEntity> accessor = new QueryEntityAccessor<UserQueryEntity>();
                SqlParameterCollection parameters = new SqlParameterCollection
                {
                    new SqlParameter(UserQueryEntity.Parameters.Id, 0),
                };
                if (!accessor.TryLoadEntity(parameters, UserQueryEntity.Selects.UserById, out user))
                {
                    throw new KeyNotFoundException(string.Format("A user with the id {0} does not exist.", 0));
                }

                this.UserId = user.Id;
            }

            // The decrypted stored password is used directly as the database password. In LogOn
            // the encoded input is used instead; the two are equal whenever LogOn's comparison
            // succeeds.
            var cryptPwd = this.GetUxPwd(user.Password);
            
            // Setze Datenbankname für Verbindung
            this._databaseUserGlobal = string.Format("U{0}", user.Id);
            this.DisposePassword();
            // Zugriff auf neue globale Datenbank
            this._databasePasswordGlobal = new SecureString();
            foreach (char ch in cryptPwd.ToCharArray())
            {
                this._databasePasswordGlobal.AppendChar(ch);
            }
            this.ConnectToGlobal();
        }

        /// <summary>
        /// Logs the on with outlook user.
        /// </summary>
        /// <param name="password">The password.</param>
        /// <exception cref="AuthenticationException">If the password is wrong.</exception>
        private void LogOnWithOutlookUser(string password)
        {
            // The password must decode to a tick count. Text that does not decode to a number
            // throws FormatException, and a tick value outside the DateTime range throws
            // ArgumentOutOfRangeException.
            long dec = Convert.ToInt64(Encryption.DecodeString(password));
            DateTime decTime = new DateTime(dec);
            DateTime nowTime = DateTime.Now;

            // Accepts a token up to one minute old and never one from the future, using local
            // time. For example, with now at 10:00:30, a token at 09:59:45 passes, while tokens at
            // 09:59:30 (exactly 60 s old, excluded by the strict <) and at 10:00:31 are rejected.
            if (nowTime.Subtract(new TimeSpan(0, 1, 0)) < decTime && nowTime >= decTime)
            {
                this.LogOnWithSupervisor();
            }
            else
            {
                throw new AuthenticationException(string.Format("The password is not correct."));
            }
        }

        /// <summary>
        /// Logons to the Tallatix Pro Line database with Windows user credentials.
        /// </summary>
        /// <param name="username">The Windows username</param>
        /// <param name="password">The password.</param>
        /// <exception cref="KeyNotFoundException">if windows user not found in Tallatix Pro Line local user list.</exception>
        public override void LogOnWithWindowsUserCredentials(string username, string password)
        {
            // Throws unless the session was initialized, because the entity context below comes
            // from that instance.
            Check.Ensure(this.Instance.Initialized, Resources.Exceptions.SessionNotInitialized);

            IEntityContext context = this.Instance.Context;

            string dbUser;
            UserQueryEntity user;
            using (new EntityContextScope(context))
            {
                // The Windows credentials are checked before the default-user connection is made.
                // The user record is then looked up by the name without its domain, so "DOM\jdoe"
                // looks up "jdoe".
                if (!this.IsWindowsPasswordValid(username, password))
                {
                    throw new AuthenticationException(string.Format("The Windows credentials are not correct."));
                }

                // The default-user connection is needed for the user lookup that follows.
                this.LoginWithDefaultUser();

                QueryEntityAccessor<UserQueryEntity> accessor = new QueryEntityAccessor<UserQueryEntity>();
                dbUser = this.GetUserFromUsername(username);
                SqlParameterCollection parameters = new SqlParameterCollection()
                {
                    new SqlParameter(UserQueryEntity.Parameters.Name, dbUser),
                };
                if (!accessor.TryLoadEntity(parameters, UserQueryEntity.Selects.UserByName, out user))
                {
                    throw new KeyNotFoundException(
                        string.Format(
                        "A user with the name {0} does not exist in the Tallatix proffesional database.", dbUser));
                }
                // Setzen des Lexpro Users
                this.UserId = user.Id;

                // Setze Datenbankname für Verbindung
                this._databaseUserGlobal = string.Format("U{0}", user.Id);
                this.DisposePassword();
                // The database password comes from the stored user record, not from the Windows
                // password.
                string cryptPwd = this.GetUxPwd(user.Password);
                this._databasePasswordGlobal = new SecureString();
                foreach (char ch in cryptPwd.ToCharArray())
                {
                    this._databasePasswordGlobal.AppendChar(ch);
                }
                // Unlike LogOn, the global connection is opened while the entity context scope is
                // still active.
                this.ConnectToGlobal();
            }
        }

        /// <summary>
        /// Selects the current <see cref="CompanyListQueryEntity"/> for the session.
        /// </summary>
        /// <exception cref="KeyNotFoundException">The company doesn't exists.</exception>
        /// <exception cref="UnauthorizedAccessException">the owner of the session doesn't have the right to access the company.</exception>
        public override void SelectCompany(int id)
        {
            IEntityContext context = this.Instance.Context;

            CompanyListQueryEntity firma;
            using (new EntityContextScope(context))
            {
                QueryEntityAccessor<CompanyListQueryEntity> accessor = new QueryEntityAccessor<CompanyListQueryEntity>();
                SqlParameterCollection parameters = new SqlParameterCollection
                {
                    new SqlParameter(CompanyListQueryEntity.Parameters.Id, id),
                };

                // Existence is checked first so that a missing company raises KeyNotFoundException
                // rather than UnauthorizedAccessException.
                if (!accessor.TryLoadEntity(parameters, CompanyListQueryEntity.Selects.Exists, out firma))
                {
                    throw new KeyNotFoundException(string.Format("The company with the Id {0} does not exist.", id));
                }

                // The same collection is reused, so it is cleared first to avoid passing the Id
                // parameter twice.
                parameters.Clear();
                parameters.Add(new SqlParameter(CompanyListQueryEntity.Parameters.Id, id));
                parameters.Add(new SqlParameter(CompanyListQueryEntity.Parameters.UserId, this.UserId));

                if (!accessor.TryLoadEntity(parameters, CompanyListQueryEntity.Selects.CanAccessCompanyWithUserId, out firma))
                {
                    throw new UnauthorizedAccessException(
                        string.Format("The user with id {0} is not allowed to work with the company with the id {1}.",
                        this.UserId,
                        id));
                }
            }
            // CompanyId changes only after the company database has opened. If opening throws, the
            // previous CompanyId is kept.
            this.OpenCompanyDatabase(id);

            this.CompanyId = id;
        }

        /// <summary>
        /// Closes the current <see cref="CompanyListQueryEntity"/> for the session.
        /// </summary>
        public override void CloseCompany()
        {
            IEntityContext context = this.Instance.Context;
            IDatabaseInformation dbinfo = this.Instance.Information.DatabaseInformation;

            // The company provider's connection string parameters are reset before its scope is
            // released.
            context.GetProviderInstance(dbinfo[DatabaseInformationParameter.CompanyDatabaseProvider]).ResetConnectionStringParameters();
            DisposeDatabaseScope(ref this._connCompany);
        }

        /// <summary>
        /// Cancels the current session.
        /// </summary>
        public override void LogOff()
        {
            // CompanyId is not reset here, so IsConnectedToCompany still reports true while
            // RunningAttached is set and CompanyId > 0.
            this.CloseCompany();

            DisposeDatabaseScope(ref this._connGlobal);

            // Marks the session as disconnected, so a later Reconnect calls ConnectToGlobal again.
            this.SetConnected(false);
            this.RunningAttached = false;
        }

        /// <summary>
        /// Logs the onto the global database as default user.
        /// </summary>
        private void LoginWithDefaultUser()
        {
            IEntityContext context = this.Instance.Context;
            IDatabaseInformation dbinfo = this.Instance.Information.DatabaseInformation;

            IDatabaseProvider provider = context.GetProviderInstance(dbinfo[DatabaseInformationParameter.GlobalDatabaseProvider]);


            this.SetConnectionParamsFromDsn(provider);

            // A configured connection string wins. Otherwise the database name, host and, when a
            // server install path exists, the data source file are set separately.
            if (!string.IsNullOrEmpty(dbinfo[DatabaseInformationParameter.GlobalDatabaseConnectionString]))
            {
                provider[DatabaseParameter.ConnectionString] = dbinfo[DatabaseInformationParameter.GlobalDatabaseConnectionString];
            }
            else
            {
                provider[DatabaseParameter.Database] = dbinfo[DatabaseInformationParameter.GlobalDatabaseName];
                provider[DatabaseParameter.Server] = dbinfo[DatabaseInformationParameter.GlobalDatabaseHost];
                string serverPath = this.Instance.Information.Paths[PathParameter.ServerInstallPath];
                if (!string.IsNullOrEmpty(serverPath))
                {
                    // For example, a server path of "D:\Srv" gives "D:\Srv\LxOffice.db".
                    provider[DatabaseParameter.DataSource] = Path.Combine(serverPath, "LxOffice.db");
                }

            }

            // The default account is "_login_". Its password comes from the decrypted password
            // file, or falls back to "_login_" when no file exists or decryption reports an error,
            // and is then encoded.
            provider[DatabaseParameter.Username] = "_login_";
            string encodedPassword = Encryption.EncodeString(this.GetLoginPwd("_login_"));
            provider[DatabaseParameter.Password] = encodedPassword;

            // The old scope is disposed first. The outer scope opened by the using statement is
            // closed at the end of the block, so only the scope stored in _connGlobal stays open.
            DisposeDatabaseScope(ref this._connGlobal);
            using (new DatabaseConnectionScope(provider))
            {
                this._connGlobal = new DatabaseConnectionScope(provider);
            }
        }

        /// <summary>
        /// Opens the company database.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <exception cref="ConnectionException">
        /// when connecting fails or no access files found.
        /// </exception>
        /// <remarks>
        /// Called from <see cref="SelectCompany"/> and <see cref="Reconnect"/>.
        /// </remarks>
        private void OpenCompanyDatabase(int id)
        {
            IEntityContext context = this.Instance.Context;
            IDatabaseInformation dbinfo = this.Instance.Information.DatabaseInformation;

            // The company database name is "F" plus the id, for example id 7 gives "F7".
            string dbName = string.Format("F{0}", id);

            IDatabaseProvider provider = context.GetProviderInstance(dbinfo[DatabaseInformationParameter.CompanyDatabaseProvider]);
            this.InitCompanyProvider(dbinfo, dbName, provider);

            // The path is upper-cased so that the "\LXOFFICE.DB" suffix is removed regardless of
            // its case. The resulting path stays upper case, for example
            // "d:\firmendb\lan\t1\lxoffice.db" becomes "D:\FIRMENDB\LAN\T1\F1\LXCompany.db" for
            // company 1. A null ServerPath throws at ToUpperInvariant.
            string serverDatabasePath = ServerPathQueryEntity.LoadEntityDefault().ServerPath;
            
            _log.Debug("ServerDatabasePath from database: {0}", serverDatabasePath);
            serverDatabasePath = serverDatabasePath.ToUpperInvariant();
            serverDatabasePath = serverDatabasePath.Replace(@"\LXOFFICE.DB", "");
            _log.Debug("Modified serverDatabasePath from database: {0}", serverDatabasePath);

            serverDatabasePath = Path.Combine(serverDatabasePath, dbName);
            serverDatabasePath = Path.Combine(serverDatabasePath, "LXCompany.db");

           // Sample: D:\FIRMENDB\LAN\T1\F1\LXCompany.db
            
            DatabaseFunctions.EnsureStartedDatabase(context, serverDatabasePath, dbName, true);
            // The old company scope is released only after the target database has been started.
            _log.Trace("Disposing old connection");
            DisposeDatabaseScope(ref this._connCompany);

            _log.Trace("Trying to logon in {0}", dbName);
            // Failures are logged and rethrown. Because the old scope was already disposed,
            // _connCompany stays null, IsConnectedToCompany reports false, and Reconnect will try
            // again.
            try
            {
                using (new DatabaseConnectionScope(provider))
                {
                    this._connCompany = new DatabaseConnectionScope(provider);
                }
            }
            catch(Exception e)
            {
                _log.Error(e, "Unable to open company database {0}", dbName);
                throw;
            }
            _log.Trace("Logon succeeded in {0}", dbName);
        }

        /// <summary>
        /// Initializes the company provider.
        /// </summary>
        /// <param name="dbinfo">The database information.</param>
        /// <param name="companyDatabaseName">Name of the company database.</param>
        /// <param name="companyProvider">The company provider.</param>
        private void InitCompanyProvider(IDatabaseInformation dbinfo, string companyDatabaseName, IDatabaseProvider companyProvider)
        {
            // The company database uses the same per-user account and password as the global
            // database, so a logon must have stored them first. A null password throws
            // ArgumentNullException from SetConnectionPassword.
            companyProvider[DatabaseParameter.Username] = this._databaseUserGlobal;
            SetConnectionPassword(companyProvider, this._databasePasswordGlobal);

            companyProvider[DatabaseParameter.Database] = companyDatabaseName;
            companyProvider[DatabaseParameter.Server] = dbinfo[DatabaseInformationParameter.GlobalDatabaseHost];

            // This overwrites the company connection string with the global connection string
            // after the separate parameters have been set.
            companyProvider[DatabaseParameter.ConnectionString] = dbinfo[DatabaseInformationParameter.GlobalDatabaseConnectionString];
        }

        /// <summary>
        /// Reconnects to the current global and company database.
        /// </summary>
        public override void Reconnect()
        {
            // reconnect
            if (!this.IsConnected())
            {
                // The global connection is restored before the company one. The company database
                // is reopened only when CompanyId > 0; 0 means no company is selected.
                this.ConnectToGlobal();
            }

            // reconnect to company database
            if (!this.IsConnectedToCompany() && this.CompanyId > 0)
            {
                this.OpenCompanyDatabase(this.CompanyId);
            }
        }



        /// <summary>
        /// Determines whether there is an open connection to a company database.
        /// </summary>
        /// <returns>true, if session is connected to a company database.</returns>
        public override bool IsConnectedToCompany()
        {
            // In attached mode this instance holds no company scope of its own, so any CompanyId
            // above 0 counts as connected.
            if (this.RunningAttached)
            {
                return this.CompanyId > 0;
            }

            return this._connCompany != null;
        }

        /// <summary>
        /// Connects to the global database.
        /// </summary>
        private void ConnectToGlobal()
        {
            IEntityContext context = this.Instance.Context;
            IDatabaseInformation dbinfo = this.Instance.Information.DatabaseInformation;

            IDatabaseProvider provider = context.GetProviderInstance(dbinfo[DatabaseInformationParameter.GlobalDatabaseProvider]);
            this.InitGlobalProvider(dbinfo, provider);

            // The old scope is disposed first, and only the scope stored in _connGlobal outlives
            // the using block.
            DisposeDatabaseScope(ref this._connGlobal);
            using (new DatabaseConnectionScope(provider))
            {
                this._connGlobal = new DatabaseConnectionScope(provider);
            }
            // The connected flag is set only after the scope was created. If creating it throws,
            // the flag is left unchanged.
            this.SetConnected(true);

            // The handler is attached after a successful connect, so providers created later on
            // other threads receive these credentials.
            this.AttachToDatabaseProviderEvent();
        }

        /// <summary>
        /// Initializes the global provider.
        /// </summary>
        /// <param name="dbinfo">The database information.</param>
        /// <param name="globalConnection">The global connection.</param>
        private void InitGlobalProvider(IDatabaseInformation dbinfo, IDatabaseProvider globalConnection)
        {
            globalConnection[DatabaseParameter.Username] = this._databaseUserGlobal;
            SetConnectionPassword(globalConnection, this._databasePasswordGlobal);

            globalConnection[DatabaseParameter.Database] = dbinfo[DatabaseInformationParameter.GlobalDatabaseName];
            globalConnection[DatabaseParameter.Server] = dbinfo[DatabaseInformationParameter.GlobalDatabaseHost];
        }

        /// <summary>
        /// Attaches to database provider event of new entity context. And saves the current managed thread id for decision of who wants to set this.
        /// </summary>
        private void AttachToDatabaseProviderEvent()
        {
            // The handler is attached at most once per instance, and the thread id is recorded
            // only at that first attach.
            if (this._newDatabaseProviderEvent != null)
            {
                return;
            }

            this._newDatabaseProviderEvent = this.DatabaseProviderNewed;
            this.Instance.Context.DatabaseProviderNewedEvent += this._newDatabaseProviderEvent;
            this._mainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>
        /// Eventhandler for new database provider instances...
        /// </summary>
        private void DatabaseProviderNewed(object sender, DatabaseProviderNewEventArgs args)
        {
            if (args == null)
            {
                return;
            }

            // Providers created on the recording thread are skipped. Only providers created on
            // other threads get the credentials copied into them.
            if (args.ManagedThreadId == this._mainThreadId)
            {
                return;
            }

            IDatabaseProvider providerInstance = args.DatabaseProvider;

            IDatabaseInformation dbinfo = this.Instance.Information.DatabaseInformation;
            if (args.ProviderName == dbinfo[DatabaseInformationParameter.GlobalDatabaseProvider])
            {
                this.InitGlobalProvider(dbinfo, providerInstance);
            }
            else if (args.ProviderName == dbinfo[DatabaseInformationParameter.CompanyDatabaseProvider])
            {
                // Uses the current CompanyId. While no company is selected this produces "F0".
                string dbName = string.Format("F{0}", this.CompanyId);
                InitCompanyProvider(dbinfo, dbName, providerInstance);
            }
        }

        /// <summary>
        /// Reads connection parameters such as start mode and engine name of the data source from the registry.
        /// </summary>
        /// <param name="provider">The provider.</param>
        private void SetConnectionParamsFromDsn(IDatabaseProvider provider)
        {
            var dsn = this.Instance.Information.DatabaseInformation[DatabaseInformationParameter.GlobalDatabaseConnectionString];
            string registry = @"HKEY_LOCAL_MACHINE\SOFTWARE\ODBC\ODBC.INI\" + dsn;

            string start = (string)Registry.GetValue(registry, "Start", "");
            string stop = (string)Registry.GetValue(registry, "AutoStop", "");
            string engine = (string)Registry.GetValue(registry, "EngineName", "");
        }

        /// <summary>
        /// Attaches to global connection.
        /// </summary>
        /// <param name="userId">Id of the user in the database.</param>
        public override void AttachToGlobalConnection(int userId)
        {
            // Attached mode stores no password and opens no connection. It only records the user
            // and marks the session as connected.
            this.UserId = userId;
            this._databaseUserGlobal = string.Format("U{0}", userId);

            this.SetConnected(true);
            this.RunningAttached = true;
        }

        /// <summary>
        /// Attaches to company connection.
        /// </summary>
        /// <param name="companyId">Id of the company in database.</param>
        public override void AttachToCompanyConnection(int companyId)
        {
            this.RunningAttached = true;
            this.CompanyId = companyId;
        }

        /// <summary>
        /// Detaches from company connection.
        /// </summary>
        public override void DetachFromCompanyConnection()
        {
            // Only CompanyId is reset; RunningAttached stays true.
            this.CompanyId = 0;
        }

        /// <summary>
        /// Test windows password for SSO.
        /// </summary>
        /// <param name="username">The name of the user on the windows domain.</param>
        /// <param name="password">The account password to validate.</param>
        /// <returns>True if the password is valid for the specified domain and username; otherwise, false.</returns>
        public bool IsWindowsPasswordValid(string username, string password)
        {
            // A name without a backslash gives an empty domain. With several backslashes, only the
            // first two segments are used.
            string user = this.GetUserFromUsername(username);
            string domain = this.GetDomainFromUsername(username);
            return IsWindowsPasswordValid(user, password, domain);
        }

        /// <summary>
        /// Test windows password for SSO.
        /// </summary>
        /// <param name="username">The name of the user on the domain.</param>
        /// <param name="password">The account password to validate.</param>
        /// <param name="domain">The domain against which to validate the credentials.</param>
        /// <returns>True if the password is valid for the specified domain and username; otherwise, false.</returns>
        public bool IsWindowsPasswordValid(string username, string password, string domain)
        {
            IntPtr tokenHandle;

            // Uses a batch logon. The result is decided only by whether a non-zero token handle
            // came back; the handle is closed first, and its value is still read afterwards.
            LogonUser(username, domain, password, LogonType.LOGON32_LOGON_BATCH, 0, out tokenHandle);

            CloseHandle(tokenHandle);

            if (tokenHandle.ToInt32() != 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the user from username.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns>username string</returns>
        public string GetUserFromUsername(string user)
        {
            // Splits on backslash, so "DOM\jdoe" gives "jdoe" and "a\b\c" gives "b". A null
            // argument throws NullReferenceException.
            string[] str = user.Split('\\');
            if (str.Length > 1)
            {
                return str[1];
            }
            else
            {
                return user;
            }
        }

        /// <summary>
        /// Gets the domain from username.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns>domain string</returns>
        public string GetDomainFromUsername(string user)
        {
            // "DOM\jdoe" gives "DOM". A name without a backslash gives string.Empty.
            string[] str = user.Split('\\');
            if (str.Length > 1)
            {
                return str[0];
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Declarations of dll call to decrypt/encrypt Pro Line encrypted global passwords.
        /// </summary>
        /// <param name="input">The password.</param>
        /// <param name="lengthOfInputString">length of the input password.</param>
        /// <param name="errorCode">The error number.</param>
        /// <param name="nVersionToUse">The version to use.</param>
        /// <returns>Password.</returns>
        [DllImport("LxEncrDecr.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Decrypt(string input, int lengthOfInputString, out int errorCode, int nVersionToUse);

        /// <summary>
        /// Declarations of dll call to decrypt/encrypt Pro Line encrypted global passwords.
        /// </summary>
        /// <param name="fileName">Destination file name</param>
        /// <param name="errorCode">The error number.</param>
        /// <returns>Password.</returns>
        [DllImport("LxEncrDecr.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr DecryptFromFile(string fileName, out int errorCode);

        /// <summary>
        /// Get GlobalPassword to connect database with data source.
        /// </summary>
        /// <param name="oldPwd">The password used when no password file can be decrypted.</param>
        /// <returns>Global password.</returns>
        private string GetLoginPwd(string oldPwd)
        {
            string loginPwd = oldPwd;
            int errorCode = 0;

            var path = this.Instance.Information.Paths[PathParameter.ServerInstallPath];
            
            if(!string.IsNullOrEmpty(path))
            {
                if (File.Exists(Path.Combine(path, "lxoffice.dd")))
                {
                    // When the path is empty or the "lxoffice.dd" file is missing, the decryption
                    // call is skipped and oldPwd is returned.
                    loginPwd = Marshal.PtrToStringAnsi(DecryptFromFile(Path.Combine(path, "lxoffice.dd"), out errorCode));
                }
            }

            // A negative error code falls back to oldPwd. Zero or a positive code returns the
            // decrypted text.
            if (errorCode < 0)
            {
                _log.Debug("Error {0} in function GetLoginPwd", errorCode);
                return oldPwd;
            }

            return loginPwd;
        }

        /// <summary>
        /// Get Ux Password to connect database with Ux-Users.
        /// </summary>
        /// <param name="cryptpwd">The encrypted Ux password.</param>
        /// <returns>Ux Global password.</returns>
        private string GetUxPwd(string cryptpwd)
        {
            string uxPwd;
            int errorCode = 0;
            int inputStrLength = cryptpwd.Length;

            // When decryption reports a negative error code, the input is returned unchanged, so a
            // value that cannot be decrypted is used as it is.
            uxPwd = Marshal.PtrToStringAnsi(Decrypt(cryptpwd, inputStrLength, out errorCode, -1));

            if (errorCode < 0)
            {
                _log.Debug("Error {0} in function GetUxPwd", errorCode);
                return cryptpwd;
            }

            return uxPwd;
        }
    }
}
