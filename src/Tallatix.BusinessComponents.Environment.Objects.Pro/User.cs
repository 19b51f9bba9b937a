namespace Tallatix.BusinessComponents.Environment.Objects.Pro
{
    using System;
    using System.Collections.Generic;
    using Tallatix.BusinessComponents.Core.Objects;
    using Valvavel.Core.Persistence;
    using Tallatix.Pro.Persistence.GlobalEntities;

    /// <summary>
    /// Implementation of the <see cref="UserBase"/> class for Tallatix Pro Line users.
    /// </summary>
    public class User : UserBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="User"/> class.
        /// </summary>
        public User()
        {
        }

        /// <summary>
        /// Initializes this instance for the specified user id.
        /// </summary>
        /// <param name="id">The user id.</param>
        /// <exception cref="KeyNotFoundException">A user with the id does not exist.</exception>
        public override void Init(int id)
        {
            IEntityContext context = this.Instance.Context;

            UserQueryEntity user;

            // The user is looked up within the entity context of the instance.
            using (new EntityContextScope(context))
            {
                QueryEntityAccessor<UserQueryEntity> accessor = new QueryEntityAccessor<UserQueryEntity>();
                SqlParameterCollection parameters = new SqlParameterCollection
                {
                    new SqlParameter(UserQueryEntity.Parameters.Id, id),
                };

                if (!accessor.TryLoadEntity(parameters, UserQueryEntity.Selects.UserById, out user))
                {
                    throw new KeyNotFoundException(string.Format("A User with Id {0} could not be found.", id));
                }
                // Id and Name are set only when the user exists. On KeyNotFoundException the
                // previous values are kept.
                this.Id = id;
                this.Name = user.Name;
            }
        }

        /// <summary>
        /// Reads the rights from DB.
        /// </summary>
        /// <param name="companyId">The company id.</param>
        public override void ReadRights(int companyId)
        {
            IEntityContext context = this.Instance.Context;

            using (new EntityContextScope(context))
            {
                QueryEntityAccessor<UserRightQueryEntity> accessor = new QueryEntityAccessor<UserRightQueryEntity>();
                SqlParameterCollection parameters = new SqlParameterCollection
                {
                    new SqlParameter(UserRightQueryEntity.Parameters.UserId, this.Id),
                };
                IList<UserRightQueryEntity> userright = accessor.LoadEntities(parameters, UserRightQueryEntity.Selects.RightsForUser);

                // The rights are cleared before refilling, so no rights from an earlier call
                // remain. The query filters only by this.Id, which Init must have set first.
                this.MapRights.Clear();
                foreach (UserRightQueryEntity right in userright)
                {
                    this.MapRights.Add(right.RightId, right.Value);
                }
            }
        }
    }
}
