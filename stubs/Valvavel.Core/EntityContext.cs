// Stand-in for the maker's persistence framework (Valvavel.Core.Persistence): the entity context, which gives each
// thread one database provider per name, and the scope that makes a context current on a thread.
namespace Valvavel.Core.Persistence
{
    using System;
    using System.Collections.Concurrent;
    using System.Threading;

    public interface IEntityContext
    {
        /// <summary>
        /// Raised when a thread gets a provider of a name for the first time.
        /// </summary>
        event EventHandler<DatabaseProviderNewEventArgs> DatabaseProviderNewedEvent;

        IDatabaseProvider GetProviderInstance(string name);
    }

    public class DatabaseProviderNewEventArgs : EventArgs
    {
        public DatabaseProviderNewEventArgs(string providerName, IDatabaseProvider databaseProvider, int managedThreadId)
        {
            this.ProviderName = providerName;
            this.DatabaseProvider = databaseProvider;
            this.ManagedThreadId = managedThreadId;
        }

        public string ProviderName { get; private set; }

        public IDatabaseProvider DatabaseProvider { get; private set; }

        public int ManagedThreadId { get; private set; }
    }

    /// <summary>
    /// The application's entity context, over the ODBC data source that it names.
    /// </summary>
    public class EntityContext : IEntityContext
    {
        private readonly ConcurrentDictionary<Tuple<int, string>, IDatabaseProvider> _providers =
            new ConcurrentDictionary<Tuple<int, string>, IDatabaseProvider>();

        private readonly string _dataSource;

        public EntityContext(string dataSource)
        {
            this._dataSource = dataSource;
            Default = this;
        }

        public event EventHandler<DatabaseProviderNewEventArgs> DatabaseProviderNewedEvent;

        /// <summary>
        /// Gets the context that the application created last, used where no <see cref="EntityContextScope"/> is open.
        /// </summary>
        internal static IEntityContext Default { get; private set; }

        public IDatabaseProvider GetProviderInstance(string name)
        {
            int threadId = Thread.CurrentThread.ManagedThreadId;
            Tuple<int, string> key = Tuple.Create(threadId, name);
            IDatabaseProvider provider;
            if (!this._providers.TryGetValue(key, out provider))
            {
                provider = new DatabaseProvider();
                provider[DatabaseParameter.ConnectionString] = this._dataSource;
                this._providers[key] = provider;
                EventHandler<DatabaseProviderNewEventArgs> handler = this.DatabaseProviderNewedEvent;
                if (handler != null)
                {
                    handler(this, new DatabaseProviderNewEventArgs(name, provider, threadId));
                }
            }

            return provider;
        }
    }

    /// <summary>
    /// Makes a context current on this thread until it is disposed.
    /// </summary>
    public sealed class EntityContextScope : IDisposable
    {
        [ThreadStatic]
        private static EntityContextScope _current;

        private readonly EntityContextScope _previous;
        private readonly IEntityContext _context;

        public EntityContextScope(IEntityContext context)
        {
            this._context = context;
            this._previous = _current;
            _current = this;
        }

        internal static IEntityContext CurrentContext
        {
            get { return _current != null ? _current._context : EntityContext.Default; }
        }

        public void Dispose()
        {
            _current = this._previous;
        }
    }
}
