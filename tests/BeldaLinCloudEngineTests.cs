/*
 * Each test instance starts the stub cloud server on a free loopback port with key "test-key" and
 * two listed md5s, and Dispose closes it again. The tests check how BeldaLinCloudEngine turns
 * listed, unlisted and refused queries, and bad inputs, into verdicts.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using VelvoTia.Engine;
using VelvoTia.EngineInterop;
using Xunit;

namespace VelvoTia.Tests
{
    public class BeldaLinCloudEngineTests : TempFolder
    {
        private readonly BeldaLinCloudEngine engine = new BeldaLinCloudEngine();
        private readonly HttpListener server;
        private readonly string uri;

        public BeldaLinCloudEngineTests()
        {
            // Port 0 lets the system pick a free port; the probe is stopped at once so the
            // HttpListener can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // HttpListener prefixes must end with a slash.
            uri = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            // The md5s of the EICAR file and of an empty file.
            string list = Write("verdicts.tsv", "44d88612fea8a8f36de82e1278abb02f\tTrojan.Test.Cloud\nd41d8cd98f00b204e9800998ecf8427e\tWhite\n");
            server = CloudServer.CloudServer.Start(uri, "test-key", list);
        }

        /// <summary>
        /// Closing the listener makes GetContextAsync fail, which ends the stub's serve loop; this
        /// happens before the base class deletes the temp folder.
        /// </summary>
        public override void Dispose()
        {
            server.Close();
            base.Dispose();
        }

        private EngineConfig Config(string apiKey)
        {
            return new EngineConfig { BeldaLinCloudEngineConfig = new BeldaLinCloudEngineConfig { Uri = uri, ApiKey = apiKey } };
        }

        private async Task<TargetVerdict> Verdict(string target, int fileFormat, EngineConfig config)
        {
            return (await engine.Scan(target, TargetType.File, fileFormat, config)).TargetVerdict;
        }

        [Fact]
        public async Task ListedMaliciousFileIsMalicious()
        {
            var result = await engine.Scan(Write("eicar.js", Eicar), TargetType.File, JavaScript, Config("test-key"));
            // The threat name is the msg listed for this file's md5, and the sub-engine is
            // reported as "cloud".
            Assert.Equal(TargetVerdict.Malicious, result.TargetVerdict);
            Assert.Equal("Trojan.Test.Cloud", result.ThreatName);
            Assert.Equal("cloud", result.SubEngineName);
            // A finished query leaves no connection open.
            Assert.DoesNotContain(IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections(), c => c.RemoteEndPoint.Port == new Uri(uri).Port && c.State == TcpState.Established);
        }

        [Fact]
        public async Task WhiteIsCleanAndNoAnswerIsUnknown()
        {
            string eicar = Write("eicar.js", Eicar);
            // The empty file's md5 is listed as White and expected to be Clean. An unlisted md5
            // gets msg Unknown, and a wrong key gets status 401. A missing file, format 0 and a
            // missing cloud section are all expected to stay Unknown.
            Assert.Equal(TargetVerdict.Clean, await Verdict(Write("empty.js", ""), JavaScript, Config("test-key")));
            Assert.Equal(TargetVerdict.Unknown, await Verdict(Write("plain.js", "var a;"), JavaScript, Config("test-key")));
            Assert.Equal(TargetVerdict.Unknown, await Verdict(eicar, JavaScript, Config("wrong-key")));
            Assert.Equal(TargetVerdict.Unknown, await Verdict(eicar + ".missing", JavaScript, Config("test-key")));
            Assert.Equal(TargetVerdict.Unknown, await Verdict(eicar, 0, Config("test-key")));
            Assert.Equal(TargetVerdict.Unknown, await Verdict(eicar, JavaScript, new EngineConfig()));
        }
    }
}
