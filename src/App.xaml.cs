/*
 * Builds the main window at startup and shows it; when the first command-line argument is a
 * well-formed absolute URI it is handed to the window as its start URL. ReportError rethrows
 * whatever exception it is given.
 */
using System;
using System.Windows;
using UpdateBot2.DownloadSource;
using UpdateBot2.FileHippo;
using HtmlAgilityPack;
using UpdateBot2.UI;


namespace UpdateBot2
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {

        public static void ReportError(Exception err)
        {
            throw err;
        }




        private void Application_Startup(object sender, StartupEventArgs e)
        {
            MainWindow mWindow = new MainWindow();
            Current.MainWindow = mWindow;

            if (e.Args.Length > 0 && Uri.IsWellFormedUriString(e.Args[0], UriKind.Absolute))
            {
                mWindow.StartUpURL = e.Args[0];
            }

            mWindow.Show();
        }
    }
}
