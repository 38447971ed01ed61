/*
 * Wraps a FileHippoDownload as a data-grid row that reports download progress, a checkbox state
 * and a start time through PropertyChanged. Each setter stores its value and then raises the event
 * without checking whether the value changed. Subscribers are kept in one delegate field that the
 * event accessors update by compare-and-swap, so concurrent subscribe and unsubscribe calls do not
 * lose each other.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UpdateBot2.FileHippo;
using UpdateBot2.DownloadSource;

namespace UpdateBot2.UI
{
    class FileHippoDataGridItem : FileHippoDownload, INotifyPropertyChanged
    {
        #region FIELDS 

        int _downloadProgress = 0;
        /// <summary>
        /// Rows start checked.
        /// </summary>
        bool _isChecked = true;
        /// <summary>
        /// MinValue marks a download that has not started.
        /// </summary>
        DateTime _whenStarted = DateTime.MinValue;
        

        PropertyChangedEventHandler handler;

        #endregion FIELDS

        //PROPERTIES
        public int DownloadProgress
        {
            get { return _downloadProgress; }
            set 
            { 
                _downloadProgress = value;
                // IsDownloadComplete has no setter because it is derived from progress, so its
                // change is announced here too.
                handler?.Invoke(this, new PropertyChangedEventArgs("DownloadProgress"));
                handler?.Invoke(this, new PropertyChangedEventArgs("IsDownloadComplete"));
            }
        }


        /// <summary>
        /// Progress is treated as a percentage; any value of 100 or more counts as complete.
        /// </summary>
        public bool IsDownloadComplete { get { return DownloadProgress >= 100; } }

        public bool IsChecked { get { return _isChecked; } set { _isChecked = value; handler?.Invoke(this, new PropertyChangedEventArgs("IsChecked")); } }

        public DateTime WhenStarted { get { return _whenStarted; } set { _whenStarted = value; handler?.Invoke(this, new PropertyChangedEventArgs("WhenStarted")); } }

        public FileHippoDataGridItem(FileHippoDownload download) : base(download.ID, download.Title, download.IconURI, download.Publisher, download.DownloadURI, download.Filename, download.Size, download.MD5CheckSum) 
        {
            // The base constructors have no version parameter, so the version is copied
            // separately.
            this.Version = download.Version;
        }

        #region OBSERVABLE

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                // Each attempt builds a new delegate from the current one and installs it only if
                // the field still holds that current delegate; if another thread changed it in
                // between, the loop retries with the newer value.
                PropertyChangedEventHandler multiHandler, singleHandler;
                multiHandler = handler;

                do
                {
                    singleHandler = multiHandler;
                    PropertyChangedEventHandler newMultiHandler = (PropertyChangedEventHandler)Delegate.Combine(singleHandler, value);
                    multiHandler = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref handler, newMultiHandler, singleHandler);
                } while (multiHandler != singleHandler);
            }
            remove
            {
                PropertyChangedEventHandler multiHandler, singleHandler;
                multiHandler = handler;

                do
                {
                    singleHandler = multiHandler;
                    PropertyChangedEventHandler newMultiHandler = (PropertyChangedEventHandler)Delegate.Remove(singleHandler, value);
                    multiHandler = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref handler, newMultiHandler, singleHandler);
                } while (multiHandler != singleHandler);
            }
        }

        #endregion OBSERVABLE
    }
}
