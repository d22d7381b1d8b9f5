using System.Windows.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.IsolatedStorage;

namespace BelbeVik.Common
{
    /// <summary>
    /// Base for view models that fetch text over HTTP and cache each response in isolated storage
    /// as Cached\&lt;hash of URI&gt;.txt.
    /// </summary>
    public class HttpViewModelBase : ViewModelBase
    {
        private Dispatcher dispatcher;

        public HttpViewModelBase(Dispatcher dispatcher)
        {
            this.Dispatcher = dispatcher;
        }

        public event EventHandler ViewModelComplete;

        public Dispatcher Dispatcher
        {
            get
            {
                return this.dispatcher;
            }
            set
            {
                this.dispatcher = value;
            }
        }

        protected virtual void GetHttpResponse(string uri, ProcessResponseDelegate processResponseDelegate, bool refresh, bool moveToFront)
        {
            // The file name comes from the URI's hash code, so different URIs with equal hash
            // codes share one cache file.
            String filename = String.Format("\\Cached\\{0}.txt", GetStableHashCode(uri));

            // The cache is read when no refresh is asked for or when the network is down. With
            // refresh and a network, the request always goes to the web. A missing file falls
            // through to the web.
            if (!refresh || !System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
            {
                if (IsolatedStorageHelper.FileExists(filename))
                {
                    // Cached contents are handed to the callback through the Dispatcher, never
                    // directly.
                    GetFileFromAppStorage(filename, (string contents) => { Dispatcher.BeginInvoke(processResponseDelegate, contents); });
                    return;
                }
            }

            // The response of this fetch is saved again, so a refresh replaces the cached copy.
            requests.RemoveAll(request => request == uri);
            HttpHelper.GetHttpResponseString(
                uri,
                new GetHttpResponseStringRequest
                {
                    Uri = uri,
                    ProcessResponseCallback = processResponseDelegate,
                    Callback = GetHttpResponseCompleted
                },
                Dispatcher, moveToFront);
        }

        /// <summary>
        /// Static, so it is shared by every instance. It grows with each completed response,
        /// duplicates included; a new fetch of a URI clears that URI from it.
        /// </summary>
        static List<String> requests = new List<String>();

        public void GetHttpResponseCompleted(GetHttpResponseStringResult result)
        {
            // Only the first non-empty response per fetch of a URI is written to the cache; the
            // other requests merged into the same fetch are passed on but not saved again.
            if (!requests.Contains(result.Uri))
            {
                if (!String.IsNullOrEmpty(result.ResponseString))
                {
                    String filename = String.Format("\\Cached\\{0}.txt", GetStableHashCode(result.Uri));

                    // The directory must exist before the first save into it.
                    if (!IsolatedStorageHelper.ApplicationStorage.DirectoryExists("Cached"))
                        IsolatedStorageHelper.ApplicationStorage.CreateDirectory("Cached");

                    SaveFileToAppStorage(filename, result.ResponseString);
                }
            }

            requests.Add(result.Uri);
            // Runs for every result, even a null or empty response string.
            result.ProcessResponseCallback(result.ResponseString);
        }

        /// <summary>
        /// The same number for the same text in every run, so a cache file is found again after a
        /// restart (a string's own hash code differs from one process to the next).
        /// </summary>
        private static int GetStableHashCode(string text)
        {
            int hash = 17;
            foreach (char character in text)
            {
                hash = unchecked(hash * 31 + character);
            }
            return hash;
        }

        protected virtual void GetFileFromAppStorage(string filename, GetFileContentFromIsolatedStorageDelegate callback)
        {
            IsolatedStorageHelper.GetFileContentFromIsolatedStorage(filename, callback);
        }

        protected virtual void SaveFileToAppStorage(string filename, string content)
        {
            IsolatedStorageHelper.SaveFileContentToIsolatedStorage(filename, content);
        }

        protected virtual void DeleteFileFromAppStorage(string filename)
        {
            IsolatedStorageHelper.DeleteFileFromIsolatedStorage(filename);
        }

        protected virtual void RaiseViewModelComplete()
        {
            if (this.ViewModelComplete != null)
                this.ViewModelComplete(this, EventArgs.Empty);
        }
    }
}
