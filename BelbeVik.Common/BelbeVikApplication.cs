using System.Windows;
using Microsoft.Phone.Controls;

namespace BelbeVik.Common
{
    /// <summary>
    /// Application base that exposes the navigation frame so that code outside pages can navigate
    /// back.
    /// </summary>
    public class BelbeVikApplication : Application
    {
        /// <summary>
        /// The <see cref="PhoneApplicationFrame"/> used for navigation.
        /// </summary>
        private PhoneApplicationFrame navigationFrame;

        /// <summary>
        /// The <see cref="PhoneApplicationFrame"/> used for navigation.
        /// </summary>
        public PhoneApplicationFrame NavigationFrame
        {
            get { return this.navigationFrame; }
            set { this.navigationFrame = value; }
        }

        /// <summary>
        /// Navigates back through the navigation log.
        /// </summary>
        public void NavigateBack()
        {
            // Does nothing before a frame is assigned. GoBack itself still throws when the back
            // stack is empty.
            if (this.NavigationFrame != null)
            {
                this.NavigationFrame.GoBack();
            }
        }
    }
}
