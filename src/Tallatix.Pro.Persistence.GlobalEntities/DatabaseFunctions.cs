namespace Tallatix.Pro.Persistence.GlobalEntities
{
    using Tallatix.Common.Exceptions;
    using Valvavel.Core.Persistence;

    /// <summary>
    /// Functions of the database server.
    /// </summary>
    public static class DatabaseFunctions
    {
        /// <summary>
        /// Ensures that the server has started the database file at <paramref name="path"/> under <paramref name="name"/>.
        /// </summary>
        /// <param name="context">The context whose global connection asks the server.</param>
        /// <param name="path">The database's file on the server.</param>
        /// <param name="name">The database's name.</param>
        /// <param name="autoStop">Whether the server may stop the database when its last connection closes.</param>
        /// <exception cref="ConnectionException">The server has no database of that name.</exception>
        /// <remarks>
        /// This server keeps all its databases online: a database it has is started, and one it hasn't can't be.
        /// </remarks>
        public static void EnsureStartedDatabase(IEntityContext context, string path, string name, bool autoStop)
        {
            using (new EntityContextScope(context))
            {
                DatabaseEntity database;
                SqlParameterCollection parameters = new SqlParameterCollection { new SqlParameter("Name", name) };
                if (!new QueryEntityAccessor<DatabaseEntity>().TryLoadEntity(parameters, "SELECT datname FROM pg_database WHERE datname = @Name", out database))
                {
                    throw new ConnectionException(string.Format("The database {0} ({1}) can't be started on the server.", name, path));
                }
            }
        }

        /// <summary>
        /// A database of the server.
        /// </summary>
        [QueryEntity("Global")]
        private class DatabaseEntity
        {
        }
    }
}
