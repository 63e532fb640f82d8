/*
 * Asks a remote service about a file by sending metadata rather than its contents: a Base64 file
 * name, the size, an MD5, a signature check result, a certificate-name MD5 and the format's enum
 * name. Scan gathers these through FileUtil and the native interop, serializes a ReqFormat to
 * JSON, posts it with QueryCloud, and maps the CloudResponse into a ScanResult. A failure at any
 * step leaves the Unknown, Ignore result unchanged: an unknown format, a failed hash, an
 * unreadable file, a non-OK reply or bad JSON. Solve never acts on the file.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using VelvoTia.EngineInterop;
using VelvoTia.Utilities;

namespace VelvoTia.Engine
{
    public class BeldaLinCloudEngine : Engine
    {
        public override string EngineName => "X-Sec Cloud Engine";
        public override int Priority { get; set; } = 10;

        /// <summary>
        /// Request body. Newtonsoft uses the property names as written, so these names are the JSON
        /// keys the service receives.
        /// </summary>
        private class ReqFormat
        {
            public string b64filename { get; set; } = "";
            public long filesize { get; set; }
            public string filemd5 { get; set; } = "";
            public int validcert { get; set; }
            public string certnamemd5 { get; set; } = "";
            public string fileformat { get; set; } = "";
        }
        /// <summary>
        /// Reply body. The defaults of -1 and Unknown stay when the JSON lacks those fields, so the
        /// reply {} yields status -1 and Scan returns the default result.
        /// </summary>
        public class CloudResponse
        {
            public int status { get; set; } = -1;
            public string msg { get; set; } = "Unknown";
        }
        /// <summary>
        /// Formats the service accepts, a wider set than the local engine's. The member name is
        /// sent as fileformat rather than the number; for example 0x1302 is sent as FMT_PDF.
        /// </summary>
        private enum SupportedFileType : int
        {
            FMT_EXE_PEEXE = 0x1001,
            FMT_EXE_PEDLL = 0x1002,
            FMT_EXE_PESYS = 0x1003,
            FMT_EXE_ELF = 0x1100,
            FMT_EXE_MACHO = 0x1102,
            FMT_OLE = 0x1200,
            FMT_OLE_DOC = 0x1201,
            FMT_OLE_XLS = 0x1202,
            FMT_OLE_PPT = 0x1203,
            FMT_OLE_MSI = 0x1204,
            FMT_RTF = 0x1301,
            FMT_PDF = 0x1302,
            FMT_ZIP_DOCX = 0x1401,
            FMT_ZIP_XLSX = 0x1402,
            FMT_ZIP_PPTX = 0x1403,
            FMT_XML_DOCX = 0x1801,
            FMT_XML_XLSX = 0x1802,
            FMT_VBS = 0x1A00,
            FMT_JS = 0x1A01,
            FMT_BAT = 0x1A02,
            FMT_POWERSHELL = 0x1A03,
            FMT_HTML = 0x1A04,
            FMT_HTML_JS = 0x1A05,
            FMT_HTML_VBS = 0x1A06,
            FMT_PHP = 0x1A07,
            FMT_PHP_JS = 0x1A08,
            FMT_PHP_VBS = 0x1A09,
            FMT_ASPX = 0x1A0A,
            FMT_ASPX_JS = 0x1A0B,
            FMT_ASPX_VBS = 0x1A0C,
            FMT_JSP = 0x1A0D,
            FMT_JSP_JS = 0x1A0E,
            FMT_JSP_VBS = 0x1A0F,
            FMT_WSF = 0x1A10,
            FMT_WSF_JS = 0x1A11,
            FMT_WSF_VBS = 0x1A12,
            FMT_SCT = 0x1A13,
            FMT_SCT_JS = 0x1A14,
            FMT_SCT_VBS = 0x1A15,
            FMT_HTA = 0x1A16,
            FMT_HTA_JS = 0x1A17,
            FMT_HTA_VBS = 0x1A18,
            FMT_SWF = 0x2003,
            FMT_VBE_JSE = 0x2015
        }

        /// <summary>
        /// Posts the JSON with the API key and a fixed User-Agent as request headers and returns
        /// the body only for status 200. Any other status, or any exception, yields the text {},
        /// which Scan then reads as a non-zero status.
        /// </summary>
        private async Task<string> QueryCloud(string uri, string postString, string apikey)
        {
            try
            {
                using HttpClient httpClient = new HttpClient();
                httpClient.DefaultRequestHeaders.Add("apikey", apikey);
                httpClient.DefaultRequestHeaders.Add("User-Agent", "X-Sec Malware Scanner");
                var content = new StringContent(postString, Encoding.UTF8, "application/json");
                using HttpResponseMessage response = await httpClient.PostAsync(uri, content);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    return response.Content.ReadAsStringAsync().Result;
                }
                return "{}";
            }
            catch
            {
                return "{}";
            }
        }
        public override async Task<ScanResult> Scan(string target, TargetType type, int fileFormat, EngineConfig config)
        {

            if (type != TargetType.File)
                throw new NotSupportedException();

            var scanResult = new ScanResult
            {
                Engine = "xave",
                FoundTime = DateTime.Now,
                ThreatName = "",
                TargetVerdict = TargetVerdict.Unknown,
                SolveMethod = SolveMethod.Ignore,
                Target = target,
                TargetType = TargetType.File,
                SubEngineName = "cloud"
            };
            // Without a cloud config no request is made.
            if (config.BeldaLinCloudEngineConfig == null)
                return scanResult;
            if (!Enum.IsDefined(typeof(SupportedFileType), fileFormat))
                return scanResult;
            // If FileUtil cannot hash the file, the scan ends before any request is sent.
            StringBuilder md5 = new StringBuilder(33);
            string fileMd5;
            if (FileUtil.GetMD5HashFromFile(target, ref md5))
            {
                fileMd5 = md5.ToString();
            }
            else
            {
                return scanResult;
            }
            string filename;
            long fileSize;
            // Only the file name, not its path, is Base64-encoded from its UTF-8 bytes; for
            // example a.exe becomes YS5leGU=. An error while reading the file info also ends the
            // scan.
            try
            {
                var fileInfo = new FileInfo(target);
                filename = Convert.ToBase64String(Encoding.UTF8.GetBytes(fileInfo.Name));
                fileSize = fileInfo.Length;
            }
            catch
            {
                return scanResult;
            }
            // validcert carries the integer from the native SignVerify unchanged; it is not
            // interpreted here.
            ReqFormat req = new ReqFormat
            {
                b64filename = filename,
                filesize = fileSize,
                filemd5 = fileMd5,
                validcert = await BeldaLinNativeInterop.SignVerify(target),
                fileformat = ((SupportedFileType)fileFormat).ToString()
            };
            StringBuilder sbCertNameMD5 = new StringBuilder(33);
            // A non-zero return means the certificate-name hash was written to the buffer;
            // otherwise a string of 32 zeros is sent instead.
            var hasCert = await BeldaLinNativeInterop.GetFileCertNameMD5(target, sbCertNameMD5);
            req.certnamemd5 = hasCert != 0 ? sbCertNameMD5.ToString() : "00000000000000000000000000000000";
            var requestJson = JsonConvert.SerializeObject(req);
            var responseJson = await QueryCloud(config.BeldaLinCloudEngineConfig.Uri, requestJson, config.BeldaLinCloudEngineConfig.ApiKey);
            // Deserialization errors are swallowed, so a malformed reply leaves the default
            // result.
            try
            {
                var resp = JsonConvert.DeserializeObject<CloudResponse>(responseJson);
                // Status 0 means the service gave an answer, and msg then decides the verdict:
                // White is clean, Unknown leaves the default, and any other text becomes the
                // threat name with a malicious verdict.
                if (resp == null || resp.status != 0)
                    return scanResult;
                if (resp.msg == "White")
                {
                    scanResult.TargetVerdict = TargetVerdict.Clean;
                }
                else if (resp.msg != "Unknown")
                {
                    scanResult.ThreatName = resp.msg;
                    scanResult.TargetVerdict = TargetVerdict.Malicious;
                }
            }
            catch
            {
            }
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
