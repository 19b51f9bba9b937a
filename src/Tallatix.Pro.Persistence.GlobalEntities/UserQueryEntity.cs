/*
 * Maps a row of the Users table of the global database, looked up either by id or by name.
 */
namespace Tallatix.Pro.Persistence.GlobalEntities
{
    using Valvavel.Core.Persistence;

    /// <summary>
    /// A user of the global database, with the encrypted password.
    /// </summary>
    [QueryEntity("Global")]
    public class UserQueryEntity
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Password { get; set; }

        public static class Parameters
        {
            public const string Id = "Id";
            public const string Name = "Name";
        }

        public static class Selects
        {
            public const string UserById = "SELECT Id, Name, Password FROM Users WHERE Id = @Id";
            public const string UserByName = "SELECT Id, Name, Password FROM Users WHERE Name = @Name";
        }
    }
}
