using System;
using System.Net;

namespace UpdateBot2
{
    /// <summary>
    /// Encodes text for a URL's query string.
    /// </summary>
    static class UrlEncoder
    {
        public static String UrlEncode(String text)
        {
            return WebUtility.UrlEncode(text);
        }
    }
}
