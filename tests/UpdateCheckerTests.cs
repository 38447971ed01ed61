using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using UpdateBot2.FileHippo;
using Xunit;

namespace UpdateBot2.Tests
{
    /// <summary>
    /// Drives the Update Checker's setup and launch; the checker's registry key is put back as it was.
    /// </summary>
    [Collection("site")]
    public class UpdateCheckerTests : IDisposable
    {
        private const String ParentPath = @"Software\FileHippo.com";
        private const String KeyPath = ParentPath + @"\UpdateChecker";

        private FileHippoUpdateChecker _found = new FileHippoUpdateChecker();
        /// <summary>
        /// xUnit makes a new instance for each test, so these record the registry state before that
        /// test writes anything.
        /// </summary>
        private bool _parentExisted = exists(ParentPath);
        private bool _keyExisted = exists(KeyPath);

        public UpdateCheckerTests()
        {
            // Keeps the existing values so that Dispose can write them back.
            _found.Load();
        }

        public void Dispose()
        {
            if (!_keyExisted)
            {
                // If the key is new, the test's keys are removed: the whole parent when that was
                // new as well. Passing false means a missing key does not throw.
                Registry.CurrentUser.DeleteSubKeyTree(_parentExisted ? KeyPath : ParentPath, false);
                return;
            }
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath, true))
            {
                // All values are cleared first, so values a test added but the original lacked do
                // not survive the Save.
                foreach (String name in key.GetValueNames())
                {
                    key.DeleteValue(name);
                }
            }
            _found.Save();
        }

        private static bool exists(String path)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
            {
                return key != null;
            }
        }

        [Fact]
        public void SetupSetsTheBrowserCommandAndKeepsTheOtherValues()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                key.SetValue("BrowserMode", 0, RegistryValueKind.DWord);
                key.SetValue("BrowserString", "firefox.exe %1");
                // Language is preset to show that Save keeps values it does not set.
                key.SetValue("Language", "en");
            }
            String command = typeof(FileHippoServer).Assembly.Location + " %1";

            FileHippoUpdateChecker checker = new FileHippoUpdateChecker();
            checker.Load();
            checker.BrowserMode = 1;
            checker.BrowserString = command;
            checker.Save();

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                Assert.Equal(1, key.GetValue("BrowserMode"));
                Assert.Equal(command, key.GetValue("BrowserString"));
                Assert.Equal("en", key.GetValue("Language"));
            }
        }

        [Fact]
        public void LaunchOpensTheResultsPageThatTheScanReads()
        {
            FileHippoUpdateChecker checker = new FileHippoUpdateChecker();
            FileInfo exe = checker.HippoExePath;
            // This assumes no checker is installed at HippoExePath before the copy.
            Assert.False(checker.CheckInstallation());
            try
            {
                exe.Directory.Create();
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateChecker.exe"), exe.FullName);
                File.WriteAllLines(Path.Combine(exe.DirectoryName, "installed.txt"), new[] { "firefox=44.0", "vlc=2.2.2", "ccleaner=5.10" });
                // The browser command stands for UpdateBot2.exe: it writes down the URL it is given.
                String browser = Path.Combine(exe.DirectoryName, "browser.sh");
                String received = Path.Combine(exe.DirectoryName, "received.txt");
                // The script writes to a .part file and then renames it. The poll below therefore
                // never reads a half-written URL.
                File.WriteAllText(browser, "#!/bin/sh\necho \"$1\" > \"" + received + ".part\" && mv \"" + received + ".part\" \"" + received + "\"\n");
                // The script must be executable for the checker to launch it; calling chmod
                // requires a Unix-like host.
                Process.Start("chmod", "+x \"" + browser + "\"").WaitForExit();
                checker.Load();
                checker.BrowserMode = 1;
                checker.BrowserString = "\"" + browser + "\" %1";
                checker.Save();

                Assert.True(checker.CheckInstallation());
                checker.RunInNewProcess();
                Stopwatch waited = Stopwatch.StartNew();
                // If the file never appears within 30 s, ReadAllText below throws and fails the
                // test.
                while (!File.Exists(received) && waited.Elapsed < TimeSpan.FromSeconds(30))
                {
                    System.Threading.Thread.Sleep(100);
                }

                Uri results = new Uri(File.ReadAllText(received).Trim());
                Assert.Equal(new[] { "http://filehippo.com/download_firefox/tech/", "http://filehippo.com/download_ccleaner/tech/" },
                    new FileHippoServer(false, false).ParseUpdateCheckerPage(results).Select(p => p.ID));
            }
            finally
            {
                exe.Directory.Delete(true);
            }
        }
    }
}
