// Stand-in for Silverlight for Windows Phone: System.Windows.Application, its host settings and unhandled exceptions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Interop;
using StandIn;

namespace System.Windows
{
    /// <summary>
    /// The running app: its root visual, resources, lifetime objects and unhandled exception event.
    /// </summary>
    public class Application
    {
        private UIElement rootVisual;

        /// <summary>
        /// Makes the app the current one.
        /// </summary>
        public Application()
        {
            this.Resources = new ResourceDictionary();
            this.ApplicationLifetimeObjects = new List<object>();
            this.Host = new SilverlightHost();
            Application.Current = this;
        }

        /// <summary>
        /// Raised for an exception that nothing caught.
        /// </summary>
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>
        /// The app that was made last.
        /// </summary>
        public static Application Current { get; internal set; }

        /// <summary>
        /// The element the phone shows; setting it makes it the root of the device's layout.
        /// </summary>
        public UIElement RootVisual
        {
            get { return this.rootVisual; }
            set
            {
                this.rootVisual = value;
                VisualRoot.Element = value;
            }
        }

        /// <summary>
        /// The app's resources, searched by {StaticResource} after the elements' own.
        /// </summary>
        public ResourceDictionary Resources { get; set; }

        /// <summary>
        /// The services App.xaml lists, such as the PhoneApplicationService.
        /// </summary>
        public IList ApplicationLifetimeObjects { get; private set; }

        /// <summary>
        /// The plug-in host and its settings.
        /// </summary>
        public SilverlightHost Host { get; private set; }

        /// <summary>
        /// Fills the component from the XAML the uri names (what InitializeComponent calls).
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            System.Windows.Markup.XamlLoader.LoadComponent(component, resourceLocator);
        }

        /// <summary>
        /// Raises UnhandledException on the current app and answers whether a handler handled it.
        /// </summary>
        internal static bool RaiseUnhandledException(Exception e)
        {
            Application application = Application.Current;
            if (application == null || application.UnhandledException == null)
            {
                return false;
            }
            ApplicationUnhandledExceptionEventArgs args = new ApplicationUnhandledExceptionEventArgs(e, false);
            application.UnhandledException(application, args);
            return args.Handled;
        }
    }

    /// <summary>
    /// The exception that nothing caught, and whether a handler dealt with it.
    /// </summary>
    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        /// <summary>
        /// Wraps the exception.
        /// </summary>
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            this.ExceptionObject = ex;
            this.Handled = handled;
        }

        /// <summary>
        /// The exception.
        /// </summary>
        public Exception ExceptionObject { get; set; }

        /// <summary>
        /// True keeps the app running.
        /// </summary>
        public bool Handled { get; set; }
    }
}

namespace System.Windows.Interop
{
    /// <summary>
    /// The plug-in host of the app.
    /// </summary>
    public class SilverlightHost
    {
        internal SilverlightHost()
        {
            this.Settings = new Settings();
        }

        /// <summary>
        /// The host's settings.
        /// </summary>
        public Settings Settings { get; private set; }
    }

    /// <summary>
    /// Host settings; nothing here draws, so they are only kept.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Whether the frame rate counters would be shown.
        /// </summary>
        public bool EnableFrameRateCounter { get; set; }
    }
}
