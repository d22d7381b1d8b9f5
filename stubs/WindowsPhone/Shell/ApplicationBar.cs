// Stand-in for Windows Phone: Microsoft.Phone.Shell.ApplicationBar and its buttons and menu items.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Markup;

namespace Microsoft.Phone.Shell
{
    /// <summary>
    /// A page's application bar.
    /// </summary>
    public interface IApplicationBar
    {
        /// <summary>
        /// Whether the bar is shown.
        /// </summary>
        bool IsVisible { get; set; }

        /// <summary>
        /// Whether the menu opens.
        /// </summary>
        bool IsMenuEnabled { get; set; }

        /// <summary>
        /// The icon buttons.
        /// </summary>
        IList Buttons { get; }

        /// <summary>
        /// The menu items.
        /// </summary>
        IList MenuItems { get; }
    }

    /// <summary>
    /// The bar at the bottom of a page: icon buttons and a menu.
    /// </summary>
    [ContentProperty("Buttons")]
    public class ApplicationBar : IApplicationBar
    {
        /// <summary>
        /// A visible, empty bar.
        /// </summary>
        public ApplicationBar()
        {
            this.IsVisible = true;
            this.IsMenuEnabled = true;
            this.Buttons = new List<object>();
            this.MenuItems = new List<object>();
        }

        /// <summary>
        /// Whether the bar is shown.
        /// </summary>
        public bool IsVisible { get; set; }

        /// <summary>
        /// Whether the menu opens.
        /// </summary>
        public bool IsMenuEnabled { get; set; }

        /// <summary>
        /// The icon buttons (ApplicationBarIconButton).
        /// </summary>
        public IList Buttons { get; private set; }

        /// <summary>
        /// The menu items (ApplicationBarMenuItem).
        /// </summary>
        public IList MenuItems { get; private set; }
    }

    /// <summary>
    /// An item of the application bar's menu.
    /// </summary>
    public class ApplicationBarMenuItem
    {
        /// <summary>
        /// An enabled item.
        /// </summary>
        public ApplicationBarMenuItem()
        {
            this.IsEnabled = true;
        }

        /// <summary>
        /// Raised when the item is tapped.
        /// </summary>
        public event EventHandler Click;

        /// <summary>
        /// The item's text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Whether the item can be tapped.
        /// </summary>
        public bool IsEnabled { get; set; }

        internal void PerformClick()
        {
            if (this.IsEnabled && this.Click != null)
            {
                this.Click(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// An icon button of the application bar.
    /// </summary>
    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        /// <summary>
        /// The icon's image.
        /// </summary>
        public Uri IconUri { get; set; }
    }
}
