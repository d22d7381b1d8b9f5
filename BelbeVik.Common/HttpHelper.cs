/*
 * Fetches the body of a URI as a string for callers waiting on UI dispatchers, merges repeat
 * requests for the same URI, and runs at most two downloads at once. GetHttpResponseString records
 * the caller's request under its URI and queues the URI if it is neither queued nor already
 * tracked, then calls ProcessNextRequest. That method takes the first queued URI and starts an
 * asynchronous WebRequest. When the response or an error arrives, it posts to the dispatcher first
 * stored for that URI, which calls every waiting request's Callback with the body or an empty
 * string. That step then frees the slot and calls ProcessNextRequest again, so the queue keeps
 * draining as downloads finish.
 */
using System;
using System.Windows.Threading;
using System.IO;
using System.Net;
using System.Windows;
using System.Collections.Generic;

namespace BelbeVik.Common
{
    /// <summary>
    /// One caller's interest in a URI; HttpHelper only invokes Callback, and the other members are
    /// carried through unchanged into the result.
    /// </summary>
    public class GetHttpResponseStringRequest
    {
        public Dispatcher Dispatcher { get; set; }
        public ProcessResponseDelegate ProcessResponseCallback { get; set; }
        public GetHttpResponseStringCompletedDelegate Callback { get; set; }
        public string Uri { get; set; }
    }

    /// <summary>
    /// Copies every request member, so each callback gets back its own request data alongside
    /// ResponseString, which is empty when the download failed.
    /// </summary>
    public class GetHttpResponseStringResult : GetHttpResponseStringRequest
    {
        public GetHttpResponseStringResult(GetHttpResponseStringRequest request, string responseString)
        {
            this.Dispatcher = request.Dispatcher;
            this.ProcessResponseCallback = request.ProcessResponseCallback;
            this.Callback = request.Callback;
            this.Uri = request.Uri;
            this.ResponseString = responseString;
        }

        public string ResponseString { get; set; }
    }

    public static class HttpHelper
    {
        /// <summary>
        /// Downloads in flight; ProcessNextRequest starts one only while this is 0 or 1, so it
        /// reaches at most 2.
        /// </summary>
        static int count = 0;

        /// <summary>
        /// Dispatcher that runs the callbacks for each URI; the first one registered is kept, later
        /// callers' dispatchers are ignored, and entries stay after the download completes.
        /// </summary>
        static Dictionary<string, Dispatcher> dispatchers = new Dictionary<string, Dispatcher>();
        /// <summary>
        /// Callers waiting on each URI, from registration until their callbacks have run; a key
        /// here means the URI is queued or in flight.
        /// </summary>
        static Dictionary<string, List<GetHttpResponseStringRequest>> requests = new Dictionary<string, List<GetHttpResponseStringRequest>>();
        /// <summary>
        /// URIs waiting to start, in order, each at most once.
        /// </summary>
        static List<string> requestQueue = new List<string>();
        static bool notifiedUserOfError = false;

        public static void GetHttpResponseString(string uri, GetHttpResponseStringRequest request, Dispatcher dispatcher, bool moveToFront)
        {
            // A URI already queued or in flight is not queued again, and moveToFront does not
            // reorder it; the request only joins its waiter list. With queue [a, b], a new c with
            // moveToFront gives [c, a, b], but a later a with moveToFront leaves [c, a, b].
            if (!requestQueue.Contains(uri) && !requests.ContainsKey(uri))
            {
                if (moveToFront == true)
                {
                    requestQueue.Insert(0, uri);
                }
                else
                {
                    requestQueue.Add(uri);
                }
            }

            if (requests.ContainsKey(uri))
            {
                requests[uri].Add(request);
            }
            else
            {
                requests.Add(uri, new List<GetHttpResponseStringRequest>(new GetHttpResponseStringRequest[] { request }));
            }

            if (!dispatchers.ContainsKey(uri))
            {
                dispatchers.Add(uri, dispatcher);
            }

            // Runs after every registration; with two downloads running it does nothing, and the
            // queue advances when one of them completes.
            ProcessNextRequest();
        }

        private static void ProcessNextRequest()
        {
            if (count <= 1)
            {
                if (requestQueue.Count > 0)
                {
                    // The slot is taken before either failure path, and each path gives it back on
                    // the dispatcher.
                    count++;

                    var url = requestQueue[0];
                    // The uri leaves the queue as it starts; a new request for it while in flight
                    // is not queued again, and its callback fires with the current response.
                    requestQueue.Remove(url);

                    WebRequest request;
                    try
                    {
                        request = HttpWebRequest.Create(url);
                    }
                    catch (System.Exception)
                    {
                        // A uri that cannot be requested releases its waiters with an empty
                        // string, as a failed response does, and frees its slot.
                        dispatchers[url].BeginInvoke(() =>
                        {
                            foreach (GetHttpResponseStringRequest waitingRequest in requests[url])
                            {
                                waitingRequest.Callback(new GetHttpResponseStringResult(waitingRequest, string.Empty));
                            }

                            requests.Remove(url);
                            count--;
                            ProcessNextRequest();
                        });
                        return;
                    }
                    // The URI is passed as the async state and read back as requestUrl; the
                    // callback may run off the UI thread, so waiters are called through the stored
                    // dispatcher.
                    request.BeginGetResponse(new AsyncCallback((result) =>
                    {
                        string requestUrl = result.AsyncState.ToString();

                        // Stays empty on any failure, so waiters are still called, with an empty
                        // string.
                        string responseString = string.Empty;
                        StreamReader streamReader = null;

                        try
                        {
                            var response = request.EndGetResponse(result);
                            streamReader = new StreamReader(response.GetResponseStream());
                            responseString = streamReader.ReadToEnd();
                        }
                        catch (System.Net.WebException)
                        {
                            // A web failure only sets the flag, once, on the dispatcher; no
                            // message is shown for it.
                            dispatchers[requestUrl].BeginInvoke(() =>
                                {
                                    if (notifiedUserOfError == false)
                                    {
                                        notifiedUserOfError = true;
                                    }
                                });
                        }
                        catch (System.Exception ex)
                        {
                            // Any other failure is shown in a message box, and the waiters are
                            // still released below.
                            dispatchers[requestUrl].BeginInvoke(() =>
                            {
                                MessageBox.Show(ex.ToString());
                            });
                        }
                        finally
                        {
                            // Closing the reader closes the response stream and frees the connection.
                            if (streamReader != null)
                            {
                                streamReader.Close();
                            }
                        }

                        // Waiters are released and the slot freed only while the URI is still
                        // registered.
                        if (requests.ContainsKey(requestUrl))
                        {
                            dispatchers[url].BeginInvoke(() =>
                            {
                                foreach (GetHttpResponseStringRequest waitingRequest in requests[requestUrl])
                                {
                                    waitingRequest.Callback(new GetHttpResponseStringResult(waitingRequest, responseString));
                                }

                                // Freeing the slot and starting the next download on the
                                // dispatcher, after the callbacks, keeps the queue moving one
                                // completion at a time.
                                requests.Remove(requestUrl);
                                requestQueue.Remove(requestUrl);
                                count--;
                                ProcessNextRequest();
                            });
                        }
                    }), url);
                }
            }
        }
    }
}
