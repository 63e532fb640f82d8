/*
 * Shared data passed between callers and engines: the target, verdict and solve enums, the
 * ScanResult and SolveResult records, and EngineConfig, which holds one section per engine and is
 * filled from JSON in the example.
 */
using System;

namespace VelvoTia.EngineInterop
{
    public enum TargetType
    {
        File
    }

    public enum TargetVerdict
    {
        /// <summary>
        /// Unknown is member zero, so an unset TargetVerdict reads as Unknown; the tests expect it
        /// whenever a scan could not run.
        /// </summary>
        Unknown,
        Clean,
        Suspicious,
        Malicious
    }

    public enum SolveMethod
    {
        Ignore
    }

    public enum SolveStatusCode
    {
        Ignored
    }

    public class ScanResult
    {
        public string Engine { get; set; }
        public DateTime FoundTime { get; set; }
        public TargetVerdict TargetVerdict { get; set; }
        public string ThreatName { get; set; }
        public SolveMethod SolveMethod { get; set; }
        public string Target { get; set; }
        public TargetType TargetType { get; set; }
        public string SubEngineName { get; set; }
    }

    public class SolveResult
    {
        public SolveMethod SolveMethod { get; set; }
        public SolveStatusCode SolveStatusCode { get; set; }
    }

    public class EngineConfig
    {
        /// <summary>
        /// A section left out of the JSON, or out of a new EngineConfig, stays null.
        /// </summary>
        public BeldaLinAntivirusEngineConfig BeldaLinAntivirusEngineConfig { get; set; }
        public BeldaLinCloudEngineConfig BeldaLinCloudEngineConfig { get; set; }
    }

    public class BeldaLinAntivirusEngineConfig
    {
        public int HeurEngineLevel { get; set; }
    }

    public class BeldaLinCloudEngineConfig
    {
        public string Uri { get; set; }
        public string ApiKey { get; set; }
    }
}
