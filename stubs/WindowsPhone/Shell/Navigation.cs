// Stand-in for Silverlight for Windows Phone: System.Windows.Navigation (the page's view of its frame's navigation).
using System;
using System.Collections.Generic;
using Microsoft.Phone.Controls;

namespace System.Windows.Navigation
{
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
    }

    /// <summary>
    /// A navigation that failed.
    /// </summary>
    public class NavigationFailedEventArgs : EventArgs
    {
        /// <summary>
        /// True keeps the failure from going to the app's UnhandledException.
        /// </summary>
        public bool Handled { get; set; }
    }
}
