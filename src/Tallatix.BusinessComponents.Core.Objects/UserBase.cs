namespace Tallatix.BusinessComponents.Core.Objects
{
    using System.Collections.Generic;

    /// <summary>
    /// The user of the session and the user's rights.
    /// </summary>
    public abstract class UserBase
    {
        private readonly Dictionary<int, int> _mapRights = new Dictionary<int, int>();

        public Session Instance
        {
            get { return Session.Instance; }
        }

        public int Id { get; protected set; }

        public string Name { get; protected set; }

        /// <summary>
        /// Gets the rights of the user: the value of each right id.
        /// </summary>
        public IDictionary<int, int> MapRights
        {
            get { return this._mapRights; }
        }

        public abstract void Init(int id);

        public abstract void ReadRights(int companyId);
    }
}
