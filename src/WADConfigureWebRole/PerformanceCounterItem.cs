namespace WADConfigureWebRole
{
    /// <summary>
    /// One performance counter to evaluate, with its thresholds, as read from the counter settings.
    /// </summary>
    public class PerformanceCounterItem
    {
        public string CounterName { get; set; }
        public int IncThreshold { get; set; }
        public int DecThreshold { get; set; }
        public int PaddingSeconds { get; set; }
        public int PollingInterval { get; set; }
        public int PriorityLevel { get; set; }
    }
}
