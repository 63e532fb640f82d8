using System;
using System.IO;

namespace VelvoTia.Tests
{
    // A temp folder of files that a test writes, deleted after the test, and the test content both engines scan.
    public abstract class TempFolder : IDisposable
    {
        /// <summary>
        /// The tests pass this as fileFormat. 0 and 0x1A02 give Unknown.
        /// </summary>
        public const int JavaScript = 0x1A01;
        public const string Eicar = "X5O!P%@AP[4\\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*";
        /// <summary>
        /// Each instance gets its own uniquely named folder, so tests running in parallel never
        /// share files.
        /// </summary>
        private readonly DirectoryInfo folder = Directory.CreateTempSubdirectory("velvotia");

        protected string Write(string name, string content)
        {
            string path = Path.Combine(folder.FullName, name);
            File.WriteAllText(path, content);
            return path;
        }

        public virtual void Dispose()
        {
            // This deletes recursively, so every file the test wrote goes with the folder.
            folder.Delete(true);
        }
    }
}
