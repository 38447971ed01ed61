using System;

namespace UpdateBot2.DownloadSource
{
    /// <summary>
    /// Identifies a resource on a download server by the URL of its page.
    /// </summary>
    public class DownloadResourceIdentifier
    {
        private String _id;
        public String ID { get { return _id; } set { _id = value; } }

        public DownloadResourceIdentifier(String id)
        {
            ID = id;
        }
    }
}
