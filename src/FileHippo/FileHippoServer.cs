/*
 * Scrapes FileHippo HTML pages to find programs and the files behind them. Search turns the search
 * page into result identifiers, and ParseUpdateCheckerPage turns each program linked from an
 * update-checker page into its technical-details address. GetDownloadTarget takes such an
 * identifier, follows its download link through an intermediate page to the file's real address,
 * and reads the file's details from a table. Every page is fetched as a string through the single
 * client built in the constructor and parsed with HtmlAgilityPack, and DownloadTargetAsync hands
 * the finished target back to that same client to save it to disk.
 */
using System;
using System.Collections.Generic;
using UpdateBot2.DownloadSource;
using System.IO;
using System.Net;
using HtmlAgilityPack;

namespace UpdateBot2.FileHippo
{
    class FileHippoServer:DownloadServer
    {
        #region FIELDS/PROPERTIES

        /// <summary>
        /// The one client behind every page request and file download, created once in the
        /// constructor with the beta and demo flags.
        /// </summary>
        private FileHippoWebClient hippoClient;
        private FileHippoWebClient _hippoClient
        {
            get { return hippoClient; }
            set { hippoClient = value; }
        }

        public FileHippoWebClient HippoClient { get { return _hippoClient; } }

        #endregion FIELDS/PROPERTIES

        #region CONSTRUCTORS

        public FileHippoServer(bool noBeta, bool noDemo)
        {
            _hippoClient = new FileHippoWebClient(noBeta, noDemo);
        }

        #endregion CONSTRUCTORS

        #region METHODS

        /// <summary>
        /// Each table under the two-column content div is one hit; its heading link supplies both
        /// the program page address and the name-plus-version text, and its em, div and img
        /// children supply publisher and size, description and icon.
        /// </summary>
        public override List<DownloadResourceIdentifier> Search(string programName, int limit)
        {
            String url = "http://filehippo.com/search?q=" + WebUtility.UrlEncode(programName);

            List<DownloadResourceIdentifier> identifiers = new List<DownloadResourceIdentifier>();
            // Site root used to resolve the relative hrefs found in result rows.
            Uri hippoURI = new Uri("http://filehippo.com");

            // download the root web page
            HtmlDocument searchPage = downloadPage(new Uri(url));

            //grab only the search results we need
            HtmlNodeCollection results = searchPage.DocumentNode.SelectNodes("//div[@id='content-2col']/div/table");

            //if no results, return empty list
            if (results == null)
            {
                return new List<DownloadResourceIdentifier>(1);
            }

            foreach (HtmlNode e in results)
            {
                // The limit is checked before each row is read, so a limit of zero or less yields
                // an empty list.
                if (identifiers.Count >= limit)
                {
                    break;
                }

                String link = e.SelectSingleNode("./tr/td/h2/a").GetAttributeValue("href", String.Empty);
                Uri programURI = new Uri(hippoURI, link);

                String versionString = e.SelectSingleNode("./tr/td/h2/a").InnerText;
                Version version = Version.ExtractVersionFromString(versionString);
                // The title is whatever text precedes the version's text; for "Foo 1.2" with the
                // version found at index 4, the title is "Foo " (untrimmed). If the version text
                // is not found, the whole heading becomes the title.
                int versionAt = versionString.IndexOf(version.ToString());
                String title = versionAt > -1 ? versionString.Substring(0, versionAt) : versionString;
                
                String pubExtracted = e.SelectSingleNode("./tr/td/em").InnerText;
                // The helper returns publisher first and size second, which is why the index order
                // is swapped in the result constructor below.
                String[] pubsize = parseSearchPagePublisherAndSize(pubExtracted);

                String description = e.SelectSingleNode("./tr/td/div").InnerText.Trim();
                
                String iconURL = e.SelectSingleNode("./tr/td/a/img").GetAttributeValue("src", String.Empty);
                
                FileHippoSearchResult result = new FileHippoSearchResult(programURI, iconURL, version, title, pubsize[1], description, pubsize[0], versionString);
                
                identifiers.Add(result);
            }

            return identifiers;
        }

