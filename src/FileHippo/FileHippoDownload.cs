/*
 * Adds the file size in bytes and the MD5 checksum text to a download target. Both are read from
 * the technical-details page, and both are left at their defaults when the page lacks them.
 */
using System;
using UpdateBot2.DownloadSource;

namespace UpdateBot2.FileHippo
{
    class FileHippoDownload:DownloadTarget
    {
        private double _size;
        public double Size { get { return _size; } set { _size = value; } }

        private String _checkSum;
        public String MD5CheckSum { get { return _checkSum; } set { _checkSum = value; } }

        public FileHippoDownload(DownloadResourceIdentifier id, String title, Uri iconURL, String publisher, Uri downloadurl, String filename, double size, String checksum) : base(id, title, iconURL, publisher, downloadurl, filename)
        {
            Size = size;
            MD5CheckSum = checksum;
        }
    }
}
