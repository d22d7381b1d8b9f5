using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using BelbeVik.Common;
using Microsoft.Phone.Tasks;
using System.Text;

namespace BelbeVik.Collage
{
    public partial class App : Application
    {
        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Show graphics profiling information while debugging.
            if (Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;
            }

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            // Ensure that the device does not lock while the app is in use.
            PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;

            //Marketplace initialization
            MarketplaceHelper.Instance.Initialize();
        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            // Without a debugger attached, a failed navigation is silently ignored here.
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // The raw exception text is shown first, then the user is asked whether to mail it;
            // both dialogs appear on every unhandled exception.
            MessageBox.Show(e.ExceptionObject.ToString());
            // MessageBox.Show blocks until the user answers, so the email choice is made before
            // the exception is marked handled.
            MessageBoxResult result = MessageBox.Show("An unexpected error occurred.\r\n\r\nPlease click 'OK' to send details of the error to the Collage team by email, or 'Cancel' to return to Collage.",
           "Collage Error", MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                //Send email
                var emailTask = new EmailComposeTask();
                emailTask.To = "support@apps.example";
                emailTask.Subject = "Collage Error";
                StringBuilder builder = new StringBuilder();
                builder.AppendLine(e.ExceptionObject.ToString());
                // The trial flag goes into the report because export behaves differently in trial
                // mode.
                builder.AppendLine(string.Format("Trial: {0}", MarketplaceHelper.Instance.IsTrial));
                emailTask.Body = builder.ToString();
                emailTask.Show();
            }
            // Marking the exception handled keeps the app running instead of letting the runtime
            // terminate it.
            e.Handled = true;
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            // Guards against building a second frame if initialization runs again.
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            // RootVisual is only set once the first navigation completes, so the splash screen
            // stays up until there is a page to draw.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}
