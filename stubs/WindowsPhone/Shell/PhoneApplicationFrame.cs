// Stand-in for Windows Phone: Microsoft.Phone.Controls.PhoneApplicationFrame, the app's page navigation.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml.Linq;
using StandIn;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// The app's root: shows one page at a time and keeps the pages navigated through to go back to.
    /// </summary>
    public class PhoneApplicationFrame : ContentControl
    {
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";

        private readonly List<PhoneApplicationPage> pages = new List<PhoneApplicationPage>();

        private readonly NavigationService navigationService;

        /// <summary>
        /// An empty frame, the phone held upright.
        /// </summary>
        public PhoneApplicationFrame()
        {
            this.navigationService = new NavigationService(this);
            this.Orientation = PageOrientation.PortraitUp;
        }

        /// <summary>
        /// Raised when a page has been navigated to, before the page's OnNavigatedTo.
        /// </summary>
        public event NavigatedEventHandler Navigated;

        /// <summary>
        /// Raised when a page cannot be found or made.
        /// </summary>
        public event NavigationFailedEventHandler NavigationFailed;

        /// <summary>
        /// How the phone is held.
        /// </summary>
        public PageOrientation Orientation { get; private set; }

        /// <summary>
        /// Whether there is a page to go back to.
        /// </summary>
        public bool CanGoBack
        {
            get { return this.pages.Count > 1; }
        }

        /// <summary>
        /// The page shown, or null.
        /// </summary>
        internal PhoneApplicationPage CurrentPage
        {
            get { return this.pages.Count == 0 ? null : this.pages[this.pages.Count - 1]; }
        }

        /// <summary>
        /// Navigates to the page the uri names (e.g. /Views/ArtboardView.xaml?id=x) once the current handler is done.
        /// </summary>
        public bool Navigate(Uri source)
        {
            this.Dispatcher.BeginInvoke(new Action(delegate { this.NavigateNow(source); }));
            return true;
        }

        /// <summary>
        /// Goes back to the previous page once the current handler is done.
        /// </summary>
        public void GoBack()
        {
            if (!this.CanGoBack)
            {
                throw new InvalidOperationException("There is no page to go back to.");
            }
            this.Dispatcher.BeginInvoke(new Action(this.GoBackNow));
        }

        /// <summary>
        /// Turns the phone: the page turns with it when it supports the orientation.
        /// </summary>
        internal void Turn(PageOrientation orientation)
        {
            this.Orientation = orientation;
            PhoneApplicationPage page = this.CurrentPage;
            if (page != null && page.Supports(orientation))
            {
                page.Orientation = orientation;
                this.SizeRoot(orientation);
                page.RaiseOrientationChanged(new OrientationChangedEventArgs());
            }
        }

        private void NavigateNow(Uri source)
        {
            string path = source.OriginalString;
            string query = string.Empty;
            int mark = path.IndexOf('?');
            if (mark >= 0)
            {
                query = path.Substring(mark + 1);
                path = path.Substring(0, mark);
            }

            PhoneApplicationPage page;
            try
            {
                page = this.CreatePage(path.TrimStart('/'));
            }
            catch (TargetInvocationException e)
            {
                this.Fail(e.InnerException);
                return;
            }
            catch (Exception e)
            {
                this.Fail(e);
                return;
            }

            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string pair in query.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string name = equals < 0 ? pair : pair.Substring(0, equals);
                string value = equals < 0 ? string.Empty : pair.Substring(equals + 1);
                values[Uri.UnescapeDataString(name)] = Uri.UnescapeDataString(value);
            }
            page.NavigationService = this.navigationService;
            page.NavigationContext = new NavigationContext(values);

            PhoneApplicationPage left = this.CurrentPage;
            this.pages.Add(page);
            this.Show(page, left);
        }

        private void GoBackNow()
        {
            if (!this.CanGoBack)
            {
                throw new InvalidOperationException("There is no page to go back to.");
            }
            PhoneApplicationPage left = this.CurrentPage;
            this.pages.RemoveAt(this.pages.Count - 1);
            this.Show(this.CurrentPage, left);
        }

        /// <summary>
        /// Finds the page's XAML in the app's assembly and makes an instance of its x:Class.
        /// </summary>
        private PhoneApplicationPage CreatePage(string path)
        {
            Assembly assembly = Application.Current.GetType().Assembly;
            XAttribute className = null;
            using (Stream stream = assembly.GetManifestResourceStream(path))
            {
                if (stream == null)
                {
                    throw new InvalidOperationException(string.Format("No XAML was found at the location '/{0}'.", path));
                }
                className = XDocument.Load(stream).Root.Attribute(XName.Get("Class", XamlNamespace));
            }
            Type type = className == null ? null : assembly.GetType(className.Value);
            if (type == null || !typeof(PhoneApplicationPage).IsAssignableFrom(type))
            {
                throw new InvalidOperationException(string.Format("The XAML at '/{0}' has no page class.", path));
            }
            return (PhoneApplicationPage)Activator.CreateInstance(type);
        }

        private void Show(PhoneApplicationPage page, PhoneApplicationPage left)
        {
            NavigationEventArgs args = new NavigationEventArgs();
            if (left != null)
            {
                left.RaiseNavigatedFrom(args);
            }
            page.Orientation = page.Supports(this.Orientation) ? this.Orientation : PageOrientation.PortraitUp;
            this.SizeRoot(page.Orientation);
            this.Content = page;
            if (this.Navigated != null)
            {
                this.Navigated(this, args);
            }
            page.RaiseNavigatedTo(args);
        }

        /// <summary>
        /// The screen is 480x800 upright and 800x480 on its side.
        /// </summary>
        private void SizeRoot(PageOrientation orientation)
        {
            bool landscape = ((int)orientation & (int)PageOrientation.Landscape) != 0;
            VisualRoot.Width = landscape ? 800 : 480;
            VisualRoot.Height = landscape ? 480 : 800;
        }

        /// <summary>
        /// Raises NavigationFailed; unhandled, the exception goes on to the app's UnhandledException as on the phone.
        /// </summary>
        private void Fail(Exception exception)
        {
            NavigationFailedEventArgs args = new NavigationFailedEventArgs();
            if (this.NavigationFailed != null)
            {
                this.NavigationFailed(this, args);
            }
            if (!args.Handled)
            {
                ExceptionDispatchInfo.Capture(exception).Throw();
            }
        }
    }
}
