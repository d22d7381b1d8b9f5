// Stand-in for Windows Phone: Microsoft.Phone.Controls.PhoneApplicationPage and page orientation.
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// Orientation of a page; Portrait and Landscape are the masks of their two kinds.
    /// </summary>
    public enum PageOrientation
    {
        Portrait = 1,
        Landscape = 2,
        PortraitUp = 5,
        PortraitDown = 9,
        LandscapeLeft = 18
    }

    /// <summary>
    /// The orientations a page can be turned to.
    /// </summary>
    public enum SupportedPageOrientation
    {
        Portrait = 1,
        PortraitOrLandscape = 3
    }

    /// <summary>
    /// A page was turned.
    /// </summary>
    public class OrientationChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A page of the app, shown by the PhoneApplicationFrame.
    /// </summary>
    public class PhoneApplicationPage : UserControl
    {
        /// <summary>
        /// A portrait page.
        /// </summary>
        public PhoneApplicationPage()
        {
            this.Orientation = PageOrientation.PortraitUp;
            this.SupportedOrientations = SupportedPageOrientation.Portrait;
        }

        /// <summary>
        /// The navigation of the frame showing the page.
        /// </summary>
        public NavigationService NavigationService { get; internal set; }

        /// <summary>
        /// The query string the page was navigated with.
        /// </summary>
        public NavigationContext NavigationContext { get; internal set; }

        /// <summary>
        /// The page's current orientation.
        /// </summary>
        public PageOrientation Orientation { get; set; }

        /// <summary>
        /// The orientations the page turns to.
        /// </summary>
        public SupportedPageOrientation SupportedOrientations { get; set; }

        /// <summary>
        /// The page's application bar, or null.
        /// </summary>
        public ApplicationBar ApplicationBar { get; set; }

        /// <summary>
        /// Called when the page becomes the frame's page.
        /// </summary>
        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        /// <summary>
        /// Called when the frame leaves the page.
        /// </summary>
        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        /// <summary>
        /// Called when the phone turned the page.
        /// </summary>
        protected virtual void OnOrientationChanged(OrientationChangedEventArgs e)
        {
        }

        /// <summary>
        /// Called on the back key; setting Cancel keeps the page.
        /// </summary>
        protected virtual void OnBackKeyPress(CancelEventArgs e)
        {
        }

        internal void RaiseNavigatedTo(NavigationEventArgs e)
        {
            this.OnNavigatedTo(e);
        }

        internal void RaiseNavigatedFrom(NavigationEventArgs e)
        {
            this.OnNavigatedFrom(e);
        }

        internal void RaiseOrientationChanged(OrientationChangedEventArgs e)
        {
            this.OnOrientationChanged(e);
        }

        internal void RaiseBackKeyPress(CancelEventArgs e)
        {
            this.OnBackKeyPress(e);
        }

        /// <summary>
        /// Whether the page turns to the orientation.
        /// </summary>
        internal bool Supports(PageOrientation orientation)
        {
            return ((int)this.SupportedOrientations & (int)orientation & 3) != 0;
        }
    }
}
