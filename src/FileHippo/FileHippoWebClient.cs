using System;
using System.Net;

namespace UpdateBot2.FileHippo
{
    /// <summary>
    /// A WebClient whose every request carries FileHippo's listing filter, by which the site leaves
    /// beta or demo programs out of its pages.
    /// </summary>
    class FileHippoWebClient : WebClient
    {
        private String _filterCookie;

        public FileHippoWebClient(bool noBeta, bool noDemo)
        {
            _filterCookie = String.Format("Filter=NOBETA={0}&NODEMO={1}", noBeta ? 1 : 0, noDemo ? 1 : 0);
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            request.Headers[HttpRequestHeader.Cookie] = _filterCookie;
            return request;
        }
    }
}
