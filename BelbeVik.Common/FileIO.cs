using System.IO;

namespace BelbeVik.Common
{
    /// <summary>
    /// Stores parameters related to getting the names of the files from focused directory in isolated storage.
    /// </summary>
    public class GetFileNamesFromIsolatedStorageRequest
    {
        /// <summary>
        /// Gets or sets the path to retrieve.
        /// </summary>
        /// <value>The path.</value>
        public string Path { get; set; }

        /// <summary>
        /// Provides an event mechanism for handling the
        /// GetFileNamesFromIsolatedStorage event that occurs when the files
        /// in the focused directory in isolated storage are obtained.
        /// </summary>
        public GetFileNamesFromIsolatedStorageDelegate GetFileNamesFromIsolatedStorageDelegate { get; set; }

        /// <summary>
        /// Stores the filenames of all the files from focused directory in isolated storage.
        /// </summary>
        public string[] Filenames { get; set; }
    }

    /// <summary>
    /// Stores parameters related to a file stored in isolated storage returned in stream format.
    /// </summary>
    public class GetFileStreamFromIsolatedStorageRequest
    {
        /// <summary>
        /// Gets or sets the name of the file whose content you are requesting.
        /// </summary>
        /// <value>The name of the file to get.</value>
        public string Filename { get; set; }

        /// <summary>
        /// Provides an event mechanism for handling the
        /// GetFileStreamFromIsolatedStorage event that occurs when the stream
        /// from the file saved in isolated storage is obtained.
        /// </summary>
        public GetFileStreamFromIsolatedStorageDelegate GetFileStreamFromIsolatedStorageDelegate { get; set; }

        /// <summary>
        /// Gets or sets the stream of the file whose content you are requesting.
        /// </summary>
        /// <value>The stream.</value>
        public Stream Stream { get; set; }
    }

    /// <summary>
    /// Stores parameters related to a file stored in isolated storage returned in plain text format.
    /// </summary>
    public class GetFileContentFromIsolatedStorageRequest
    {
        /// <summary>
        /// Gets or sets the name of the file whose content you are requesting.
        /// </summary>
        /// <value>The name of the file to get.</value>
        public string Filename { get; set; }

        /// <summary>
        /// Provides an event mechanism for handling the
        /// GetFileContentFromIsolatedStorage event that occurs when the text
        /// from the file saved in isolated storage is obtained.
        /// </summary>
        public GetFileContentFromIsolatedStorageDelegate GetFileContentFromIsolatedStorageDelegate { get; set; }

        /// <summary>
        /// Gets or sets the contents of the file whose content you are requesting.
        /// </summary>
        /// <value>The contents.</value>
        public string Contents { get; set; }
    }

    /// <summary>
    /// Stores parameters related to a file saved in isolated storage specified in stream format.
    /// </summary>
    public class SaveFileStreamToIsolatedStorageRequest
    {
        /// <summary>
        /// Gets or sets the name of the file in which to save the content.
        /// </summary>
        /// <value>The name of the file to save.</value>
        public string Filename { get; set; }

        /// <summary>
        /// Gets or sets the stream with contents to store.
        /// </summary>
        /// <value>The stream.</value>
        public Stream Stream { get; set; }
    }

    /// <summary>
    /// Stores parameters related to a file saved in isolated storage specified in plain text format.
    /// </summary>
    public class SaveFileContentToIsolatedStorageRequest
    {
        /// <summary>
        /// Gets or sets the name of the file in which to save the content.
        /// </summary>
        /// <value>The name of the file to save.</value>
        public string Filename { get; set; }

        /// <summary>
        /// Gets or sets the contents to store.
        /// </summary>
        /// <value>The contents.</value>
        public string Contents { get; set; }
    }

    /// <summary>
    /// Stores parameters related to the file to be deleted from isolated storage.
    /// </summary>
    public class DeleteFileFromIsolatedStorageRequest
    {
        /// <summary>
        /// Gets or sets the name of the file to delete.
        /// </summary>
        /// <value>The name of the file to delete.</value>
        public string Filename { get; set; }
    }
}
