/*
 * Reads total processor load from the WMI formatted processor counter instance "_Total", sharing
 * one static object that is re-queried only after five seconds have passed since the last refresh.
 */
using System;
using System.Management;

namespace Iveonik.Hubble
{
    public class Cpu
    {
        private static TimeSpan period = new TimeSpan(0,0,0,5);
        private static DateTime lastCalling = DateTime.Now - period;
        private static ManagementObject processor;

        static Cpu()
        {
            processor = new ManagementObject("Win32_PerfFormattedData_PerfOS_Processor.Name='_Total'");
            processor.Get();
        }

        public static int GetCpuUsage()
        {
            // Within the period, the last fetched percentage is returned unchanged.
            if(DateTime.Now - lastCalling > period)
            {
                processor.Get();
                lastCalling = DateTime.Now;
            }
            return Convert.ToInt32(processor.Properties["PercentProcessorTime"].Value);
        }
    }
}
