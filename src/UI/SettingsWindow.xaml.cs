using System.Windows;
using UpdateBot2.Properties;

namespace UpdateBot2.UI
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        public SettingsWindow()
        {
            InitializeComponent();
            this.noBetaCheckbox.IsChecked = Settings.Default.NoBetaPrograms;
            this.noDemoCheckbox.IsChecked = Settings.Default.NoDemoPrograms;
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool; comparing with true turns the indeterminate null into
            // false.
            Settings.Default.NoBetaPrograms = this.noBetaCheckbox.IsChecked == true;
            Settings.Default.NoDemoPrograms = this.noDemoCheckbox.IsChecked == true;
            // The saved values are the ones later passed to FileHippoServer as its beta and demo
            // filters.
            Settings.Default.Save();
            this.DialogResult = true;
        }
    }
}
