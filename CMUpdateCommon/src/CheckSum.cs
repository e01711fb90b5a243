/*
 * Computes a file's MD5 digest as lowercase hex and compares it, ignoring case, with an expected
 * string. Compare re-reads the file through GetMD5 on each call, so a missing or unreadable file
 * makes File.OpenRead throw instead of yielding false.
 */
using System;
using System.Security.Cryptography;
using System.IO;

namespace CMUpdateCommon
{
  public static class CheckSum
  {
    /// <summary>
    /// 使用System.Security.Cryptography类库,获取文件MD5值
    /// </summary>
    /// <param name="strFile"></param>
    /// <returns></returns>
    public static string GetMD5(string strFile)
    {
      MD5 md5 = MD5.Create();

      FileStream fs = File.OpenRead(strFile);
      // BitConverter gives dash-separated uppercase pairs such as "0A-1B"; removing the dashes and
      // lowercasing yields 32 lowercase hex characters.
      string strMd5Hex = BitConverter.ToString(md5.ComputeHash(fs)).Replace("-", "").ToLower();
      fs.Close();
      md5.Dispose();
      fs.Dispose();
      return strMd5Hex;
    }

    /// <summary>
    /// Compare checksum
    /// </summary>
    /// <param name="strFile"></param>
    /// <param name="CheckSum"></param>
    /// <returns></returns>
    public static bool Compare(string strFile, string CheckSum)
    {
      string cs = GetMD5(strFile);
      StringComparer cp = StringComparer.OrdinalIgnoreCase;

      // Ignoring case lets an uppercase expected value, such as one built with X2 formatting,
      // still match.
      if (cp.Compare(CheckSum, cs) == 0)
      {
        return true;
      }
      return false;
    }
  }
}
