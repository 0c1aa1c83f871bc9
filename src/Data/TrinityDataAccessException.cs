using Fenrario.Trinity.Common.Exceptions;

namespace Fenrario.Trinity.Server.Common.Data
{
    using System;
    using System.Data.SqlClient;

    /// <summary>
    /// TrinityDataAccessException class
    /// </summary>
    public class TrinityDataAccessException : TrinityException
    {
        /// <summary>Initializes a new instance of the <see cref="TrinityDataAccessException" /> class.</summary>
        /// <param name="defaultMessage">The message.</param>
        /// <param name="resourceKey">The message to resource manager.</param>
        /// <param name="innerException">The inner exception.</param>
        public TrinityDataAccessException(string defaultMessage, string resourceKey, Exception innerException)
            : base(defaultMessage, resourceKey, innerException, true, true)
        {
        }

        /// <summary>Gets the original exception.</summary>
        public SqlException OriginalException
        {
            // Null when the wrapped exception is not a SqlException.
            get { return this.InnerException as SqlException; }
        }

        /// <summary>Handles data access exceptions</summary>
        public override void Handle()
        {
            // Only logs; the exception is not rethrown or changed here.
            Logger.Error("Exception caught", this);
        }
    }
}
