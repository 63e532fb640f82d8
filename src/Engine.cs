/*
 * Base contract for every scanning engine: a display name, a settable priority, Scan for a path or
 * for raw bytes, and Solve, which takes an earlier ScanResult for a target.
 */
using System.Threading.Tasks;
using VelvoTia.EngineInterop;

namespace VelvoTia.Engine
{
    public abstract class Engine
    {
        public abstract string EngineName { get; }
        public abstract int Priority { get; set; }
        public abstract Task<ScanResult> Scan(string target, TargetType type, int fileFormat, EngineConfig config);
        public abstract Task<ScanResult> Scan(byte[] target, TargetType type, EngineConfig config);
        public abstract Task<SolveResult> Solve(string target, ScanResult result, EngineConfig config);
    }
}
