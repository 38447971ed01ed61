using System;
using System.Net;
using System.Net.Sockets;
using FileHippoSite;
using Xunit;

namespace UpdateBot2.Tests
{
    /// <summary>
    /// Runs the FileHippo sites' stand-in on a free loopback port as the HTTP proxy of every request.
    /// </summary>
    public class SiteFixture : IDisposable
    {
        private Site _site;

        public SiteFixture()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            _site = new Site(port);
            _site.Start();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port + "/");
        }

        public void Dispose()
        {
            _site.Stop();
        }
    }

    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<SiteFixture>
    {
    }
}
