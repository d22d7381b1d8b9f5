// Stand-in for Silverlight for Windows Phone: System.Windows.Navigation (the page's view of its frame's navigation).
using System;
using System.Collections.Generic;
using Microsoft.Phone.Controls;

namespace System.Windows.Navigation
{
    /// <summary>
    /// How a navigation came about.
    /// </summary>
    public enum NavigationMode
    {
        New,
        Back,
        Forward,
        Refresh
    }

    /// <summary>
    /// Handles a frame's Navigated event.
    /// </summary>
    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    /// <summary>
    /// Handles a frame's NavigationFailed event.
    /// </summary>
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    /// <summary>
    /// Navigation of the frame that holds a page.
    /// </summary>
    public sealed class NavigationService
    {
        private readonly PhoneApplicationFrame frame;

        internal NavigationService(PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        /// <summary>
        /// Whether there is a page to go back to.
        /// </summary>
        public bool CanGoBack
        {
            get { return this.frame.CanGoBack; }
        }

        /// <summary>
        /// Starts a navigation to the page the uri names; it happens once the current handler is done.
        /// </summary>
        public bool Navigate(Uri source)
        {
            return this.frame.Navigate(source);
        }

        /// <summary>
        /// Goes back to the previous page.
        /// </summary>
        public void GoBack()
        {
            this.frame.GoBack();
        }
    }

    /// <summary>
    /// What the uri of a navigation said.
    /// </summary>
    public sealed class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> queryString)
        {
            this.QueryString = queryString;
        }

        /// <summary>
        /// The query string's values by name, unescaped.
        /// </summary>
        public IDictionary<string, string> QueryString { get; private set; }
    }

    /// <summary>
    /// A navigation that has happened.
    /// </summary>
    public class NavigationEventArgs : EventArgs
    {
        /// <summary>
        /// The page navigated to and its uri.
        /// </summary>
        public NavigationEventArgs(object content, Uri uri)
        {
            this.Content = content;
            this.Uri = uri;
        }

        /// <summary>
        /// The page navigated to.
        /// </summary>
        public object Content { get; private set; }

        /// <summary>
        /// The uri navigated to.
        /// </summary>
        public Uri Uri { get; private set; }

        /// <summary>
        /// New for Navigate, Back for GoBack.
        /// </summary>
        public NavigationMode NavigationMode { get; internal set; }
    }

    /// <summary>
    /// A navigation that failed.
    /// </summary>
    public class NavigationFailedEventArgs : EventArgs
    {
        internal NavigationFailedEventArgs(Uri uri, Exception exception)
        {
            this.Uri = uri;
            this.Exception = exception;
        }

        /// <summary>
        /// The uri that could not be navigated to.
        /// </summary>
        public Uri Uri { get; private set; }

        /// <summary>
        /// Why.
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        /// True keeps the failure from going to the app's UnhandledException.
        /// </summary>
        public bool Handled { get; set; }
    }
}
