using System.IO;
using System.Windows.Media;

namespace BelbeVik.Common
{
    /// <summary>
    /// Handles the text of an HTTP response.
    /// </summary>
    public delegate void ProcessResponseDelegate(string response);

    /// <summary>
    /// Receives the result of an HTTP request for a string.
    /// </summary>
    public delegate void GetHttpResponseStringCompletedDelegate(GetHttpResponseStringResult result);

    /// <summary>
    /// Receives the contents of a file read from isolated storage.
    /// </summary>
    public delegate void GetFileContentFromIsolatedStorageDelegate(string contents);

    /// <summary>
    /// Receives the stream of a file read from isolated storage.
    /// </summary>
    public delegate void GetFileStreamFromIsolatedStorageDelegate(Stream stream);

    /// <summary>
    /// Receives the names of the files found in isolated storage.
    /// </summary>
    public delegate void GetFileNamesFromIsolatedStorageDelegate(string[] filenames);

    /// <summary>
    /// Told the name of a file once its stream is saved to isolated storage.
    /// </summary>
    public delegate void SaveFileStreamToIsolatedStorageCompletedDelegate(string filename);

    /// <summary>
    /// Receives an image source once it is available.
    /// </summary>
    public delegate void GetImageSourceDelegate(ImageSource imageSource);
}
