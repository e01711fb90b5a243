/*
 * Computes a file's MD5 as lowercase hex without separators and compares it with an expected
 * checksum. Tools.CheckSetupFiles uses this to verify downloaded setup files.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace OnlineUpdate
{
    public static class CheckSum
    {
        public static string GetMD5(string strFile)
        {
            MD5 md5Hasher = MD5.Create();
            FileStream inFile = File.OpenRead(strFile);
            var hash = md5Hasher.ComputeHash(inFile);
            // BitConverter gives "AB-01"; removing the dashes and lowercasing yields "ab01".
            var strMd5Hex = BitConverter.ToString(hash).Replace("-", "").ToLower();
            inFile.Close();
            md5Hasher.Dispose();
            inFile.Dispose();
            return strMd5Hex;
        }

        public static bool Compare(string strFile, string CheckSum)
        {
            string tmpChecksum = GetMD5(strFile);

            StringComparer Comparer = StringComparer.OrdinalIgnoreCase;

            // The comparison ignores case, so an uppercase expected value still matches. A null
            // expected value never matches.
            return Comparer.Compare(CheckSum, tmpChecksum) == 0;
        }

    }
}
