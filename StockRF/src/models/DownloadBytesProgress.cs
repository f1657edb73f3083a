namespace com.jallarel.dotnet.stocksrf.models
{
    /// <summary>
    /// Detail of progress of a download.
    /// </summary>
    public class DownloadBytesProgress
    {
        /// <summary>
        /// The total number of bytes.
        /// </summary>
        public int TotalBytes { get; private set; }

        /// <summary>
        /// The number of bytes received.
        /// </summary>
        public int BytesReceived { get; private set; }

        /// <summary>
        /// The percentage loaded.
        /// </summary>
        public float PercentComplete => BytesReceived / (float)TotalBytes;

        /// <summary>
        /// The name of the file that is downloaded.
        /// </summary>
        public string Filename { get; private set; }

        /// <summary>
        /// Returns true if the download is finished, otherwise, false.
        /// </summary>
        public bool IsFinished => BytesReceived == TotalBytes;

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadBytesProgress"/> class.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="bytesReceived">The bytes received.</param>
        /// <param name="totalBytes">The total bytes.</param>
        public DownloadBytesProgress(string fileName, int bytesReceived, int totalBytes)
        {
            // The values are stored as given. Nothing checks that BytesReceived is at most
            // TotalBytes.
            Filename = fileName;
            // Example: 512 received of 1024 gives a PercentComplete of 0.5, a fraction rather than
            // a percentage. A TotalBytes of 0 gives NaN, or infinity if bytes were received,
            // because of the float division.
            BytesReceived = bytesReceived;
            // IsFinished needs an exact match, so overshooting the total never counts as finished.
            TotalBytes = totalBytes;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DownloadBytesProgress"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public DownloadBytesProgress(string message) : this(message, 0, 1)
        {
        }
    }
}
