namespace Tallatix.Common.Exceptions
{
    using System;

    /// <summary>
    /// A database can't be connected to or its files aren't found.
    /// </summary>
    public class ConnectionException : Exception
    {
        public ConnectionException(string message)
            : base(message)
        {
        }
    }
}
