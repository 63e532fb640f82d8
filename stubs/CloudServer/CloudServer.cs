// Stand-in for the X-Sec cloud service, which can't be had here: answers the cloud engine's queries
// on a loopback prefix from a tab-separated list of "md5<TAB>msg" lines.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VelvoTia.CloudServer
{
    public static class CloudServer
    {
        // Usage: CloudServer <prefix such as http://127.0.0.1:5080/> <api key> <list path>
        public static void Main(string[] args)
        {
            Start(args[0], args[1], args[2]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(string prefix, string apiKey, string listPath)
        {
            var verdicts = File.ReadAllLines(listPath).Select(line => line.Split('\t')).Where(cells => cells.Length == 2).ToDictionary(cells => cells[0], cells => cells[1]);
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Task.Run(() => Serve(listener, apiKey, verdicts));
            return listener;
        }

        private static async Task Serve(HttpListener listener, string apiKey, Dictionary<string, string> verdicts)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch
                {
                    return;
                }
                var response = context.Response;
                try
                {
                    if (context.Request.Headers["apikey"] != apiKey)
                    {
                        response.StatusCode = 401;
                    }
                    else
                    {
                        var query = JObject.Parse(await new StreamReader(context.Request.InputStream).ReadToEndAsync());
                        var md5 = (string)query["filemd5"] ?? "";
                        var body = JsonConvert.SerializeObject(new { status = 0, msg = verdicts.GetValueOrDefault(md5, "Unknown") });
                        response.ContentType = "application/json";
                        await response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body));
                    }
                }
                catch (JsonException)
                {
                    response.StatusCode = 400;
                }
                response.Close();
            }
        }
    }
}
