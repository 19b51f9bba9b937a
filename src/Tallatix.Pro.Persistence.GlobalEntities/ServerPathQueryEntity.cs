namespace Tallatix.Pro.Persistence.GlobalEntities
{
    using Valvavel.Core.Persistence;

    /// <summary>
    /// The path of the global database's file on the server, such as D:\FIRMENDB\LAN\T1\LXOFFICE.DB.
    /// </summary>
    [QueryEntity("Global")]
    public class ServerPathQueryEntity
    {
        public string ServerPath { get; set; }

        public static ServerPathQueryEntity LoadEntityDefault()
        {
            ServerPathQueryEntity entity;
            new QueryEntityAccessor<ServerPathQueryEntity>().TryLoadEntity(new SqlParameterCollection(), "SELECT ServerPath FROM ServerPath", out entity);
            return entity;
        }
    }
}
