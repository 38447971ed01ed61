using System;
using System.Windows;

namespace UpdateBot2.UI
{
    /// <summary>
    /// Interaction logic for InputWindow.xaml
    /// </summary>
    public partial class InputWindow : Window
    {
        public InputWindow(String label, String buttonText, String text, String title)
        {
            InitializeComponent();
            this.inputLabel.Content = label;
            this.okButton.Content = buttonText;
            this.inputTextbox.Text = text;
            this.Title = title;
            // Focus is set last, after the text is filled in, so the user can type or edit at
            // once.
            this.inputTextbox.Focus();
        }

        /// <summary>
        /// Gets the text that was entered.
        /// </summary>
        public String Text
        {
            get { return inputTextbox.Text; }
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and makes ShowDialog return true; closing it
            // any other way leaves the result false.
            this.DialogResult = true;
        }
    }
}
