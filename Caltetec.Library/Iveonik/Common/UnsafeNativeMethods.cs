/*
 * Windows kernel32 high-resolution counter calls: the current tick count and the ticks per second,
 * each returning false on failure.
 */
using System.Runtime.InteropServices;

namespace Iveonik.Common
{
    internal static class UnsafeNativeMethods
    {
        [DllImport("kernel32.dll")]
        internal static extern bool QueryPerformanceCounter(out long performanceCount);

        [DllImport("kernel32.dll")]
        internal static extern bool QueryPerformanceFrequency(out long frequency);
    }
}
