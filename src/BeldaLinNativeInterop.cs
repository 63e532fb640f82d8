/*
 * Exposes three entry points of the native BeldaLinEngine library as awaitable methods. Each
 * wrapper runs its blocking native call on the thread pool and returns the native int code.
 */
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace VelvoTia.EngineInterop
{
    public static class BeldaLinNativeInterop
    {
        private static class Native
        {
            private const string Library = "BeldaLinEngine";

            /// <summary>
            /// The StringBuilder parameters are output buffers. The marshaller passes a buffer of
            /// the builder's Capacity and copies the native text back when the call returns, so
            /// callers must size the builder before the call.
            /// </summary>
            [DllImport(Library)]
            public static extern int ScanFile(string path, int fileFormat, int heurEngineLevel, StringBuilder result);

            [DllImport(Library)]
            public static extern int SignVerify(string path);

            [DllImport(Library)]
            public static extern int GetFileCertNameMD5(string path, StringBuilder certNameMD5);
        }

        public static Task<int> ScanFile(string path, int fileFormat, int heurEngineLevel, StringBuilder result)
        {
            return Task.Run(() => Native.ScanFile(path, fileFormat, heurEngineLevel, result));
        }

        public static Task<int> SignVerify(string path)
        {
            return Task.Run(() => Native.SignVerify(path));
        }

        public static Task<int> GetFileCertNameMD5(string path, StringBuilder certNameMD5)
        {
            return Task.Run(() => Native.GetFileCertNameMD5(path, certNameMD5));
        }
    }
}
