// Stand-in for Windows Phone: Microsoft.Phone.Shell.PhoneApplicationService, the app's lifetime events.
using System;

namespace Microsoft.Phone.Shell
{
    /// <summary>
    /// Whether the phone may lock or stop the app when it is idle.
    /// </summary>
    public enum IdleDetectionMode
    {
        Disabled
    }

    /// <summary>
    /// The app starts afresh.
    /// </summary>
    public class LaunchingEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The app comes back to the foreground.
    /// </summary>
    public class ActivatedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The app goes to the background.
    /// </summary>
    public class DeactivatedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The app exits (back key past its first page).
    /// </summary>
    public class ClosingEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The app's lifetime events, made by App.xaml among its lifetime objects.
    /// </summary>
    public class PhoneApplicationService
    {
        /// <summary>
        /// Makes the service the current one.
        /// </summary>
        public PhoneApplicationService()
        {
            PhoneApplicationService.Current = this;
        }

        /// <summary>
        /// Raised by the device's Launch.
        /// </summary>
        public event EventHandler<LaunchingEventArgs> Launching;

        /// <summary>
        /// Never raised here: the device does not send the app to the background.
        /// </summary>
        public event EventHandler<ActivatedEventArgs> Activated
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Never raised here: the device does not send the app to the background.
        /// </summary>
        public event EventHandler<DeactivatedEventArgs> Deactivated
        {
            add { }
            remove { }
        }

        /// <summary>
        /// Raised by the device's back key on the first page.
        /// </summary>
        public event EventHandler<ClosingEventArgs> Closing;

        /// <summary>
        /// The service that was made last.
        /// </summary>
        public static PhoneApplicationService Current { get; internal set; }

        /// <summary>
        /// Whether the phone may lock while the app runs; only kept.
        /// </summary>
        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        internal void RaiseLaunching()
        {
            if (this.Launching != null)
            {
                this.Launching(this, new LaunchingEventArgs());
            }
        }

        internal void RaiseClosing()
        {
            if (this.Closing != null)
            {
                this.Closing(this, new ClosingEventArgs());
            }
        }
    }
}
