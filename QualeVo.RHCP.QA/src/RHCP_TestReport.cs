// RHCP_QA — structured test report.

using System;
using System.Collections.Generic;

namespace QualeVo.RHCP.QA
{
    /// <summary>
    /// Where a test's expected value comes from. "Bootstrap" values are recorded and compared on
    /// subsequent runs until a sign-off pass marks them "Baseline"; "Invariant" values are physics
    /// truths (gravity magnitude, energy sign, 1:1 action-reaction, zero motion under zero thrust).
    /// </summary>
    public enum RHCP_MetricSource
    {
        Invariant,
        Baseline,
        Bootstrap
    }

    [Serializable]
    public class RHCP_TestMetric
    {
        public string name;
        public float value;
        public float baseline;
        public float tolerance;
        public bool pass;
        public string source;       // RHCP_MetricSource serialized as a string (JsonUtility-safe)

        public RHCP_TestMetric() { }

        public RHCP_TestMetric(string name, float value, float baseline, float tolerance, RHCP_MetricSource source)
        {
            this.name = name;
            this.value = value;
            this.baseline = baseline;
            this.tolerance = tolerance;
            this.source = source.ToString();
            // The check is inclusive. For example, value 9.79, baseline 9.81 and tolerance 0.05
            // give a difference of 0.02, which passes. A tolerance of 0 requires an exact match,
            // and a NaN value always fails.
            pass = Math.Abs(value - baseline) <= tolerance;
        }
    }

    [Serializable]
    public class RHCP_TestSuiteResult
    {
        public string id;                       // e.g. "F-01"
        public List<RHCP_TestMetric> metrics = new List<RHCP_TestMetric>();
        public string result;                   // "PASS", "FAIL", or "REGRESSED" (bootstrap drift)
        public string notes;

        /// <summary>
        /// Derive result from metrics: an Invariant failure is a hard FAIL; any other failure
        /// (Bootstrap or Baseline source drifting outside tolerance) is a soft REGRESSED.
        /// </summary>
        public void ComputeResult()
        {
            bool hardFail = false;
            bool softFail = false;
            for (int i = 0; i < metrics.Count; i++)
            {
                if (metrics[i].pass) continue;
                // Source is compared by its string form. Renaming an enum member, or a source
                // string that doesn't match, turns an invariant failure into a soft one.
                if (metrics[i].source == RHCP_MetricSource.Invariant.ToString()) hardFail = true;
                else softFail = true;
            }
            // FAIL outranks REGRESSED. An empty metrics list yields PASS.
            result = hardFail ? "FAIL" : (softFail ? "REGRESSED" : "PASS");
        }
    }

    [Serializable]
    public class RHCP_TestReport
    {
        public int schemaVersion = 1;
        public string unity;
        public string package = "RHCP 2.0.0";
        public string airframe;
        public float mass;
        public float gravity;
        public float fixedDeltaTime;
        public float profile;
        public List<RHCP_TestSuiteResult> suites = new List<RHCP_TestSuiteResult>();
    }
}
