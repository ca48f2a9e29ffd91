using System;
using System.Security.Cryptography;
using System.Text;

namespace Caldanix.Agent
{
    /// <summary>
    /// MD5 of a string's UTF-8 bytes, as upper-case hex (callers lower-case it).
    /// </summary>
    static class MD5Core
    {
        public static string GetHashString(string input)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        }
    }
}
