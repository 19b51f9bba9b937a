/*
 * Maps one row of a user's rights, loaded through the provider named Global: RightsForUser selects
 * RightId and Value, and its @UserId placeholder takes the parameter named by Parameters.UserId.
 */
namespace Tallatix.Pro.Persistence.GlobalEntities
{
    using Valvavel.Core.Persistence;

    /// <summary>
    /// The value of a right of a user.
    /// </summary>
    [QueryEntity("Global")]
    public class UserRightQueryEntity
    {
        public int RightId { get; set; }

        public int Value { get; set; }

        public static class Parameters
        {
            public const string UserId = "UserId";
        }

        public static class Selects
        {
            public const string RightsForUser = "SELECT RightId, Value FROM UserRights WHERE UserId = @UserId";
        }
    }
}
