namespace Jalnotec.Commerce.Utils
{
    using System.Collections.Generic;
    using System.Diagnostics;

    /// <summary>
    /// Measures named spans of time: Start(name) begins one, Stop(name) logs how long it took.
    /// </summary>
    public static class Profiler
    {
        private static readonly Dictionary<string, Stopwatch> Running = new Dictionary<string, Stopwatch>();

        public static void Start(string name)
        {
            lock (Running)
            {
                Running[name ?? string.Empty] = Stopwatch.StartNew();
            }
        }

        /// <summary>Logs the time since Start(name); nothing when that span was not started.</summary>
        public static void Stop(string name)
        {
            Stopwatch stopwatch;
            lock (Running)
            {
                if (!Running.TryGetValue(name ?? string.Empty, out stopwatch))
                {
                    return;
                }

                Running.Remove(name ?? string.Empty);
            }

            stopwatch.Stop();
            Logger.Logger.LogDebug("[Profiler] {0}: {1} ms", name, stopwatch.ElapsedMilliseconds);
        }
    }
}
