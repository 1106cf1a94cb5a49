// Stand-in for SimHub's log (SimHub.Logging): writes each line to the console with its level.
using System;

namespace SimHub.Logging
{
    public class Current
    {
        public static void Info(string message) => Write("INFO", message);

        public static void Warn(string message) => Write("WARN", message);

        public static void Error(string message, Exception? exception = null) =>
            Write("ERROR", exception == null ? message : message + " " + exception);

        private static void Write(string level, string message) =>
            Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {level} {message}");
    }

    /// <summary>
    /// Lets callers write Logging.Current.Info(…) as well as Current.Info(…).
    /// </summary>
    public static class Logging
    {
        public class Current : SimHub.Logging.Current
        {
        }
    }
}
