/*
 * Collects FileHippo download entries into a grid, then downloads the checked ones one at a time
 * into a folder the user picks. Entries come from typed URLs, search results, update checker pages
 * or saved list files; each page is resolved on a background task by its own FileHippoServer, and
 * rows are added back through the Dispatcher. SetWindowStatus drives the loading overlay, start
 * button, status text and taskbar progress, and background work hands control back to the UI
 * thread to return to Idle. A count of pending technical pages keeps the window in Loading until
 * the last one finishes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shell;
using Microsoft.Win32;
using UpdateBot2.DownloadSource;
using UpdateBot2.FileHippo;
using UpdateBot2.Properties;

namespace UpdateBot2.UI
{
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Pairs of description and pattern separated by bars, giving three choices shared by the
        /// open and save dialogs.
        /// </summary>
        public const string FileFilter = "UpdateBot Download Lists (*.udl)|*.udl|Text Files (*.txt)|*.txt| All Files (*.*)|*.*";

        /// <summary>
        /// States applied by SetWindowStatus; each sets the start button, status text and overlay
        /// together.
        /// </summary>
        public enum WindowStatus
        {
            Loading,
            Idle,
            Downloading
        }

        /// <summary>
        /// Rows bound to the grid in the constructor; additions from background tasks are
        /// marshalled through the Dispatcher so the collection is only changed on the UI thread.
        /// </summary>
        private ObservableCollection<FileHippoDataGridItem> HippoData = new ObservableCollection<FileHippoDataGridItem>();
        private FileHippoUpdateChecker _checker = new FileHippoUpdateChecker();
        // Technical pages still loading; the window goes back to Idle when the last one ends.
        private int _pagesLoading = 0;

        /// <summary>
        /// Update checker page scanned when the window loads; an empty string means nothing is
        /// scanned.
        /// </summary>
        public string StartUpURL { get; set; }

        /// <summary>
        /// Bytes per second shown next to the status; zero or a negative value hides the label,
        /// which is how Idle clears it.
        /// </summary>
        public long DownloadRate
        {
            set
            {
                DownloadRateLabel.Text = string.Format("{0}/s", DownloadServer.BytesToString(value));
                DownloadRateLabel.Visibility = value <= 0L ? Visibility.Hidden : Visibility.Visible;
            }
        }

        /// <summary>
        /// Whitespace or null hides the label rather than showing an empty box.
        /// </summary>
        public string StatusMessage
        {
            get { return StatusLabel.Text; }
            set
            {
                StatusLabel.Text = value;
                StatusLabel.Visibility = string.IsNullOrWhiteSpace(value) ? Visibility.Hidden : Visibility.Visible;
            }
        }

        public MainWindow()
        {
            InitializeComponent();
            StartUpURL = string.Empty;
            downloadsGrid.ItemsSource = HippoData;

            // Both update checker buttons are hidden when no installation is found, so their
            // handlers only run against an installed checker.
            bool installed = _checker.CheckInstallation();
            Visibility checkerVisibility = installed ? Visibility.Visible : Visibility.Hidden;
            LaunchUpdateCheckerButton.Visibility = checkerVisibility;
            SetupUpdateCheckerButton.Visibility = checkerVisibility;

            // Adds a jump list task that starts the checker's executable, using that executable's
            // first icon.
            if (installed)
            {
                JumpList jumpList = JumpList.GetJumpList(Application.Current);
                JumpTask runChecker = new JumpTask();
                runChecker.ApplicationPath = _checker.HippoExePath.FullName;
                runChecker.Title = "Run Update Checker";
                runChecker.IconResourcePath = _checker.HippoExePath.FullName;
                runChecker.IconResourceIndex = 0;
                jumpList.JumpItems.Add(runChecker);
                jumpList.Apply();
            }
        }

        public void ShowPendingProgress(bool show)
        {
            progressCanvas.Visibility = show ? Visibility.Visible : Visibility.Hidden;
        }

        public void ToggleDownloadCheckStatus(bool isChecked)
        {
            foreach (FileHippoDataGridItem item in HippoData)
            {
                item.IsChecked = isChecked;
            }
        }

        /// <summary>
        /// Downloading leaves the taskbar state alone, so the caller sets it before switching. Idle
        /// resets taskbar progress to zero and hides the rate.
        /// </summary>
        public void SetWindowStatus(WindowStatus state)
        {
            switch (state)
            {
                case WindowStatus.Loading:
                    ShowPendingProgress(true);
                    StartDownloadButton.IsEnabled = false;
                    StatusMessage = "Loading...";
                    TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Indeterminate;
                    break;
                case WindowStatus.Downloading:
                    ShowPendingProgress(false);
                    StartDownloadButton.IsEnabled = false;
                    StatusMessage = "Downloading...";
                    break;
                case WindowStatus.Idle:
                    ShowPendingProgress(false);
                    StartDownloadButton.IsEnabled = true;
                    StatusMessage = "Idle";
                    TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
                    TaskbarItemInfo.ProgressValue = 0d;
                    DownloadRate = 0L;
                    break;
            }
        }

        public void LoadFileHippoTechnicalPage(string url)
        {
            // The host must equal filehippo.com exactly after lower-casing, so any other host,
            // including a subdomain, gets the invalid URL message.
            if (Uri.IsWellFormedUriString(url, UriKind.Absolute) && new Uri(url).Host.ToLower().Equals("filehippo.com"))
            {
                SetWindowStatus(WindowStatus.Loading);
                // Incremented on the UI thread before the task starts and decremented on the UI
                // thread when it ends, so overlapping loads share one counter without a race. For
                // example, three search results raise it to 3, and Idle is set only after the
                // third page finishes.
                _pagesLoading++;
                Task.Factory.StartNew(() =>
                {
                    // A new server per task reads the beta and demo settings as they are at that
                    // moment.
                    FileHippoServer server = new FileHippoServer(Settings.Default.NoBetaPrograms, Settings.Default.NoDemoPrograms);
                    try
                    {
                        FileHippoDownload hDownload = server.GetDownloadTarget(new DownloadResourceIdentifier(url)) as FileHippoDownload;
                        Dispatcher.BeginInvoke(new Action(() => HippoData.Add(new FileHippoDataGridItem(hDownload))));
                    }
                    catch (Exception pageError)
                    {
                        Dispatcher.BeginInvoke(new Action(() => MessageBox.Show(pageError.Message, "Error Reaching WebPage", MessageBoxButton.OK, MessageBoxImage.Hand)));
                    }
                    // Queued after the add or the error message on both paths, so the count drops
                    // once per page whether it loaded or failed.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (--_pagesLoading == 0)
                        {
                            SetWindowStatus(WindowStatus.Idle);
                        }
                    }));
                });
            }
            else
            {
                MessageBox.Show("The URL provided was not a valid FileHippo.com URL.", "Invalid URL", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public void LoadUpdateCheckerPage(string url)
        {
            Uri pageURI = null;
            // pageURI is assigned inside the condition, and only after the string is known to be
            // well formed, so the task can use the parsed Uri.
            if (Uri.IsWellFormedUriString(url, UriKind.Absolute) && (pageURI = new Uri(url)).Host.ToLower().Equals("update.filehippo.com"))
            {
                SetWindowStatus(WindowStatus.Loading);
                Task.Factory.StartNew(() =>
                {
                    FileHippoServer server = new FileHippoServer(Settings.Default.NoBetaPrograms, Settings.Default.NoDemoPrograms);
                    List<DownloadResourceIdentifier> identifiers = null;
                    try
                    {
                        identifiers = server.ParseUpdateCheckerPage(pageURI);

                        // Targets are resolved one after another; rows appear as each resolves,
                        // and an exception stops the rest while keeping rows already added.
                        foreach (DownloadResourceIdentifier identifier in identifiers)
                        {
                            FileHippoDownload down = server.GetDownloadTarget(identifier) as FileHippoDownload;
                            Dispatcher.BeginInvoke(new Action(() => HippoData.Add(new FileHippoDataGridItem(down))));
                        }
                    }
                    catch (Exception scanError)
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            SetWindowStatus(WindowStatus.Idle);
                            MessageBox.Show(scanError.Message, "Error Reaching WebPage", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }));
                        // Returning here skips the Idle call below, so Idle is requested only
                        // once.
                        return;
                    }

                    Dispatcher.BeginInvoke(new Action(() => SetWindowStatus(WindowStatus.Idle)));
                });
            }
            else
            {
                MessageBox.Show("The specified URL is not a valid FileHippo.com location!", "Invalid URL", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Centres the loading panel in the canvas, e.g. a canvas 800 wide and a panel 200 wide
        /// give a left offset of 300.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double left = (progressCanvas.ActualWidth - loadingPanel.ActualWidth) / 2d;
            Canvas.SetLeft(loadingPanel, left);
            double top = (progressCanvas.ActualHeight - loadingPanel.ActualHeight) / 2d;
            Canvas.SetTop(loadingPanel, top);
        }

        /// <summary>
        /// Downloads every checked row into the chosen folder on a background task, one file at a
        /// time.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            dialog.ShowNewFolderButton = true;
            dialog.RootFolder = Environment.SpecialFolder.Desktop;
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Set before Downloading because that state does not change the taskbar.
                TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
                SetWindowStatus(WindowStatus.Downloading);
                // Rows added while the batch runs wait for the next batch.
                List<FileHippoDataGridItem> items = new List<FileHippoDataGridItem>(HippoData);
                Task.Factory.StartNew(() =>
                {
                    FileHippoServer server = new FileHippoServer(Settings.Default.NoBetaPrograms, Settings.Default.NoDemoPrograms);
                    // Signalled by the completion handler; waiting on it makes each download
                    // finish before the next starts.
                    AutoResetEvent downloadCompleted = new AutoResetEvent(false);
                    server.HippoClient.DownloadProgressChanged += HippoClient_DownloadProgressChanged;
                    int failed = 0;
                    // Counts completions that carry an Error; the total is read only after the
                    // loop ends.
                    server.HippoClient.DownloadFileCompleted += (downloadCompleteSender, downloadCompleteEvent) =>
                    {
                        failed += downloadCompleteEvent.Error != null ? 1 : 0;
                        downloadCompleted.Set();
                    };

                    foreach (FileHippoDataGridItem item in items)
                    {
                        if (item.IsChecked)
                        {
                            // Start time used by the progress handler to compute the transfer
                            // rate.
                            item.WhenStarted = DateTime.Now;
                            // Clears any earlier signal so the wait below only returns for this
                            // download.
                            downloadCompleted.Reset();
                            server.DownloadTargetAsync(item, new DirectoryInfo(dialog.SelectedPath));
                            // Blocks this background thread, not the UI thread, until the
                            // completion handler fires.
                            downloadCompleted.WaitOne();
                        }
                    }

                    downloadCompleted.Close();
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        SetWindowStatus(WindowStatus.Idle);
                        // With two failures, the message reads "2 of the selected downloads
                        // failed."
                        MessageBox.Show(failed == 0 ? "All selected downloads are complete!" : failed + " of the selected downloads failed.");
                    }));
                });
            }
        }

        /// <summary>
        /// Runs on the event's thread. The row comes from UserState, and its progress is set there,
        /// while the window-level status goes through the Dispatcher.
        /// </summary>
        private void HippoClient_DownloadProgressChanged(object hippoSender, DownloadProgressChangedEventArgs downloadEvent)
        {
            FileHippoDataGridItem item = downloadEvent.UserState as FileHippoDataGridItem;
            item.DownloadProgress = downloadEvent.ProgressPercentage;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                StatusMessage = string.Format("Downloading... {0}%", downloadEvent.ProgressPercentage);
                TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
                TaskbarItemInfo.ProgressValue = downloadEvent.ProgressPercentage / 100d;
                // Average rate since the row started, e.g. 5,000,000 bytes received after 2
                // seconds gives 2,500,000 bytes per second, formatted by BytesToString.
                DownloadRate = (long)(downloadEvent.BytesReceived / (DateTime.Now - item.WhenStarted).TotalSeconds);
            }));
        }

        private void ScanUpdatePageButton_Click(object sender, RoutedEventArgs e)
        {
            InputWindow input = new InputWindow("New Page", "Scan Page", string.Empty, "Add Update Checker Page");
            input.Owner = this;
            bool? result = input.ShowDialog();
            // ShowDialog returns a nullable bool; only an explicit true scans the page.
            if (result.HasValue && result.Value)
            {
                LoadUpdateCheckerPage(input.Text);
            }
        }

        /// <summary>
        /// Each selected search result becomes a separate technical page load, so each one raises
        /// the pending page count.
        /// </summary>
        private void SearchFileHippoButton_Click(object sender, RoutedEventArgs e)
        {
            SearchWindow search = new SearchWindow();
            search.Owner = this;
            bool? result = search.ShowDialog();
            if (result.HasValue && result.Value)
            {
                List<FileHippoSearchResult> selected = search.SelectedItems;
                int count = selected.Count;
                // An empty selection shows a message instead of loading anything.
                if (count < 1)
                {
                    MessageBox.Show("There are no results for that query.", "0 Results", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else
                {
                    StatusLabel.Text = count + " results";
                    foreach (FileHippoSearchResult searchResult in selected)
                    {
                        // The technical details address is built from the result's ID and passed
                        // as an absolute string, so it goes through the same host check as typed
                        // URLs.
                        Uri techUri = FileHippoServer.GetTechnicalDetailsUri(searchResult.ID);
                        LoadFileHippoTechnicalPage(techUri.AbsoluteUri);
                    }
                }
            }
        }

        private void AddDownloadFromURLButton_Click(object sender, RoutedEventArgs e)
        {
            InputWindow input = new InputWindow("FileHippo URL", "Add", string.Empty, "Add Download From URL");
            input.Owner = this;
            bool? result = input.ShowDialog();
            if (result.HasValue && result.Value)
            {
                LoadFileHippoTechnicalPage(input.Text);
            }
        }

        /// <summary>
        /// The scan starts only after the window has loaded, so rows and status appear in a visible
        /// window.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(StartUpURL))
            {
                LoadUpdateCheckerPage(StartUpURL);
            }
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            SettingsWindow settings = new SettingsWindow();
            settings.Owner = this;
            settings.ShowDialog();
        }

        private void CheckAllButton_Click(object sender, RoutedEventArgs e)
        {
            ToggleDownloadCheckStatus(true);
        }

        private void UnCheckAllButton_Click(object sender, RoutedEventArgs e)
        {
            ToggleDownloadCheckStatus(false);
        }

        /// <summary>
        /// Loads the checker's settings, sets its browser mode and points its browser string at
        /// this executable followed by %1, then saves them.
        /// </summary>
        private void SetupUpdateCheckerButton_Click(object sender, RoutedEventArgs e)
        {
            _checker.Load();
            _checker.BrowserMode = 1;
            _checker.BrowserString = System.Windows.Forms.Application.ExecutablePath + " %1";
            _checker.Save();
            StatusMessage = "UpdateChecker change complete";
        }

        private void LaunchUpdateCheckerButton_Click(object sender, RoutedEventArgs e)
        {
            _checker.RunInNewProcess();
        }

        /// <summary>
        /// Loads a list file: lines that pass IsValidProgramPage are kept, and each is turned into
        /// a technical details URL and loaded.
        /// </summary>
        private void OpenFileButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.DefaultExt = ".udl";
            dialog.Filter = FileFilter;
            dialog.FilterIndex = 0;
            dialog.Multiselect = false;
            bool? result = dialog.ShowDialog(this);
            if (result.HasValue && result.Value)
            {
                StreamReader reader = new StreamReader(dialog.FileName);
                string line;
                List<string> pages = new List<string>(5);
                // The whole file is read and closed before any page starts loading. A file with
                // three valid lines triggers three loads, and the window stays in Loading until
                // all three end.
                while ((line = reader.ReadLine()) != null)
                {
                    if (FileHippoServer.IsValidProgramPage(line))
                    {
                        pages.Add(line);
                    }
                }
                reader.Close();

                foreach (string page in pages)
                {
                    LoadFileHippoTechnicalPage(FileHippoServer.GetTechnicalDetailsUri(page).ToString());
                }
            }
        }

        /// <summary>
        /// Writes the ID of each checked row on its own line, the line-per-entry form that
        /// OpenFileButton_Click reads back.
        /// </summary>
        private void SaveFileButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.AddExtension = true;
                dialog.DefaultExt = ".udl";
                dialog.Filter = FileFilter;
                bool? result = dialog.ShowDialog(this);
                if (result.HasValue && result.Value)
                {
                    // An exception from the dialog or while writing skips the writer's Close and
                    // the Saved message, and the catch below shows a generic error instead.
                    StreamWriter writer = new StreamWriter(dialog.FileName);
                    foreach (FileHippoDataGridItem item in HippoData)
                    {
                        if (item.IsChecked)
                        {
                            writer.WriteLine(item.ID.ID);
                        }
                    }
                    writer.Close();
                    StatusMessage = "Saved";
                }
            }
            catch (Exception)
            {
                MessageBox.Show("An error occured while trying to save.", "IO Error", MessageBoxButton.OK);
            }
        }
    }
}
