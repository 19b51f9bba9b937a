namespace Tallatix.BusinessComponents.Core.Objects
{
    using Valvavel.Core.Persistence;

    /// <summary>
    /// The session of the application: its product information and entity context.
    /// </summary>
    public class Session
    {
        private static readonly Session _instance = new Session();

        private Session()
        {
        }

        /// <summary>
        /// Gets the session of the application, which exists before it is initialized.
        /// </summary>
        public static Session Instance
        {
            get { return _instance; }
        }

        public bool Initialized { get; private set; }

        public IEntityContext Context { get; private set; }

        public InformationBase Information { get; private set; }

        /// <summary>
        /// Initializes the session with the application's product information and entity context.
        /// </summary>
        public void Initialize(InformationBase information, IEntityContext context)
        {
            this.Information = information;
            this.Context = context;
            this.Initialized = true;
        }
    }
}
