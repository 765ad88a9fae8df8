using System;
using System.Threading;

namespace Tallerel.Threading
{
    public static class Delay
    {
        /// <summary>Blocks the calling thread for <paramref name="duration"/> (nothing for zero or less).</summary>
        public static void Wait(TimeSpan duration)
        {
            // Thread.Sleep throws for negative spans other than -1 ms, and treats -1 ms as waiting
            // forever.
            if (duration > TimeSpan.Zero)
            {
                Thread.Sleep(duration);
            }
        }
    }
}
