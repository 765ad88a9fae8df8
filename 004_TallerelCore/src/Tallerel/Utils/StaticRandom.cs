using System;
using System.Threading;

namespace Tallerel.Utils
{
    /// <summary>Random numbers for any thread (each thread has its own generator).</summary>
    public static class StaticRandom
    {
        private static int _seed = Environment.TickCount;
        /// <summary>
        /// Random is not thread-safe, so each thread gets its own instance. The seeds are
        /// incremented from a shared counter, so threads started in the same tick still get
        /// different sequences.
        /// </summary>
        private static readonly ThreadLocal<Random> Random = new ThreadLocal<Random>(() => new Random(Interlocked.Increment(ref _seed)));

        /// <summary>A number from <paramref name="minValue"/> up to, not including, <paramref name="maxValue"/>.</summary>
        public static int NextInt(int minValue, int maxValue) => Random.Value.Next(minValue, maxValue);
    }
}
