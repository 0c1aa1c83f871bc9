using System;

namespace Fenrario.Trinity.Common.Logging
{
    /// <summary>
    /// Writes log entries.
    /// </summary>
    public interface ILogClient
    {
        void Info(string message);

        void Error(string message, Exception exception);
    }
}
