/*
 * Holds the product name and lazily creates its database settings, folders and options through
 * factory methods that each subclass supplies, caching each result for later reads.
 */
namespace Tallatix.BusinessComponents.Core.Objects
{
    /// <summary>
    /// Information on the product: its name, database settings, folders and options.
    /// </summary>
    public abstract class InformationBase
    {
        private IDatabaseInformation _databaseInformation;
        private IPathInformation _paths;
        private IOptions _options;

        public string ApplicationName { get; protected set; }

        public IDatabaseInformation DatabaseInformation
        {
            // The first read calls CreateDatabaseInformation and stores the result, and later
            // reads reuse it; if the factory returned null, it is called again on the next read.
            get { return this._databaseInformation ?? (this._databaseInformation = this.CreateDatabaseInformation()); }
        }

        public IPathInformation Paths
        {
            get { return this._paths ?? (this._paths = this.CreatePathInformation()); }
        }

        public IOptions Options
        {
            get { return this._options ?? (this._options = this.CreateOptions()); }
        }

        public abstract IDatabaseInformation CreateDatabaseInformation();

        public abstract IOptions CreateOptions();

        public abstract IPathInformation CreatePathInformation();
    }
}
