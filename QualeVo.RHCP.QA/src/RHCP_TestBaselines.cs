// RHCP_QA — metric baseline lookup.

using System.Collections.Generic;

namespace QualeVo.RHCP.QA
{
    /// <summary>
    /// Holds serializable per-suite metric baselines, each a named value with a tolerance, and
    /// finds one by name.
    /// </summary>
    [System.Serializable]
    public class RHCP_BaselineMetric
    {
        public string name;
        public float value;
        public float tolerance;
    }

    [System.Serializable]
    public class RHCP_SuiteBaseline
    {
        public string suite;
        public List<RHCP_BaselineMetric> metrics = new List<RHCP_BaselineMetric>();

        public RHCP_BaselineMetric Find(string metricName)
        {
            // Linear scan returns the first exact, case-sensitive name match, so later duplicates
            // are never returned; no match gives null.
            for (int i = 0; i < metrics.Count; i++)
                if (metrics[i].name == metricName) return metrics[i];
            return null;
        }
    }
}
