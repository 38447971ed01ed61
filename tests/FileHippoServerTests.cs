using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using UpdateBot2.DownloadSource;
using UpdateBot2.FileHippo;
using UpdateBot2.Properties;
using UpdateBot2.UI;
using Xunit;

namespace UpdateBot2.Tests
{
    /// <summary>
    /// xUnit runs tests in the same collection one after another. UpdateCheckerTests shares this
    /// collection.
    /// </summary>
    [Collection("site")]
    public class FileHippoServerTests
    {
        /// <summary>
        /// Built from the saved settings. The counts below assume the beta filter is off, or
        /// Firefox Beta would drop out and the search would find 1 instead of 2.
        /// </summary>
        private FileHippoServer _server = new FileHippoServer(Settings.Default.NoBetaPrograms, Settings.Default.NoDemoPrograms);

        [Fact]
        public void SearchFindsTheMatchingProgramsUpToTheLimit()
        {
            // The search ignores case: "FIREFOX" finds both Firefox and Firefox Beta, well under
            // the limit of 10.
            List<DownloadResourceIdentifier> found = _server.Search("FIREFOX", 10);

            Assert.Equal(2, found.Count);
            FileHippoSearchResult firefox = (FileHippoSearchResult)found[0];
            Assert.Equal("http://filehippo.com/download_firefox/", firefox.ID);
            Assert.Equal("Firefox", firefox.Title.Trim());
            Assert.Equal("45.0.2", firefox.Version.ToString());
            Assert.Equal("Mozilla", firefox.Publisher);
            Assert.Equal("0.29MB", firefox.HumanFileSize);
            Assert.Single(_server.Search("firefox", 1));
            Assert.Equal("Java 8 Update 77", ((FileHippoSearchResult)_server.Search("java", 10)[0]).Title);
        }

        [Fact]
        public void FiltersLeaveBetaOrDemoProgramsOut()
        {
            // "r" matches all these titles. The beta filter drops Firefox Beta and the demo filter
            // drops WinRAR; the rest keep catalogue order.
            Assert.Equal(new[] { "Firefox 45.0.2", "WinRAR 5.31", "VLC Media Player 2.2.2", "CCleaner 5.16.5551" },
                new FileHippoServer(true, false).Search("r", 10).Select(r => ((FileHippoSearchResult)r).FullTitle));
            Assert.Equal(new[] { "Firefox 45.0.2", "Firefox Beta 46.0.1", "VLC Media Player 2.2.2", "CCleaner 5.16.5551" },
                new FileHippoServer(false, true).Search("r", 10).Select(r => ((FileHippoSearchResult)r).FullTitle));
        }

        [Fact]
        public void AddFromUrlReadsTheTechnicalDetailsPage()
        {
            FileHippoDataGridItem row = new FileHippoDataGridItem(_server.GetDownloadTarget(new DownloadResourceIdentifier("http://filehippo.com/download_vlc/tech/")) as FileHippoDownload);

            Assert.Equal("VLC Media Player 2.2.2", row.Title);
            Assert.Equal("2.2.2", row.Version.ToString());
            Assert.Equal("vlc-2.2.2-win32.exe", row.Filename);
            Assert.Equal(250000d, row.Size);
            Assert.Equal("VideoLAN", row.Publisher);
            Assert.Equal("2da3231bdcba6b9403fb8ad026920055", row.MD5CheckSum);
            Assert.Equal("http://filehippo.com/download_vlc/file/", row.DownloadURI.AbsoluteUri);
            row.IsChecked = false;
            Assert.False(row.IsChecked);
        }

        [Fact]
        public void ScanListsTheOutdatedProgramsAndFailsOnAMissingPage()
        {
            // Only versions older than the listed one come back. Firefox 44.0 < 45.0.2, and
            // CCleaner 5.10 < 5.16.5551 because 10 < 16 in the second slot. VLC is equal, so it is
            // left out.
            List<DownloadResourceIdentifier> pages = _server.ParseUpdateCheckerPage(new Uri("http://update.filehippo.com/update/check/?firefox=44.0&vlc=2.2.2&ccleaner=5.10"));

            Assert.Equal(new[] { "http://filehippo.com/download_firefox/tech/", "http://filehippo.com/download_ccleaner/tech/" }, pages.Select(p => p.ID));
            Assert.Equal(new[] { "Firefox 45.0.2", "CCleaner 5.16.5551" }, pages.Select(p => _server.GetDownloadTarget(p).Title));
            Assert.Empty(_server.ParseUpdateCheckerPage(new Uri("http://update.filehippo.com/update/check/?vlc=2.2.2")));
            // A path with no page gives a 404, which surfaces as a WebException rather than an
            // empty list.
            Assert.Throws<WebException>(() => _server.ParseUpdateCheckerPage(new Uri("http://update.filehippo.com/update/nothing/")));
        }

        [Fact]
        public void DownloadWritesTheFileWithProgressAndRefusesNamesOutsideTheFolder()
        {
            DirectoryInfo folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            try
            {
                FileHippoDataGridItem row = new FileHippoDataGridItem(_server.GetDownloadTarget(new DownloadResourceIdentifier("http://filehippo.com/download_firefox/tech/")) as FileHippoDownload);
                AutoResetEvent completed = new AutoResetEvent(false);
                // The cast relies on the row being passed as the download's user state; otherwise
                // the handler throws.
                _server.HippoClient.DownloadProgressChanged += (sender, e) => (e.UserState as FileHippoDataGridItem).DownloadProgress = e.ProgressPercentage;
                _server.HippoClient.DownloadFileCompleted += (sender, e) => completed.Set();

                _server.DownloadTargetAsync(row, folder);

                // The wait is bounded so that a stuck download fails the test instead of hanging
                // it.
                Assert.True(completed.WaitOne(TimeSpan.FromSeconds(30)));
                Assert.True(row.IsDownloadComplete);
                using (MD5 md5 = MD5.Create())
                {
                    Assert.Equal(row.MD5CheckSum, BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(Path.Combine(folder.FullName, row.Filename)))).Replace("-", "").ToLowerInvariant());
                }

                // ".." would resolve outside the folder. It must be refused with an exception
                // before anything is written.
                row.Filename = "..";
                Assert.Throws<ArgumentException>(() => _server.DownloadTargetAsync(row, folder));
            }
            finally
            {
                folder.Delete(true);
            }
        }

        [Fact]
        public void ListLinesAreCheckedAndLoadedThroughTheirTechnicalPages()
        {
            String list = Path.GetTempFileName();
            try
            {
                // The list covers a tech page, a program page without tech/, one without a
                // trailing slash, another host and a line that is no URI. Only the first three
                // should survive.
                File.WriteAllLines(list, new[] { "http://filehippo.com/download_vlc/tech/", "http://filehippo.com/download_winrar/", "http://filehippo.com/download_ccleaner", "http://example.com/download_firefox/", "not a page" });

                List<String> pages = File.ReadAllLines(list).Where(FileHippoServer.IsValidProgramPage).Select(l => FileHippoServer.GetTechnicalDetailsUri(l).ToString()).ToList();

                Assert.Equal(new[] { "http://filehippo.com/download_vlc/tech/", "http://filehippo.com/download_winrar/tech/", "http://filehippo.com/download_ccleaner/tech/" }, pages);
                Assert.Equal(new[] { "VLC Media Player 2.2.2", "WinRAR 5.31", "CCleaner 5.16.5551" }, pages.Select(p => _server.GetDownloadTarget(new DownloadResourceIdentifier(p)).Title));
            }
            finally
            {
                File.Delete(list);
            }
        }
    }
}
