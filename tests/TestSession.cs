namespace Tallatix.Tests
{
    using Tallatix.BusinessComponents.Core.Objects;
    using Tallatix.BusinessComponents.Environment.Objects.Pro;
    using Valvavel.Core.Persistence;

    /// <summary>
    /// Joins the classes as the application does, against the stand-in server that stubs/setup.sh registers.
    /// </summary>
    internal static class TestSession
    {
        /// <summary>
        /// Initializes the session with the product information and a new entity context, and gives a new log-on.
        /// </summary>
        public static LogOnPro Start()
        {
            Information information = new Information();
            // Each start initializes the session again with a new context, so no provider of an
            // earlier test is reused.
            Session.Instance.Initialize(information, new EntityContext(information.DatabaseInformation[DatabaseInformationParameter.Dsn]));
            return new LogOnPro();
        }

        /// <summary>
        /// Gives the calling thread's provider of that name, so a call on another thread asks on
        /// that thread.
        /// </summary>
        public static IDatabaseProvider Provider(string name)
        {
            return Session.Instance.Context.GetProviderInstance(name);
        }
    }
}