        /// <summary>
        /// Fetches the page named by the identifier's ID, which must be an absolute URI string, and
        /// combines three sources: the file address from a second page, the icon from the
        /// description pane, and the remaining fields from the technical table.
        /// </summary>
        public override DownloadTarget GetDownloadTarget(DownloadResourceIdentifier id)
        {
            HtmlDocument downloadPageQuery = downloadPage(new Uri(id.ID));

            HtmlNode linkNode = downloadPageQuery.DocumentNode.SelectSingleNode("//div[@id='dlbox']/a");

            Uri hippoURI = new Uri("http://filehippo.com");

            // The download box link leads only to an intermediate page; ParseDownloadPage fetches
            // that page to get the real file link, which is then resolved against the site root as
            // well.
            Uri impliedURI = new Uri(hippoURI, linkNode.GetAttributeValue("href", String.Empty));
            Uri downloadURI = new Uri(hippoURI, ParseDownloadPage(impliedURI));

            HtmlNode imageNode = downloadPageQuery.DocumentNode.SelectSingleNode("//div[@id='progdesc']/table/tr/td/img");
            // The icon src is later passed to new Uri without a base, so it has to be an absolute
            // address.
            String imgPath = imageNode.GetAttributeValue("src", String.Empty);

            String title = String.Empty;
            String filename = String.Empty;
            String author = String.Empty;
            String md5 = String.Empty;
            double bytes = 0;

            HtmlNode versionDescPane = downloadPageQuery.DocumentNode.SelectSingleNode("//div[@id='progdesc']/div[@id='txt']/table");
            // Each table row is a label cell and a value cell; labels are matched in lower case
            // with their trailing colon. Rows with other labels are ignored, and any field whose
            // row is absent keeps its empty or zero default.
            foreach (HtmlNode e in versionDescPane.Elements("tr"))
            {
                String colName = e.SelectSingleNode("./td[1]").InnerText.Trim();
                String colVal = e.SelectSingleNode("./td[2]").InnerText.Trim();
                
                switch (colName.ToLower())
                {
                    case "title:":
                        title = colVal;
                        break;
                    case "filename:":
                        filename = colVal;
                        break;
                    case "file size:":
                        bytes = parseSize(colVal);
                        break;
                    case "author:":
                        // Only the cell's direct text node is used, so the text of any child
                        // element inside the author cell is left out.
                        author = e.SelectSingleNode("./td[2]/text()").InnerText.Trim();
                        break;
                    case "md5 checksum:":
                        md5 = colVal;
                        break;
                    default:
                        break;
                }

            }

            FileHippoDownload download = new FileHippoDownload(id, title, new Uri(imgPath), author, downloadURI, filename, bytes, md5);
            // The version comes from the title text rather than the file name, because the
            // constructor does not take a version.
            download.Version = Version.ExtractVersionFromString(title);

            return download;
        }

        /// <summary>
        /// Each table row's heading link is resolved against the page's own address and converted
        /// to its technical-details address; each resulting string becomes an identifier that
        /// GetDownloadTarget can load.
        /// </summary>
        public List<DownloadResourceIdentifier> ParseUpdateCheckerPage(Uri url)
        {
            List<DownloadResourceIdentifier> updateQueryItems = new List<DownloadResourceIdentifier>();
            HtmlDocument updatePage = downloadPage(url);

            HtmlNode tableRows = updatePage.DocumentNode.SelectSingleNode("//div[@id='content-2col']/div/div/table");

            // The table is looked up once; if the page has no such table, this loop throws before
            // any row is read.
            foreach(HtmlNode e in tableRows.Elements("tr"))
            {
                try
                {
                    HtmlNode link = e.SelectSingleNode("./td[@class='txt']/h2/a");
                    String linkURL = link.GetAttributeValue("href", String.Empty).Trim();

                    if (!String.IsNullOrEmpty(linkURL))
                    {
                        Uri dataPage = GetTechnicalDetailsUri(new Uri(url, linkURL).AbsoluteUri);

                        updateQueryItems.Add(new DownloadResourceIdentifier(dataPage.ToString()));
                    }
                }
                catch (Exception)
                {
                    //weren't able to parse this page, continue onto the next item..
                    continue;
                }


            }

            return updateQueryItems;
        }

