namespace Tallatix.BusinessComponents.Core.Objects
{
    /// <summary>
    /// The database settings of a product line.
    /// </summary>
    public interface IDatabaseInformation
    {
        string this[DatabaseInformationParameter parameter] { get; set; }

        /// <summary>
        /// Gets a value indicating whether the database server must be started before logging on.
        /// </summary>
        bool NeedsDatabaseStart { get; }
    }
}
