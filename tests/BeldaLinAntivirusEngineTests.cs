/*
 * Tests BeldaLinAntivirusEngine on script files written to a temp folder. Each scan uses the
 * JavaScript format code and a config holding only the antivirus section with a chosen heuristic
 * level. The tests check the verdict, the sub-engine, the threat name and how Solve answers.
 */
using System;
using System.Threading.Tasks;
using VelvoTia.Engine;
using VelvoTia.EngineInterop;
using Xunit;

namespace VelvoTia.Tests
{
    public class BeldaLinAntivirusEngineTests : TempFolder
    {
        private readonly BeldaLinAntivirusEngine engine = new BeldaLinAntivirusEngine();

        private static EngineConfig Config(int heurEngineLevel)
        {
            return new EngineConfig { BeldaLinAntivirusEngineConfig = new BeldaLinAntivirusEngineConfig { HeurEngineLevel = heurEngineLevel } };
        }

        /// <summary>
        /// Every call writes to the same file.js, overwriting its previous content, and returns
        /// only the verdict and sub-engine name so they can be compared as a tuple.
        /// </summary>
        private async Task<(TargetVerdict, string)> Scan(string content, int heurEngineLevel)
        {
            var result = await engine.Scan(Write("file.js", content), TargetType.File, JavaScript, Config(heurEngineLevel));
            return (result.TargetVerdict, result.SubEngineName);
        }

        [Fact]
        public async Task EicarFileIsMalicious()
        {
            var result = await engine.Scan(Write("eicar.js", Eicar), TargetType.File, JavaScript, Config(1));
            Assert.Equal(TargetVerdict.Malicious, result.TargetVerdict);
            Assert.Equal("classic", result.SubEngineName);
            Assert.Equal("Virus.EICAR-Test-File", result.ThreatName);
        }

        [Fact]
        public async Task MarkersGiveSuspiciousAndHeuristicsFollowTheLevel()
        {
            // The same ActiveX content is expected as Suspicious from the heur sub-engine at level
            // 1, but as Clean with an empty sub-engine name at level 0. The eval marker is
            // expected from the classic sub-engine.
            Assert.Equal((TargetVerdict.Suspicious, "heur"), await Scan("new ActiveXObject('WScript.Shell')", 1));
            Assert.Equal((TargetVerdict.Clean, ""), await Scan("new ActiveXObject('WScript.Shell')", 0));
            Assert.Equal((TargetVerdict.Suspicious, "classic"), await Scan("eval(unescape('%61'))", 1));
        }

        [Fact]
        public async Task UnscannedTargetsAreUnknown()
        {
            string file = Write("eicar.js", Eicar);
            // A missing file, the unlisted format 0x1A02 and a config without the antivirus
            // section are all expected to give Unknown rather than an exception; only an undefined
            // TargetType value should throw.
            Assert.Equal(TargetVerdict.Unknown, (await engine.Scan(file + ".missing", TargetType.File, JavaScript, Config(1))).TargetVerdict);
            Assert.Equal(TargetVerdict.Unknown, (await engine.Scan(file, TargetType.File, 0x1A02, Config(1))).TargetVerdict);
            Assert.Equal(TargetVerdict.Unknown, (await engine.Scan(file, TargetType.File, JavaScript, new EngineConfig())).TargetVerdict);
            await Assert.ThrowsAsync<NotSupportedException>(() => engine.Scan(file, (TargetType)1, JavaScript, Config(1)));
        }

        [Fact]
        public async Task SolveIgnoresTheResultWithEitherEngine()
        {
            var result = await engine.Scan(Write("eicar.js", Eicar), TargetType.File, JavaScript, Config(1));
            // The antivirus result is handed to Solve on both engines, and each is expected to
            // answer Ignored and echo the scan's SolveMethod.
            foreach (var solver in new Engine.Engine[] { engine, new BeldaLinCloudEngine() })
            {
                var solveResult = await solver.Solve(result.Target, result, Config(1));
                Assert.Equal(SolveStatusCode.Ignored, solveResult.SolveStatusCode);
                Assert.Equal(result.SolveMethod, solveResult.SolveMethod);
            }
        }
    }
}
