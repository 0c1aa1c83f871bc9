/*
 * Writes log entries to the console, each prefixed with a padded level label; Create returns a new
 * instance on every call.
 */
using System;

namespace Fenrario.Trinity.Common.Logging
{
    /// <summary>
    /// Log client that writes to the console.
    /// </summary>
    public class LogClient : ILogClient
    {
        public static ILogClient Create()
        {
            return new LogClient();
        }

        public void Info(string message)
        {
            Console.WriteLine("INFO  {0}", message);
        }

        public void Error(string message, Exception exception)
        {
            // The exception is printed through its ToString, so its stack trace is included.
            Console.WriteLine("ERROR {0}: {1}", message, exception);
        }
    }
}
