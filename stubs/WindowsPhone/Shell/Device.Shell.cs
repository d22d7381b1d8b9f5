// Stand-in for the phone itself: the shell's part of the device API (launch, taps, app bar, back key, rotation, reset).
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace StandIn
{
    /// <summary>
    /// The device the app runs on; every call runs the app on the caller's thread until it is idle.
    /// </summary>
    public static partial class Device
    {
        private static PhoneApplicationFrame frame;

        /// <summary>
        /// The frame of the launched app.
        /// </summary>
        public static PhoneApplicationFrame Frame
        {
            get { return Device.frame; }
        }

        /// <summary>
        /// Starts the app as the phone does: Launching, then the first page in the frame the app made.
        /// </summary>
        public static void Launch(Application app, string startPage)
        {
            Device.frame = Device.FindFrame(app);
            Device.Run(delegate
            {
                if (PhoneApplicationService.Current != null)
                {
                    PhoneApplicationService.Current.RaiseLaunching();
                }
                Device.frame.Navigate(new Uri(startPage, UriKind.Relative));
            });
        }

        /// <summary>
        /// Taps the element: the button or list item it is in clicks or is selected.
        /// </summary>
        public static void Tap(UIElement element)
        {
            if (!Device.CanTouch(element))
            {
                return;
            }
            Device.Run(delegate
            {
                Device.TapGesture(element);
                DependencyObject target = element;
                while (target != null && !(target is ButtonBase) && !(target is ListBoxItem))
                {
                    target = VisualTreeHelper.GetParent(target);
                }
                if (target is ButtonBase)
                {
                    ((ButtonBase)target).PerformClick();
                }
                else if (target is ListBoxItem)
                {
                    ((ListBoxItem)target).Select();
                }
            });
        }

        /// <summary>
        /// Taps an application bar button or menu item.
        /// </summary>
        public static void Click(object appBarItem)
        {
            ApplicationBarMenuItem item = appBarItem as ApplicationBarMenuItem;
            if (item == null)
            {
                throw new ArgumentException("Not an application bar button or menu item.", "appBarItem");
            }
            Device.Run(item.PerformClick);
        }

        /// <summary>
        /// Presses the back key: the page may cancel it; else the frame goes back, or the app closes on its first page.
        /// </summary>
        public static void Back()
        {
            Device.Run(delegate
            {
                CancelEventArgs args = new CancelEventArgs();
                Device.frame.CurrentPage.RaiseBackKeyPress(args);
                if (args.Cancel)
                {
                    return;
                }
                if (Device.frame.CanGoBack)
                {
                    Device.frame.GoBack();
                }
                else if (PhoneApplicationService.Current != null)
                {
                    PhoneApplicationService.Current.RaiseClosing();
                }
            });
        }

        /// <summary>
        /// Turns the phone; the page turns when it supports the orientation (screen 800x480 on its side).
        /// </summary>
        public static void Rotate(PageOrientation orientation)
        {
            Device.Run(delegate { Device.frame.Turn(orientation); });
        }

        /// <summary>
        /// Forgets the app and what the device recorded, as before a new launch.
        /// </summary>
        public static void Reset()
        {
            Application.Current = null;
            PhoneApplicationService.Current = null;
            Device.frame = null;
            Device.ResetCore();
            Device.ResetServices();
        }

        /// <summary>
        /// The touch part's gesture tap, when there is one.
        /// </summary>
        static partial void TapGesture(UIElement element);

        /// <summary>
        /// Runs the action on the app's UI thread as the phone runs input: an exception goes to the app's UnhandledException.
        /// </summary>
        private static void Run(Action action)
        {
            Dispatcher.Current.BeginInvoke(action);
            Device.RunUntilIdle();
        }

        private static PhoneApplicationFrame FindFrame(Application app)
        {
            foreach (PropertyInfo property in app.GetType().GetProperties())
            {
                if (typeof(PhoneApplicationFrame).IsAssignableFrom(property.PropertyType) && property.GetIndexParameters().Length == 0)
                {
                    PhoneApplicationFrame found = (PhoneApplicationFrame)property.GetValue(app, null);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            throw new InvalidOperationException("The app made no PhoneApplicationFrame.");
        }
    }
}
