using System.Threading;

namespace Iveonik.Common
{
    /// <summary>
    /// Seconds is (stop - start) / frequency. Example: 3,000,000 ticks at 10,000,000 Hz gives 0.3
    /// s. When the counter is unsupported, Stop always yields 0.
    /// </summary>
    public class HighPerformanceTimer
    {
        /// <summary>
        /// The counter start time.
        /// </summary>
        private long _startTime;

        /// <summary>
        /// The counter stop time.
        /// </summary>
        private long _stopTime;

        /// <summary>
        /// The frequency value.
        /// </summary>
        private long _freq;

        /// <summary>
        /// The elapsed time, in seconds.
        /// </summary>
        private double _seconds;

        /// <summary>
        /// A value indicating whether or not the high-precision timer is supported.
        /// </summary>
        private bool _isSupported;

        /// <summary>
        /// Gets a value indicating whether or not the high-performance counter is supported.
        /// </summary>
        public bool IsSupported
        {
            get
            {
                return (_isSupported);
            }
        }

        /// <summary>
        /// Initializes a new instance of the HighPerformanceTimer class.
        /// </summary>
        public HighPerformanceTimer()
        {
            // Seconds stays 0 until the first Stop.
            _startTime = 0;
            _stopTime = 0;

            // Get the frequency information from Windows.
            _isSupported = UnsafeNativeMethods.QueryPerformanceFrequency(out _freq);
        }

        /// <summary>
        /// Starts the timer.
        /// </summary>
        public void Start()
        {
            // Yield the rest of the time slice before measuring.
            Thread.Sleep(0);

            // Reset the seconds.
            _seconds = 0;

            // Capture the beginning time.
            UnsafeNativeMethods.QueryPerformanceCounter(out _startTime);
        }

        /// <summary>
        /// Stops the timer. The elapsed time is updated in the Seconds property.
        /// </summary>
        public void Stop()
        {
            // Capture the ending time.
            UnsafeNativeMethods.QueryPerformanceCounter(out _stopTime);

            // Calculate the elsapsed time in seconds.
            _seconds = _isSupported ? (((double)(_stopTime - _startTime) / _freq)) : 0.0;
        }

        /// <summary>
        /// Gets the elapsed time measured by the last call to Stop.
        /// </summary>
        public double Seconds
        {
            // Start resets this to 0, so reading it between Start and Stop gives 0.
            get { return _seconds; }
        }
    }
}
