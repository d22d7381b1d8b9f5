// Stand-in for the phone itself (the device API, core part), System.Windows.MessageBox and the root visual the pump lays out.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;

namespace StandIn
{
    /// <summary>
    /// What the phone does for the app: runs its UI thread, shows elements, answers message boxes.
    /// </summary>
    public static partial class Device
    {
        private static readonly List<string> messages = new List<string>();
        private static readonly Queue<MessageBoxResult> answers = new Queue<MessageBoxResult>();

        /// <summary>
        /// Every MessageBox shown: "caption: text", or the text when there is no caption.
        /// </summary>
        public static List<string> Messages
        {
            get { return messages; }
        }

        /// <summary>
        /// The next message box that offers a choice (OKCancel) returns this answer; others return OK.
        /// </summary>
        public static void AnswerNext(MessageBoxResult result)
        {
            answers.Enqueue(result);
        }

        /// <summary>
        /// Runs the UI thread on the calling thread until nothing is queued, no background operation
        /// is running, no layout is due and nothing listens to CompositionTarget.Rendering (at most 10 s).
        /// Timers tick when due but are not waited for.
        /// </summary>
        public static void RunUntilIdle()
        {
            Dispatcher dispatcher = Dispatcher.Current;
            dispatcher.Enter();
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.Elapsed < TimeSpan.FromSeconds(10))
            {
                bool worked = dispatcher.PumpOnce();
                if (dispatcher.IsIdle)
                {
                    return;
                }
                if (!worked)
                {
                    dispatcher.Wait();
                }
            }
            Console.WriteLine("Device: still busy after 10 s");
        }

        /// <summary>
        /// Runs the UI thread until the condition holds (checked between rounds) or the time is up.
        /// </summary>
        public static bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            Dispatcher dispatcher = Dispatcher.Current;
            dispatcher.Enter();
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                if (condition())
                {
                    return true;
                }
                if (watch.Elapsed > timeout)
                {
                    return false;
                }
                if (!dispatcher.PumpOnce())
                {
                    dispatcher.Wait();
                }
            }
        }

        /// <summary>
        /// Hosts an element as the root visual at the given size and runs until idle (laid out, Loaded raised).
        /// </summary>
        public static void Show(UIElement element, double width, double height)
        {
            Dispatcher.Current.Enter();
            VisualRoot.Element = element;
            VisualRoot.Width = width;
            VisualRoot.Height = height;
            RunUntilIdle();
        }

        internal static MessageBoxResult Answer(MessageBoxButton button)
        {
            if (button == MessageBoxButton.OKCancel && answers.Count > 0)
            {
                return answers.Dequeue();
            }
            return MessageBoxResult.OK;
        }

        /// <summary>
        /// Forgets messages, answers, queued work, timers and the root visual (a new launch).
        /// </summary>
        internal static void ResetCore()
        {
            messages.Clear();
            answers.Clear();
            Dispatcher.Current.Reset();
            VisualRoot.Element = null;
            VisualRoot.Width = 480;
            VisualRoot.Height = 800;
        }
    }

    /// <summary>
    /// The element the pump lays out, and its size (the screen: 480x800, 800x480 in landscape).
    /// </summary>
    internal static class VisualRoot
    {
        public static UIElement Element;
        public static double Width = 480;
        public static double Height = 800;
    }
}

namespace System.Windows
{
    /// <summary>
    /// Buttons of a message box.
    /// </summary>
    public enum MessageBoxButton
    {
        OK = 0,
        OKCancel = 1,
    }

    /// <summary>
    /// The answer to a message box.
    /// </summary>
    public enum MessageBoxResult
    {
        OK = 1,
        Cancel = 2,
    }

    /// <summary>
    /// Shows a message: written to the console and recorded for the device, answered by the device.
    /// </summary>
    public sealed class MessageBox
    {
        private MessageBox()
        {
        }

        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, null, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            string message = string.IsNullOrEmpty(caption) ? messageBoxText : string.Format("{0}: {1}", caption, messageBoxText);
            Console.WriteLine(string.Format("MessageBox: {0}", message));
            StandIn.Device.Messages.Add(message);
            return StandIn.Device.Answer(button);
        }
    }
}
