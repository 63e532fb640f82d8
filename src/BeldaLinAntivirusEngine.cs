/*
 * Scans a file on disk through a native scanner and turns the short text it writes back into a
 * verdict, a threat name and a sub-engine label. Scan checks the target type, the config and the
 * file format before calling the native side. It returns an Unknown, Ignore result whenever a
 * check fails or the native status is not the finished code. The byte-array overload is not
 * supported, and Solve never acts on the file.
 */
using System;
using System.Threading.Tasks;
using VelvoTia.EngineInterop;

namespace VelvoTia.Engine
{
    public class BeldaLinAntivirusEngine : Engine
    {
        public override string EngineName => "X-Sec Antivirus Engine";
        public override int Priority { get; set; } = 10;
        /// <summary>
        /// Formats this engine accepts. Scan checks the caller's integer format against these
        /// values with Enum.IsDefined, so a format missing here is skipped without any native call.
        /// </summary>
        private enum SupportedFileType : int
        {
            FMT_EXE_PEEXE = 0x1001,
            FMT_EXE_PEDLL = 0x1002,
            FMT_EXE_PESYS = 0x1003,
            FMT_PDF = 0x1302,
            FMT_VBS = 0x1A00,
            FMT_JS = 0x1A01,
            FMT_HTML_JS = 0x1A05,
            FMT_HTML_VBS = 0x1A06,
            FMT_PHP_JS = 0x1A08,
            FMT_PHP_VBS = 0x1A09,
            FMT_ASPX_JS = 0x1A0B,
            FMT_ASPX_VBS = 0x1A0C,
            FMT_JSP_JS = 0x1A0E,
            FMT_JSP_VBS = 0x1A0F,
            FMT_WSF = 0x1A10,
            FMT_WSF_JS = 0x1A11,
            FMT_WSF_VBS = 0x1A12,
            FMT_SCT = 0x1A13,
            FMT_SCT_JS = 0x1A14,
            FMT_SCT_VBS = 0x1A15,
            FMT_HTA_JS = 0x1A17,
            FMT_HTA_VBS = 0x1A18
        }
        /// <summary>
        /// Status codes returned by the native ScanFile; the result text is read only when the
        /// status is SCAN_FINISHED.
        /// </summary>
        private enum BeldaLinEngineStatusCode : int
        {
            SCAN_FINISHED = 0x2000,
            SCAN_CAN_NOT_ACCESS = 0x2001
        }
        public override async Task<ScanResult> Scan(string target, TargetType type, int fileFormat, EngineConfig config)
        {

            // Only file targets are handled; any other target type throws instead of returning a
            // result.
            if (type != TargetType.File)
                throw new NotSupportedException();

            // Default result returned on every early exit. SolveMethod stays Ignore on all paths,
            // including a detection, because the later switch sets only the sub-engine, threat
            // name and verdict.
            var scanResult = new ScanResult
            {
                Engine = "xave",
                FoundTime = DateTime.Now,
                TargetVerdict = TargetVerdict.Unknown,
                ThreatName = "",
                SolveMethod = SolveMethod.Ignore,
                Target = target,
                TargetType = TargetType.File,
                SubEngineName = ""
            };
            if (config.BeldaLinAntivirusEngineConfig == null)
                return scanResult;
            if (!Enum.IsDefined(typeof(SupportedFileType), fileFormat))
                return scanResult;
            // Buffer the native call writes its result text into, created with an initial capacity
            // of 64 characters.
            var result = new System.Text.StringBuilder(64);
            int status = await BeldaLinNativeInterop.ScanFile(target, fileFormat, config.BeldaLinAntivirusEngineConfig.HeurEngineLevel, result);
            if (status != (int)BeldaLinEngineStatusCode.SCAN_FINISHED)
                return scanResult;
            // The trimmed text is matched in order: exact Unknown or Clean first, then the Heur:
            // and Suspicious: prefixes, and any other text counts as malicious with the text
            // itself as the threat name; for example Heur:X gives sub-engine heur and verdict
            // Suspicious.
            var resultString = result.ToString().Trim();
            (scanResult.SubEngineName, scanResult.ThreatName, scanResult.TargetVerdict) = resultString switch
            {
                "Unknown" => (string.Empty, string.Empty, TargetVerdict.Unknown),
                "Clean" => (string.Empty, string.Empty, TargetVerdict.Clean),
                _ when resultString.StartsWith("Heur:") => ("heur", resultString, TargetVerdict.Suspicious),
                _ when resultString.StartsWith("Suspicious:") => ("classic", resultString, TargetVerdict.Suspicious),
                _ => ("classic", resultString, TargetVerdict.Malicious)
            };
            return scanResult;
        }
        public override Task<ScanResult> Scan(byte[] target, TargetType type, EngineConfig config)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Takes no action on the file and echoes the scan's SolveMethod with status Ignored.
        /// </summary>
        public override Task<SolveResult> Solve(string target, ScanResult result, EngineConfig config)
        {
            return Task.FromResult(new SolveResult
            {
                SolveMethod = result.SolveMethod,
                SolveStatusCode = SolveStatusCode.Ignored
            });
        }
    }
}
