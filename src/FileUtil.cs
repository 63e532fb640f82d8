/*
 * Hashes a file with MD5 and appends the 32-character lowercase hex digest to md5. Any exception,
 * such as from a missing file, yields false and leaves md5 as it was.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace VelvoTia.Utilities
{
    public static class FileUtil
    {
        public static bool GetMD5HashFromFile(string fileName, ref StringBuilder md5)
        {
            try
            {
                using (var stream = File.OpenRead(fileName))
                {
                    md5.Append(Convert.ToHexStringLower(MD5.HashData(stream)));
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
