using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace BRITENEX.App.HTTP
{
    /// <summary>
    /// Helpers for building and signing requests.
    /// </summary>
    public static class HttpUtils
    {
        /// <summary>
        /// "Product/version (operating system)".
        /// </summary>
        public static string GetUserAgent()
        {
            return string.Format("{0}/{1} ({2})", Application.productName, Application.version, SystemInfo.operatingSystem);
        }

        /// <summary>
        /// HMAC-SHA1 of the UTF-8 data keyed by the UTF-8 key, in Base64.
        /// </summary>
        public static string HashHMacSha1(string data, string key)
        {
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(key)))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(data)));
            }
        }

        /// <summary>
        /// "key=value&amp;..." with keys and values escaped, in the dictionary's order, without a
        /// leading "?"; empty for no parameters.
        /// </summary>
        public static string BuildHttpQuery(Dictionary<string, string> parameters)
        {
            if (parameters == null)
                return string.Empty;

            StringBuilder query = new StringBuilder();
            foreach (KeyValuePair<string, string> parameter in parameters)
            {
                if (query.Length > 0)
                    query.Append('&');
                query.Append(Uri.EscapeDataString(parameter.Key));
                query.Append('=');
                query.Append(Uri.EscapeDataString(parameter.Value ?? string.Empty));
            }
            return query.ToString();
        }
    }
}
