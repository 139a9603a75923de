/*
 * Abstract base for API clients. Subclasses set URL and build the request headers from the verb,
 * endpoint and body; GetApiUrl returns URL unchanged unless a subclass overrides it.
 */
using UnityEngine;
using System.Text;
using System.Collections.Generic;
using Google.ProtocolBuffers;
using System.Security.Cryptography;

namespace BRITENEX.App.MovieDataSource
{
    public abstract class APIClient
    {
        protected string URL;

        protected abstract Dictionary<string, string> GetHeaders(string verb, string endpoint, string body);

        protected APIClient()
        {
        }

        protected virtual string GetApiUrl()
        {
            StringBuilder url = new StringBuilder(URL);
            return url.ToString();
        }

        public enum APIEnvironment
        {
            Development,
            Production
        }
    }
}
