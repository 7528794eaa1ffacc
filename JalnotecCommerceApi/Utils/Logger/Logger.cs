/*
 * Each level goes through Write, which formats the text and prefixes the level, as in [INFO] Saved
 * 3 items; errors also add a short console line.
 */
namespace Jalnotec.Commerce.Utils.Logger
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// App log: formatted lines to the debug output; errors also to the console's error stream.
    /// </summary>
    public static class Logger
    {
        public static void LogDebug(string format, params object[] args)
        {
            Write("DEBUG", format, args);
        }

        public static void LogInfo(string format, params object[] args)
        {
            Write("INFO", format, args);
        }

        public static void LogErrorException(string message, Exception exception)
        {
            // {1} takes the exception's ToString, so the debug line holds its type, message and
            // stack trace, while the console line holds only its message.
            Write("ERROR", "{0}: {1}", new object[] { message, exception });
            Console.Error.WriteLine($"[ERROR] {message}: {exception?.Message}");
        }

        private static void Write(string level, string format, object[] args)
        {
            string text;
            try
            {
                // Without arguments the format is kept verbatim; a format that fails, such as
                // "{1}" with one argument, is logged raw.
                text = args == null || args.Length == 0 ? format : string.Format(format ?? string.Empty, args);
            }
            catch (FormatException)
            {
                text = format;
            }

            var line = $"[{level}] {text}";
            Debug.WriteLine(line);
        }
    }
}
