using System;
using UpdateBot2.DownloadSource;

namespace UpdateBot2.FileHippo
{
    /// <summary>
    /// A program found by a FileHippo search, identified by its program page.
    /// </summary>
    public class FileHippoSearchResult : DownloadResourceIdentifier
    {
        private Uri _iconURL;
        public Uri IconURL { get { return _iconURL; } set { _iconURL = value; } }

        private Version _version;
        public Version Version { get { return _version; } set { _version = value; } }

        private String _title;
        public String Title { get { return _title; } set { _title = value; } }

        private String _humanFileSize;
        public String HumanFileSize { get { return _humanFileSize; } set { _humanFileSize = value; } }

        private String _description;
        public String Description { get { return _description; } set { _description = value; } }

        private String _publisher;
        public String Publisher { get { return _publisher; } set { _publisher = value; } }

        private String _fullTitle;
        public String FullTitle { get { return _fullTitle; } set { _fullTitle = value; } }

        private bool _isSelected;
        public bool IsSelected { get { return _isSelected; } set { _isSelected = value; } }

        /// <summary>
        /// The ID is the program page's absolute URI as a string. A null id throws here, before any
        /// property is set.
        /// </summary>
        public FileHippoSearchResult(Uri id, String iconURL, Version version, String title, String humanFileSize, String description, String publisher, String fullTitle) : base(id.AbsoluteUri)
        {
            // iconURL must be an absolute URI string; a relative or null value makes new Uri
            // throw, so no result is ever built without an icon.
            IconURL = new Uri(iconURL);
            Version = version;
            Title = title;
            HumanFileSize = humanFileSize;
            Description = description;
            Publisher = publisher;
            FullTitle = fullTitle;
        }
    }
}
