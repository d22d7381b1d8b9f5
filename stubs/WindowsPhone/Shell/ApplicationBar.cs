// Stand-in for Windows Phone: Microsoft.Phone.Shell.ApplicationBar and its buttons and menu items.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Phone.Shell
{
    /// <summary>
    /// The bar at the bottom of a page: icon buttons and a menu.
    /// </summary>
    public class ApplicationBar
    {
        /// <summary>
        /// A visible, empty bar.
        /// </summary>
        public ApplicationBar()
        {
            this.IsVisible = true;
            this.Buttons = new List<object>();
            this.MenuItems = new List<object>();
        }

        /// <summary>
        /// Whether the bar is shown.
        /// </summary>
        public bool IsVisible { get; set; }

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
        /// Raised when the item is tapped.
        /// </summary>
        public event EventHandler Click;

        /// <summary>
        /// The item's text.
        /// </summary>
        public string Text { get; set; }

        internal void PerformClick()
        {
            if (this.Click != null)
            {
                this.Click(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// An icon button of the application bar: text and a click, like a menu item.
    /// </summary>
    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
    }
}
