/*
 * Holds the description of one downloadable file: the identifier it was found under, its title,
 * icon, publisher, download address, file name and version. FileHippoDownload extends it with size
 * and checksum, and FileHippoDataGridItem extends that for display.
 */
using System;

namespace UpdateBot2.DownloadSource
{
    class DownloadTarget
    {
        private String _title;
        public String Title { get { return _title; } set { _title = value; } }

        private Uri _iconURL;
        public Uri IconURI { get { return _iconURL; } set { _iconURL = value; } }

        private String _publisher;
        public String Publisher { get { return _publisher; } set { _publisher = value; } }

        private Uri _downloadURL;
        public Uri DownloadURI { get { return _downloadURL; } set { _downloadURL = value; } }

        private Version _version;
        public Version Version { get { return _version; } set { _version = value; } }

        private String _fileName;
        public String Filename { get { return _fileName; } set { _fileName = value; } }

        private DownloadResourceIdentifier _id;
        public DownloadResourceIdentifier ID { get { return _id; } set { _id = value; } }

        /// <summary>
        /// Version is not a constructor parameter; it stays null until a caller assigns it, as
        /// GetDownloadTarget and the data-grid item's copy constructor both do.
        /// </summary>
        public DownloadTarget(DownloadResourceIdentifier id, String title, Uri iconURL, String publisher, Uri downloadurl, String filename)
        {
            ID = id;
            Title = title;
            IconURI = iconURL;
            Publisher = publisher;
            DownloadURI = downloadurl;
            Filename = filename;
        }
    }
}
