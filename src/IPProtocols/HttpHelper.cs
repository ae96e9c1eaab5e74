using System;
using System.IO;
using System.Net;

using Alderel.PTZ.Core.Data.Camera;

namespace ALDEREL.PTZ.Core.IPProtocols
{
    /// <summary>
    /// Plain HTTP requests to IP cameras.
    /// </summary>
    internal static class HttpHelper
    {
        private const int RequestTimeout = 5000;

        /// <summary>
        /// Sends a GET with the user's credentials in the given scheme and returns the body. A
        /// connection or HTTP error throws WebException.
        /// </summary>
        public static string SendGet(string url, AuthenticationType auth, string user, string pwd)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Timeout = RequestTimeout;
            if (auth != AuthenticationType.None)
            {
                CredentialCache credentials = new CredentialCache();
                credentials.Add(new Uri(url), auth.ToString(), new NetworkCredential(user, pwd));
                request.Credentials = credentials;
            }

            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
