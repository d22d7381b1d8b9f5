// Stand-in for the phone itself (the device API for hosts and tests): the services part of
// StandIn.Device, i.e. the device folder, the launched tasks, the photo chooser and the licence.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Threading;
using Microsoft.Phone.Tasks;

namespace StandIn
{
    /// <summary>
    /// The device the app runs on, as hosts and tests drive it.
    /// </summary>
    public static partial class Device
    {
        private static readonly List<object> launchedTasks = new List<object>();
        private static string folder;
        private static PhotoChooserTask waitingChooser;
        private static bool purchased;
        private static bool offline;

        /// <summary>
        /// The device folder holding IsolatedStore/ and MediaLibrary/: the one set here, else the
        /// environment variable PHONE_FOLDER, else ~/.phone-standin.
        /// </summary>
        public static string Folder
        {
            get
            {
                if (folder != null)
                {
                    return folder;
                }

                string variable = Environment.GetEnvironmentVariable("PHONE_FOLDER");
                if (!string.IsNullOrEmpty(variable))
                {
                    return variable;
                }

                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".phone-standin");
            }

            set
            {
                folder = value;
            }
        }

        /// <summary>
        /// Every launcher (EmailComposeTask, WebBrowserTask, MarketplaceDetailTask) shown, in order.
        /// </summary>
        public static List<object> LaunchedTasks
        {
            get
            {
                return launchedTasks;
            }
        }

        /// <summary>
        /// Answers the waiting photo chooser with OK and the photo (rewound when it can seek),
        /// through the dispatcher, and runs until idle.
        /// </summary>
        public static void ChoosePhoto(Stream photo)
        {
            if (photo != null && photo.CanSeek)
            {
                photo.Position = 0;
            }

            Answer(new PhotoResult(TaskResult.OK) { ChosenPhoto = photo });
        }

        /// <summary>
        /// Answers the waiting photo chooser with Cancel, through the dispatcher, and runs until idle.
        /// </summary>
        public static void CancelChooser()
        {
            Answer(new PhotoResult(TaskResult.Cancel));
        }

        /// <summary>
        /// For tests alone: from now on LicenseInformation.IsTrial() answers false.
        /// </summary>
        public static void PurchaseForTest()
        {
            purchased = true;
        }

        internal static bool Purchased
        {
            get
            {
                return purchased;
            }
        }

        /// <summary>
        /// Whether the phone has a network connection (false as in airplane mode); true until set.
        /// </summary>
        public static bool NetworkAvailable
        {
            get
            {
                return !offline;
            }

            set
            {
                offline = !value;
            }
        }

        /// <summary>
        /// Clears what the services recorded: launched tasks, the waiting chooser, the purchase, the
        /// network state.
        /// </summary>
        internal static void ResetServices()
        {
            launchedTasks.Clear();
            waitingChooser = null;
            purchased = false;
            offline = false;
        }

        internal static void WaitForPhoto(PhotoChooserTask chooser)
        {
            waitingChooser = chooser;
        }

        internal static void RecordLaunch(object task, string line)
        {
            launchedTasks.Add(task);
            Console.WriteLine(line);
        }

        private static void Answer(PhotoResult result)
        {
            PhotoChooserTask chooser = waitingChooser;
            if (chooser == null)
            {
                throw new InvalidOperationException("No photo chooser is waiting.");
            }

            waitingChooser = null;
            Dispatcher.Current.BeginInvoke(delegate
            {
                chooser.RaiseCompleted(result);
            });
            RunUntilIdle();
        }
    }
}