        /// <summary>
        /// Asynchronously downloads a FileHippo resource to disk
        /// </summary>
        /// <param name="d"></param>
        /// <param name="dir"></param>
        public override void DownloadTargetAsync(DownloadTarget d, DirectoryInfo dir)
        {
            // The trailing separator keeps a sibling folder such as "dl2" from passing the prefix
            // test for "dl".
            String baseDir = Path.GetFullPath(dir.FullName).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Only the last segment of Filename is used, so "..\x.exe" becomes "x.exe" inside the
            // folder.
            String target = Path.GetFullPath(Path.Combine(dir.FullName, Path.GetFileName(d.Filename)));

            // The length test rejects an empty file name; a name that resolves outside the folder
            // fails the prefix test.
            if (!target.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) || target.Length == baseDir.Length)
            {
                throw new ArgumentException("The file name does not name a file in the download folder.", "d");
            }

            // The target object is passed along with the request.
            _hippoClient.DownloadFileAsync(d.DownloadURI, target, d);
        }

        #endregion METHODS

        #region HELPERS

        /// <summary>
        /// Parses through a FileHippo "download" page and returns the URI
        /// where FileHippo host's the download resource
        /// </summary>
        /// <param name="pageURL">Uri of FileHippo download e.g. that gives the "trial download" button</param>
        /// <returns></returns>
        public String ParseDownloadPage(Uri pageURL)
        {
            // The file link is the href of the element with the fixed id below; if the element is
            // missing, node is null and reading its attribute throws.
            String filehippoDownloadPage = _hippoClient.DownloadString(pageURL);

            HtmlDocument downloadDocument = new HtmlDocument();
            downloadDocument.LoadHtml(filehippoDownloadPage);

            HtmlNode node = downloadDocument.GetElementbyId("_ctl0_contentMain_lnkURL");
            return node.GetAttributeValue("href", String.Empty);
        }

        private HtmlDocument downloadPage(Uri url)
        {
            String html = _hippoClient.DownloadString(url);
            HtmlDocument document = new HtmlDocument();
            document.LoadHtml(html);

            return document;
        }

        /// <summary>
        /// For "2.5MB (2,621,440 bytes)": '(' is at 6 and " bytes" at 16, so len is 10 and the
        /// substring is "2,621,440 " with a trailing space. Removing the commas gives "2621440 ",
        /// and the default number style allows the trailing whitespace, giving 2621440.
        /// </summary>
        private static double parseSize(string s)
        {
            int start = s.IndexOf('(');
            int end = s.LastIndexOf(" bytes");
            int len = end - start;
            String substr = s.Substring(start+1, len);

            double bytes = 0;
            // If parsing fails, the result stays 0.
            Double.TryParse(substr.Replace(",", ""), out bytes);

            return bytes;
        }

        public static bool IsValidProgramPage(String url)
        {
            if (Uri.IsWellFormedUriString(url, UriKind.Absolute) && new Uri(url).Host.ToLower().Equals("filehippo.com"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static Uri GetTechnicalDetailsUri(String hippoURL)
        {
            Uri referenceURI = new Uri(hippoURL);

            // An address already ending in "tech" on filehippo.com is returned unchanged.
            if (hippoURL.TrimEnd('/').EndsWith("tech") && referenceURI.Host.ToLower().Equals("filehippo.com"))
            {
                return referenceURI;
            }
            else
            {
                //strip the first leading slash
                String path = referenceURI.LocalPath.TrimStart('/');
                int indexOfNextSlash = path.IndexOf('/');
                if (indexOfNextSlash > -1)
                {
                    //this is a program page url of some sort
                    String programTitle = path.Substring(0, indexOfNextSlash);
                    return new Uri("http://filehippo.com/" + programTitle + "/tech/");
                }
                else
                {
                    return new Uri(referenceURI, path + "/tech/");
                }
            }
        }

        /// <summary>
        /// For "Acme - 5.4MB (Freeware)": '-' is at 5 and '(' at 13, so len is 7 and the substring
        /// is " 5.4MB ". The result is { "Acme", "5.4MB" }, with the publisher first and the size
        /// second.
        /// </summary>
        private static String[] parseSearchPagePublisherAndSize(string s)
        {
            int start = s.IndexOf('-');
            start = (start > -1) ? start : 0;

            int end = s.LastIndexOf('(');
            end = (end > -1) ? end : 0;

            string publisher = (start == 0) ? "" : s.Substring(0, start);
            int len = (end-1) - start;
            string size = s.Substring(start + 1, len);

            return new String[2] { publisher.Trim(), size.Trim() };
        }
        #endregion HELPERS
    }
}
