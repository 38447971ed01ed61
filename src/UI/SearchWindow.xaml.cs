/*
 * Runs a download-server search on a background task and shows the results as tickable rows in a
 * grid. The search button clears the grid, captures the query and a search number on the UI
 * thread, then posts results or an error message back through the Dispatcher. Results from a
 * search that a newer click has replaced are dropped. After the window closes with a true dialog
 * result, SelectedItems returns the ticked rows.
 */
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using UpdateBot2.DownloadSource;
using UpdateBot2.FileHippo;

namespace UpdateBot2.UI
{
    /// <summary>
    /// A search result row that can be ticked in the search results grid.
    /// </summary>
    internal class FileHippoSearchResultDataGridItem : FileHippoSearchResult, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Hides the base member with new and raises PropertyChanged, so a ticked checkbox and the
        /// row stay in sync; code reading a row through the base type sees the base member instead.
        /// </summary>
        public new bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected")); }
        }
        private bool _isSelected = false;
        /// <summary>
        /// Rebuilds the base result from the given one's fields, turning the ID back into a Uri and
        /// the icon URL into a string.
        /// </summary>
        public FileHippoSearchResultDataGridItem(FileHippoSearchResult r) : base(
                  new Uri(r.ID),
                  r.IconURL.ToString(),
                  r.Version,
                  r.Title,
                  r.HumanFileSize,
                  r.Description,
                  r.Publisher,
                  r.FullTitle
          )
        { }
    }

    /// <summary>
    /// Interaction logic for SearchWindow.xaml
    /// </summary>
    public partial class SearchWindow : Window
    {
        ObservableCollection<FileHippoSearchResultDataGridItem> SearchData = new ObservableCollection<FileHippoSearchResultDataGridItem>();
        // Counts the searches started; only the latest one may show its results.
        int _searchNumber = 0;
        public SearchWindow()
        {
            InitializeComponent();
            this.searchQueryTextbox.Focus();
            // Binding to the observable collection lets Clear and Add update the grid without
            // further calls.
            this.searchResultsGrid.ItemsSource = SearchData;
        }

        public string StatusMessage
        {
            get { return StatusLabel.Text; }
            set 
            { 
                StatusLabel.Text = value;
                // A null, empty or whitespace message hides the label.
                StatusLabel.Visibility = (string.IsNullOrWhiteSpace(value)) ? 
                    System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
            }
        }
        private void searchButton_Click(object sender, RoutedEventArgs e)
        {

            SearchData.Clear();
            StatusMessage = "Searching...";
            // Read here on the UI thread because the background task must not touch controls.
            var query = this.searchQueryTextbox.Text.Trim();
            // For example, two quick clicks take numbers 1 and 2; if search 1 finishes last, its
            // results fail the check below and are discarded.
            var search = ++_searchNumber;
            Task.Factory.StartNew(() =>
              {
                  var server = new FileHippoServer(UpdateBot2.Properties.Settings.Default.NoBetaPrograms, UpdateBot2.Properties.Settings.Default.NoDemoPrograms);
                  List<DownloadResourceIdentifier> resultIDS;
                  try
                  {
                      resultIDS = server.Search(query, 10);
                  }
                  catch (Exception searchError)
                  {
                      Dispatcher.BeginInvoke(new Action(() => StatusMessage = searchError.Message));
                      return;
                  }
                  Dispatcher.BeginInvoke(new Action(() =>
                  {
                      // Runs on the UI thread, where _searchNumber is changed, so the comparison
                      // sees the latest click.
                      if (search != _searchNumber)
                      {
                          return;
                      }
                      foreach (var r in resultIDS)
                      {
                          var result = r as FileHippoSearchResult;
                          SearchData.Add(new FileHippoSearchResultDataGridItem(result));
                      }
                      StatusMessage = resultIDS.Count + " results found";
                  }));
              });
        }

        /// <summary>
        /// Gets only the SELECTED search results.
        /// </summary>
        public List<FileHippoSearchResult> SelectedItems
        {
            get
            {
                var list = new List<FileHippoSearchResult>();
                foreach(var item in SearchData)
                {
                    if(item.IsSelected)
                    list.Add(item);
                }
                return list;
            }
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to true tells a ShowDialog caller to read SelectedItems.
            this.DialogResult = true;
            Close();
        }

    }
}
