/*
 * Runs the QA harness in a chosen mode and summarizes its report on the console. Run enters play
 * mode, starts the harness through the static entry point for that mode, then steps frames until
 * the harness reports completion or the time cap is reached. Execute then parses the JSON report
 * the harness wrote and prints each suite's result along with any failing metrics.
 */
using System;
using System.Globalization;
using QualeVo.RHCP.QA;
using UnityEngine;

namespace RHCP.Example
{
    /// <summary>The `qa` command: runs the harness in play mode the way the editor menu would.</summary>
    public static class QaCommand
    {
        /// <summary>Upper bound on simulated time, far above the longest run.</summary>
        private const float MaxSeconds = 1800f;

        /// <summary>
        /// Program checks the mode against this list before calling Execute.
        /// </summary>
        public static readonly string[] Modes = { "all", "rebaseline", "input", "cameras", "cameralayers", "support", "attitude" };

        /// <summary>Starts the run and steps frames until the harness reports completion.</summary>
        public static RHCP_TestHarness Run(string mode)
        {
            EngineHost.EnterPlayMode();
            switch (mode)
            {
                case "all": RHCP_TestHarness.RunAllStatic(); break;
                case "rebaseline": RHCP_TestHarness.RunAllRebaselineStatic(); break;
                case "input": RHCP_TestHarness.RunInputOnlyStatic(); break;
                case "cameras": RHCP_TestHarness.RunCamerasOnlyStatic(); break;
                case "cameralayers": RHCP_TestHarness.RunCameraLayersOnlyStatic(); break;
                case "support": RHCP_TestHarness.RunSupportOnlyStatic(); break;
                case "attitude": RHCP_TestHarness.RunAttitudeLimitOnlyStatic(); break;
                default: throw new ArgumentException("unknown qa mode: " + mode);
            }
            // The harness is looked up only after the run is started; the loop below polls its
            // IsComplete each frame.
            RHCP_TestHarness harness = UnityEngine.Object.FindAnyObjectByType<RHCP_TestHarness>();
            // The cap in frames: at a 0.02 s step, 1800 s is 90000 frames.
            int maxFrames = (int)(MaxSeconds / Time.fixedDeltaTime);
            for (int i = 0; i < maxFrames && !harness.IsComplete; i++) EngineHost.Step();
            return harness;
        }

        public static int Execute(string mode)
        {
            RHCP_TestHarness harness = Run(mode);
            // A timeout gives exit code 1, distinct from 2 for usage. A completed run returns 0
            // even when metrics fail.
            if (!harness.IsComplete)
            {
                Console.WriteLine("QA run did not complete within " + MaxSeconds + " s of play.");
                return 1;
            }
            Console.WriteLine("Report: " + System.IO.Path.GetRelativePath(Environment.CurrentDirectory, harness.LastReportPath));
            var report = JsonUtility.FromJson<RHCP_TestReport>(System.IO.File.ReadAllText(harness.LastReportPath));
            foreach (RHCP_TestSuiteResult suite in report.suites)
            {
                Console.WriteLine($"{suite.id} {suite.result}");
                // Only failing metrics are listed, each with its value, baseline and tolerance to
                // three decimals and the metric's source.
                foreach (RHCP_TestMetric m in suite.metrics)
                    if (!m.pass)
                        Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
                            "    {0} = {1:0.###} (baseline {2:0.###} ± {3:0.###}, {4})", m.name, m.value, m.baseline, m.tolerance, m.source));
            }
            return 0;
        }
    }
}
