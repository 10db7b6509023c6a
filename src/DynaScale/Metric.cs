/*
 * Carries one counter reading with its name, time, a tag string, and the integer thresholds used
 * to judge it.
 */
using System;

namespace InstanceControllerWorker.DynaScale
{
    public class Metric
    {
        public string Name { get; set; }
        public double CurrentValue { get; set; }
        public DateTime Timestamp { get; set; }
        public string Tag { get; set; }
        public int IncThreshold { get; set; }
        public int DecThreshold { get; set; }

        public Metric() { }
    }
}
