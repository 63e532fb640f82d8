/*
 * Loads engine settings from settings.json in the executable's folder. It then scans the file
 * named by args[0] with the antivirus engine and then the cloud engine, passes each scan result to
 * the same engine's Solve, and prints one line per engine.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using VelvoTia.EngineInterop;

namespace VelvoTia.Example
{
    // Does the VelvoTia scanner's part: scans and solves one file with each X-Sec engine.
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            var config = JsonConvert.DeserializeObject<EngineConfig>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "settings.json")));
            // args[1] is read as hexadecimal, so "1A01" gives 6657 (0x1A01).
            int fileFormat = Convert.ToInt32(args[1], 16);
            foreach (var engine in new Engine.Engine[] { new Engine.BeldaLinAntivirusEngine(), new Engine.BeldaLinCloudEngine() })
            {
                var scanResult = await engine.Scan(args[0], TargetType.File, fileFormat, config);
                var solveResult = await engine.Solve(args[0], scanResult, config);
                Console.WriteLine($"{engine.EngineName}: {scanResult.TargetVerdict}, sub-engine '{scanResult.SubEngineName}', threat '{scanResult.ThreatName}', solve {solveResult.SolveStatusCode}");
            }
        }
    }
}
