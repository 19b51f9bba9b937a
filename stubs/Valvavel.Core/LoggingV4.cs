// Stand-in for the maker's logging framework (VALVAVEL.Core.Diagnostics.LoggingV4): writes through System.Diagnostics.Trace.
namespace VALVAVEL.Core.Diagnostics.LoggingV4
{
    using System;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;

    public static class LogManager
    {
        /// <summary>
        /// Gets a logger named after the class that calls this method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Logger GetCurrentClassLogger()
        {
            return new Logger(new StackFrame(1).GetMethod().DeclaringType.FullName);
        }
    }

    public class Logger
    {
        private readonly string _name;

        internal Logger(string name)
        {
            this._name = name;
        }

        public void Trace(string format, params object[] args)
        {
            this.Write("TRACE", string.Format(format, args));
        }

        public void Debug(string format, params object[] args)
        {
            this.Write("DEBUG", string.Format(format, args));
        }

        public void Error(Exception exception, string format, params object[] args)
        {
            this.Write("ERROR", string.Format(format, args) + ": " + exception);
        }

        private void Write(string level, string message)
        {
            System.Diagnostics.Trace.WriteLine(string.Format("{0} {1}: {2}", level, this._name, message));
        }
    }
}
