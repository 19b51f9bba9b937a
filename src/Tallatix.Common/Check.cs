namespace Tallatix.Common
{
    using System;

    /// <summary>
    /// Checks of preconditions.
    /// </summary>
    public static class Check
    {
        /// <summary>
        /// Throws an <see cref="InvalidOperationException"/> with the message when the condition is false.
        /// </summary>
        public static void Ensure(bool condition, string message)
        {
            if (!condition)
            {
                throw new InvalidOperationException(message);
            }
        }
    }
}
