using System;
using Fenrario.Trinity.Common.Logging;

namespace Fenrario.Trinity.Common.Exceptions
{
    /// <summary>
    /// Base of the application's exceptions; Handle() decides what is done with one that is caught.
    /// </summary>
    public class TrinityException : Exception
    {
        /// <param name="defaultMessage">The message.</param>
        /// <param name="resourceKey">The key of the message in the resources; not read here.</param>
        /// <param name="innerException">The inner exception.</param>
        /// <param name="isLogged">Not read here.</param>
        /// <param name="isShownToUser">Not read here.</param>
        public TrinityException(string defaultMessage, string resourceKey, Exception innerException, bool isLogged, bool isShownToUser)
            : base(defaultMessage, innerException)
        {
        }

        protected static ILogClient Logger { get; } = LogClient.Create();

        /// <summary>Logs the exception.</summary>
        public virtual void Handle()
        {
            Logger.Error(Message, this);
        }
    }
}
