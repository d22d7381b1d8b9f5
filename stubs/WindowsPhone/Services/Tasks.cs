// Stand-in for Windows Phone: the launchers and choosers of Microsoft.Phone.Tasks. Launchers are
// recorded in Device.LaunchedTasks and print one line; the photo chooser waits for the device.
using System;
using System.IO;
using StandIn;

namespace Microsoft.Phone.Tasks
{
    /// <summary>
    /// How a chooser ended.
    /// </summary>
    public enum TaskResult
    {
        OK,
        Cancel
    }

    /// <summary>
    /// The result of a chooser.
    /// </summary>
    public class TaskEventArgs : EventArgs
    {
        public TaskEventArgs(TaskResult taskResult)
        {
            this.TaskResult = taskResult;
        }

        public TaskResult TaskResult { get; set; }
    }

    /// <summary>
    /// The photo a PhotoChooserTask returns.
    /// </summary>
    public class PhotoResult : TaskEventArgs
    {
        public PhotoResult(TaskResult taskResult)
            : base(taskResult)
        {
        }

        public Stream ChosenPhoto { get; set; }
    }

    /// <summary>
    /// Lets the user pick a photo; the device answers it (Device.ChoosePhoto, Device.CancelChooser).
    /// </summary>
    public class PhotoChooserTask
    {
        public event EventHandler<PhotoResult> Completed;

        public void Show()
        {
            Console.WriteLine("PhotoChooserTask: waiting for a photo");
            Device.WaitForPhoto(this);
        }

        internal void RaiseCompleted(PhotoResult result)
        {
            EventHandler<PhotoResult> handler = this.Completed;
            if (handler != null)
            {
                handler(this, result);
            }
        }
    }

    /// <summary>
    /// Opens an email to send.
    /// </summary>
    public class EmailComposeTask
    {
        public string To { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public void Show()
        {
            Device.RecordLaunch(this, string.Format("EmailComposeTask: to {0}, subject {1}", this.To, this.Subject));
        }
    }

    /// <summary>
    /// Opens the browser at a URL.
    /// </summary>
    public class WebBrowserTask
    {
        public string URL { get; set; }

        public void Show()
        {
            Device.RecordLaunch(this, string.Format("WebBrowserTask: {0}", this.URL));
        }
    }

    /// <summary>
    /// The kinds of marketplace content.
    /// </summary>
    public enum MarketplaceContentType
    {
        Applications = 1
    }

    /// <summary>
    /// Opens the marketplace page of an application (this one when no identifier is given).
    /// </summary>
    public class MarketplaceDetailTask
    {
        public MarketplaceDetailTask()
        {
            this.ContentType = MarketplaceContentType.Applications;
        }

        public MarketplaceContentType ContentType { get; set; }

        public string ContentIdentifier { get; set; }

        public void Show()
        {
            Device.RecordLaunch(this, string.Format("MarketplaceDetailTask: {0} {1}", this.ContentType, this.ContentIdentifier == null ? "(this application)" : this.ContentIdentifier));
        }
    }
}
