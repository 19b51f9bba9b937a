// Stand-in for the maker's persistence framework (Valvavel.Core.Persistence): a database provider, which holds the
// parameters of its ODBC connection, and the scope that keeps that connection open.
namespace Valvavel.Core.Persistence
{
    using System;
    using System.Collections.Generic;
    using System.Data.Odbc;
    using System.Linq;

    public enum DatabaseParameter
    {
        Server,
        Database,
        Username,
        Password,
        ConnectionString,
        DataSource,
    }

    public interface IDatabaseProvider
    {
        string this[DatabaseParameter parameter] { get; set; }

        void ResetConnectionStringParameters();
    }

    public class DatabaseProvider : IDatabaseProvider
    {
        // The ODBC keyword of each parameter: ConnectionString names the data source; DataSource, a database file of
        // SQL Anywhere, has none on this server.
        private static readonly Dictionary<DatabaseParameter, string> Keywords = new Dictionary<DatabaseParameter, string>
        {
            { DatabaseParameter.ConnectionString, "DSN" },
            { DatabaseParameter.Server, "Servername" },
            { DatabaseParameter.Database, "Database" },
            { DatabaseParameter.Username, "UID" },
            { DatabaseParameter.Password, "PWD" },
        };

        private readonly Dictionary<DatabaseParameter, string> _parameters = new Dictionary<DatabaseParameter, string>();
        private int _scopes;

        public string this[DatabaseParameter parameter]
        {
            get
            {
                string value;
                return this._parameters.TryGetValue(parameter, out value) ? value : null;
            }

            set
            {
                this._parameters[parameter] = value;
            }
        }

        /// <summary>
        /// Gets the connection that the open scopes keep, or null.
        /// </summary>
        internal OdbcConnection Connection { get; private set; }

        public void ResetConnectionStringParameters()
        {
            this._parameters.Clear();
        }

        internal void OpenScope()
        {
            if (this._scopes == 0)
            {
                // The password in braces: the PostgreSQL driver reads a '+' in an unbraced one as a space, and braces
                // around the other values as part of them.
                var connection = new OdbcConnection(string.Join(";", Keywords
                    .Where(k => !string.IsNullOrEmpty(this[k.Key]))
                    .Select(k => k.Value + (k.Key == DatabaseParameter.Password ? "={" + this[k.Key] + "}" : "=" + this[k.Key]))));
                connection.Open();
                this.Connection = connection;
            }

            this._scopes++;
        }

        internal void CloseScope()
        {
            if (--this._scopes == 0)
            {
                this.Connection.Dispose();
                this.Connection = null;
            }
        }
    }

    /// <summary>
    /// Opens the provider's connection where none is open, and keeps it open while any scope on it lives.
    /// </summary>
    public sealed class DatabaseConnectionScope : IDisposable
    {
        private DatabaseProvider _provider;

        public DatabaseConnectionScope(IDatabaseProvider provider)
        {
            this._provider = (DatabaseProvider)provider;
            this._provider.OpenScope();
        }

        public void Dispose()
        {
            if (this._provider != null)
            {
                this._provider.CloseScope();
                this._provider = null;
            }
        }
    }
}
