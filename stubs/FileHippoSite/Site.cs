// A stand-in for the FileHippo web sites (filehippo.com and update.filehippo.com), reached as an
// HTTP proxy, for running and testing UpdateBot2 where the real sites cannot be reached.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace FileHippoSite
{
    /// <summary>
    /// A program of the catalogue, with the file that the site serves for it.
    /// </summary>
    class CatalogueProgram
    {
        public String Name, Title, Version, Publisher, Description, FileName, Kind;
        public byte[] File;

        /// <summary>
        /// The file's bytes repeat the program name, so its size and MD5 follow from the catalogue
        /// line alone. The real site serves the publisher's actual installer.
        /// </summary>
        public CatalogueProgram(String line)
        {
            String[] f = line.Split('|');
            Name = f[0]; Title = f[1]; Version = f[2]; Publisher = f[3]; Description = f[4]; FileName = f[5]; Kind = f[7];
            File = new byte[int.Parse(f[6])];
            for (int i = 0; i < File.Length; i++)
            {
                File[i] = (byte)Name[i % Name.Length];
            }
        }

        public String FullTitle { get { return Title + " " + Version; } }

        public String Megabytes { get { return String.Format(CultureInfo.InvariantCulture, "{0:0.00}MB", File.Length / 1048576d); } }

        public String Icon { get { return "http://filehippo.com/img/" + Name + ".png"; } }

        public String MD5
        {
            get
            {
                using (MD5 md5 = System.Security.Cryptography.MD5.Create())
                {
                    return BitConverter.ToString(md5.ComputeHash(File)).Replace("-", "").ToLowerInvariant();
                }
            }
        }
    }

    /// <summary>
    /// Answers the pages of both sites from the catalogue beside the program, telling the sites
    /// apart by the request's host.
    /// </summary>
    public class Site
    {
        private HttpListener _listener = new HttpListener();
        private List<CatalogueProgram> _programs;

        public Site(int port)
        {
            _programs = System.IO.File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalogue.txt"))
                .Where(l => l.Trim().Length > 0 && !l.StartsWith("#")).Select(l => new CatalogueProgram(l)).ToList();
            _listener.Prefixes.Add("http://*:" + port + "/");
        }

        public void Start()
        {
            _listener.Start();
            Thread thread = new Thread(serve);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        public static void Main(String[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            Site site = new Site(port);
            site.Start();
            Console.WriteLine("FileHippo stand-in on port {0}; Enter stops it.", port);
            Console.ReadLine();
            site.Stop();
        }

        private void serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                byte[] body = answer(context.Request);
                context.Response.StatusCode = body == null ? 404 : 200;
                body = body ?? Encoding.UTF8.GetBytes("Not found");
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private byte[] answer(HttpListenerRequest request)
        {
            String path = request.Url.AbsolutePath;
            String cookie = request.Headers["Cookie"] ?? String.Empty;
            // The Filter cookie leaves beta or demo programs out of the listings.
            List<CatalogueProgram> listed = _programs.Where(p => !(p.Kind == "beta" && cookie.Contains("NOBETA=1")) && !(p.Kind == "demo" && cookie.Contains("NODEMO=1"))).ToList();

            if (request.Url.Host == "update.filehippo.com")
            {
                return path == "/update/check/" ? page("<div><div><table>", listed.Where(p => isOutdated(p, request.QueryString[p.Name])).Select(p => String.Format(
                    "<tr><td class=\"txt\"><h2><a href=\"//filehippo.com/download_{0}/\">{1}</a></h2></td></tr>", p.Name, p.FullTitle)), "</table></div></div>") : null;
            }
            if (request.Url.Host != "filehippo.com")
            {
                return null;
            }
            if (path == "/search")
            {
                String query = request.QueryString["q"] ?? String.Empty;
                return page("<div>", listed.Where(p => p.Title.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0).Select(p => String.Format(
                    "<table><tr><td><a href=\"/download_{0}/\"><img src=\"{1}\"/></a></td><td><h2><a href=\"/download_{0}/\">{2}</a></h2><em>{3} - {4} ({5})</em><div>{6}</div></td></tr></table>",
                    p.Name, p.Icon, p.FullTitle, p.Publisher, p.Megabytes, p.Kind == "demo" ? "Demo" : "Freeware", p.Description)), "</div>");
            }

            Match match = Regex.Match(path, "^/download_([^/]+)/(tech|download|file)/$");
            CatalogueProgram program = _programs.FirstOrDefault(p => match.Success && p.Name == match.Groups[1].Value);
            if (program == null)
            {
                return null;
            }
            switch (match.Groups[2].Value)
            {
                case "tech":
                    return Encoding.UTF8.GetBytes(String.Format(
                        "<html><body><div id=\"dlbox\"><a href=\"/download_{0}/download/\">Download</a></div><div id=\"progdesc\"><table><tr><td><img src=\"{1}\"/></td></tr></table><div id=\"txt\"><table>"
                        + "\n<tr><td>Title:</td><td>{2}</td></tr>\n<tr><td>Filename:</td><td>{3}</td></tr>\n<tr><td>File size:</td><td>{4} ({5} bytes)</td></tr>"
                        + "\n<tr><td>Author:</td><td>{6} <a href=\"http://filehippo.com/\">Homepage</a></td></tr>\n<tr><td>MD5 Checksum:</td><td>{7}</td></tr>\n</table></div></div></body></html>",
                        program.Name, program.Icon, program.FullTitle, program.FileName, program.Megabytes, program.File.Length.ToString("N0", CultureInfo.InvariantCulture), program.Publisher, program.MD5));
                case "download":
                    return Encoding.UTF8.GetBytes(String.Format("<html><body><a id=\"_ctl0_contentMain_lnkURL\" href=\"/download_{0}/file/\">Download</a></body></html>", program.Name));
                default:
                    return program.File;
            }
        }

        private static byte[] page(String open, IEnumerable<String> items, String close)
        {
            return Encoding.UTF8.GetBytes("<html><body><div id=\"content-2col\">" + open + String.Concat(items) + close + "</div></body></html>");
        }

        /// <summary>
        /// Whether the catalogue's version is newer than the installed one, slot by slot, missing
        /// slots counting as zero.
        /// </summary>
        private static bool isOutdated(CatalogueProgram program, String installed)
        {
            if (installed == null)
            {
                return false;
            }
            String[] listed = program.Version.Split('.'), have = installed.Split('.');
            for (int i = 0; i < Math.Max(listed.Length, have.Length); i++)
            {
                int a = 0, b = 0;
                int.TryParse(i < listed.Length ? listed[i] : "0", out a);
                int.TryParse(i < have.Length ? have[i] : "0", out b);
                if (a != b)
                {
                    return a > b;
                }
            }
            return false;
        }
    }
}
