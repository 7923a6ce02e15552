/*
 * Plain data holder for a scheduled task's name, last and next run times, interval and enabled
 * flag.
 */
using System;

namespace RENBERA.PDFSignerPlus.Classes {
    public class SchedulerTaskBasicInfo {
        /// <summary>
        /// Shared static placeholder instance whose Interval is one minute, while its other fields
        /// keep their default values.
        /// </summary>
        public static SchedulerTaskBasicInfo NullObj = new SchedulerTaskBasicInfo() {
            Interval = new TimeSpan(0, 1, 0)
        };
        public string Name;
        public DateTime LastRunTime;
        public DateTime NextRunTime;
        public TimeSpan Interval;
        public bool Enabled;
    }
}
