/*
 * Base of the log-on objects. Subclasses implement starting the database, logging on by name or by
 * Windows credentials, selecting and closing a company, and logging off, and they set UserId and
 * CompanyId through protected setters. A connected flag is kept here: subclasses change it through
 * SetConnected, and disposal clears it. The example program calls StartDatabase, LogOn,
 * SelectCompany and LogOff in that order.
 */
namespace Tallatix.BusinessComponents.Core.Objects
{
    using System;

    /// <summary>
    /// Log-on and session handling of a product line.
    /// </summary>
    public abstract class LogOnBase : IDisposable
    {
        private bool _connected;

        public Session Instance
        {
            get { return Session.Instance; }
        }

        public int UserId { get; protected set; }

        public int CompanyId { get; protected set; }

        public bool RunningAttached { get; protected set; }

        public bool IsConnected()
        {
            return this._connected;
        }

        protected void SetConnected(bool connected)
        {
            this._connected = connected;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing false nothing is cleared; Dispose() passes true, so leaving a using block
        /// resets the connected flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.SetConnected(false);
            }
        }

        public abstract void StartDatabase();

        public abstract void LogOn(string username, string password);

        public abstract void LogOnWithWindowsUserCredentials(string username, string password);

        public abstract void SelectCompany(int id);

        public abstract void CloseCompany();

        public abstract void LogOff();

        public abstract void Reconnect();

        public abstract bool IsConnectedToCompany();

        public abstract void AttachToGlobalConnection(int userId);

        public abstract void AttachToCompanyConnection(int companyId);

        public abstract void DetachFromCompanyConnection();
    }
}
