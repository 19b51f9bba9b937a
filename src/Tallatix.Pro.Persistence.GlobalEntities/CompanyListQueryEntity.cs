/*
 * Holds the parameter names and SQL text for two company checks against the global database:
 * whether a company id exists, and whether a user is linked to it.
 */
namespace Tallatix.Pro.Persistence.GlobalEntities
{
    using Valvavel.Core.Persistence;

    /// <summary>
    /// A company of the global database's company list.
    /// </summary>
    [QueryEntity("Global")]
    public class CompanyListQueryEntity
    {
        public static class Parameters
        {
            public const string Id = "Id";
            public const string UserId = "UserId";
        }

        public static class Selects
        {
            public const string Exists = "SELECT Id FROM Companies WHERE Id = @Id";
            /// <summary>
            /// An empty result means the user has no entry for that company.
            /// </summary>
            public const string CanAccessCompanyWithUserId = "SELECT CompanyId FROM CompanyUsers WHERE CompanyId = @Id AND UserId = @UserId";
        }
    }
}
