/*
 * Builds a per-serial folder name by appending an uppercase MD5 hex digest of the serial combined
 * with a fixed salt and a fixed key string. MakeCMFolderName is the only public entry point, and
 * the hashing and key helpers are private and keep no state.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace CMUpdateCommon
{
  public static class CMFtpFolder
  {
    private static string salt = "SALT_PLACEHOLDER";

    public static string MakeCMFolderName(string serial)
    {
      return serial + "-" + CalculateMD5Hash(serial+salt+KT4());
    }

    private static string CalculateMD5Hash(string input)
    {
      // step 1, calculate MD5 hash from input
      MD5 md5 = System.Security.Cryptography.MD5.Create();
      byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
      byte[] hash = md5.ComputeHash(inputBytes);

      // step 2, convert byte array to hex string
      StringBuilder sb = new StringBuilder();
      for (int l = 0; l < hash.Length; l++)
      {
        // X2 writes each byte as two uppercase hex digits, so the 16-byte MD5 result becomes 32
        // characters.
        sb.Append(hash[l].ToString("X2"));
      }
      return sb.ToString();
    }

    private static string KT4()
    {
      return "KEY_PART1_PLACEHOLDER" + Math.Pow(2, 3).ToString() + "KEY_PART2_PLACEHOLDER";
    }
  }
}
