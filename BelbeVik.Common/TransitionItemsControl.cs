/*
 * Runs a slideshow over Items by moving CurrentItem forward on a DispatcherTimer. Loading the
 * control shows the first item at once if any exist. Otherwise a later collection change starts
 * the timer, and its tick shows the first item after the initial StartDelay. Every move, whether
 * by timer or by touch, stops and restarts the timer and stamps lastJump. A touch on the right
 * half steps forward and one on the left half steps back, provided the last move was more than 1.5
 * seconds ago. Unloaded stops the timer and Loaded resumes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Windows.Threading;

namespace BelbeVik.Common
{
    public class TransitionItemsControl : ItemsControl
    {
        #region Dependency Properties

        public static readonly DependencyProperty TickProperty = DependencyProperty.Register("Tick", typeof(int), typeof(TransitionItemsControl), new PropertyMetadata(0));
        /// <summary>
        /// Interval defaults to 7 s and StartDelay to 3 s. Both change callbacks write directly
        /// into the shared timer.
        /// </summary>
        public static readonly DependencyProperty IntervalProperty = DependencyProperty.Register("Interval", typeof(TimeSpan), typeof(TransitionItemsControl), new PropertyMetadata(TimeSpan.FromSeconds(7), new PropertyChangedCallback(Interval_Changed)));
        public static readonly DependencyProperty StartDelayProperty = DependencyProperty.Register("StartDelay", typeof(TimeSpan), typeof(TransitionItemsControl), new PropertyMetadata(TimeSpan.FromSeconds(3), new PropertyChangedCallback(StartDelay_Changed)));
        public static readonly DependencyProperty CurrentItemProperty = DependencyProperty.Register("CurrentItem", typeof(object), typeof(TransitionItemsControl), new PropertyMetadata(null));

        public int Tick
        {
            get { return (int)GetValue(TickProperty); }
            set { SetValue(TickProperty, value); }
        }

        #endregion

        /// <summary>
        /// The time of the last move, by timer or by touch. Touches within 1.5 s of it are ignored.
        /// </summary>
        DateTime lastJump = DateTime.Now;
        DispatcherTimer timer;
        public TransitionItemsControl()
        {
            DefaultStyleKey = typeof(TransitionItemsControl);
            timer = new DispatcherTimer();
            // The timer starts with StartDelay. The first Next or Previous that shows an item
            // switches it to Interval.
            timer.Interval = StartDelay;
            timer.Tick += new System.EventHandler(timer_Tick);
            Loaded += new RoutedEventHandler(TransitionItemsControl_Loaded);
            Unloaded += new RoutedEventHandler(TransitionItemsControl_Unloaded);
        }

        void TransitionItemsControl_Loaded(object sender, RoutedEventArgs e)
        {
            // With items already present, the first one is shown immediately. With none, the timer
            // is stopped until OnItemsChanged starts it.
            Next();
        }

        /// <summary>
        /// The slideshow pauses while the control is out of the tree; Loaded starts it again.
        /// </summary>
        void TransitionItemsControl_Unloaded(object sender, RoutedEventArgs e)
        {
            timer.Stop();
        }

        void timer_Tick(object sender, System.EventArgs e)
        {
            Next();
        }

        /// <summary>
        /// Raised whenever an item is shown while CurrentItem was null, which includes the very
        /// first one.
        /// </summary>
        public event EventHandler Started;
        private void Previous()
        {
            if (Items.Count > 0)
            {
                lastJump = DateTime.Now;
                // Stopping and then restarting after the move gives the new item a full Interval.
                timer.Stop();
                if (CurrentItem == null)
                {
                    // first start, or no items.
                    if (Started != null)
                    {
                        Started(this, EventArgs.Empty);
                    }
                    timer.Interval = Interval;
                    CurrentItem = Items[0];
                }
                else
                {
                    // find previous item, loop back around at start.
                    int index = Items.IndexOf(CurrentItem);
                    // From index 0 this gives -1, which wraps to the last item. A CurrentItem no
                    // longer in Items gives IndexOf -1, and (-2) % n is also negative (for n of 2
                    // or more), so it lands on the last item too.
                    index = (index - 1) % Items.Count;
                    if (index < 0)
                    {
                        index = Items.Count - 1;
                    }
                    CurrentItem = Items[index];
                }
                timer.Start();
            }
            else
            {
                timer.Stop();
            }

        }
        private void Next()
        {
            if (Items.Count > 0)
            {
                lastJump = DateTime.Now;
                timer.Stop();
                if (CurrentItem == null)
                {
                    // first start, or no items.
                    if (Started != null)
                    {
                        Started(this, EventArgs.Empty);
                    }
                    timer.Interval = Interval;
                    CurrentItem = Items[0];
                }
                else
                {
                    // find next item, loop back around at end.
                    int index = Items.IndexOf(CurrentItem);
                    // With 4 items, index 3 goes to 0. A current item no longer in Items gives -1
                    // + 1 = 0, the first item.
                    index = (index + 1) % Items.Count;
                    CurrentItem = Items[index];
                }
                timer.Start();
            }
            else
            {
                // With no items, the slideshow halts until the collection changes again.
                timer.Stop();
            }

        }

        protected override void OnManipulationStarted(System.Windows.Input.ManipulationStartedEventArgs e)
        {
            base.OnManipulationStarted(e);
            if (!e.Handled)
            {
                
                // one and a half seconds
                if ((DateTime.Now - lastJump).TotalMilliseconds > 1500)
                {
                    // On a 480-wide control, a touch at X 300 steps forward and one at X 100 steps
                    // back. A touch made 1 s after the last move does nothing.
                    if (e.ManipulationOrigin.X > ActualWidth / 2)
                    {
                        Next();
                    }
                    else
                    {
                        Previous();
                    }
                }

            }
        }
        #region Interval DP

        /// <summary>
        /// Gets or sets the amount of time the current item will be displayed.
        /// Defaults to seven seconds.
        /// </summary>
        public TimeSpan Interval
        {
            get { return (TimeSpan)GetValue(IntervalProperty); }
            set { SetValue(IntervalProperty, value); }
        }

        private static void Interval_Changed(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            TransitionItemsControl control = obj as TransitionItemsControl;
            // Applied at once, even while the timer is still waiting out the start delay.
            control.timer.Interval = (TimeSpan)args.NewValue;
        }

        #endregion

        public TimeSpan StartDelay
        {
            get { return (TimeSpan)GetValue(StartDelayProperty); }
            set { SetValue(StartDelayProperty, value); }
        }

        private static void StartDelay_Changed(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            TransitionItemsControl control = obj as TransitionItemsControl;
            // Only the wait before the first item uses it.
            if (control.CurrentItem == null)
            {
                // A change made after the first item is shown leaves the running Interval in
                // place.
                control.timer.Interval = (TimeSpan)args.NewValue;
            }
        }

        public object CurrentItem
        {
            get { return GetValue(CurrentItemProperty); }
            set { SetValue(CurrentItemProperty, value); }
        }

        protected override void  OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            // Any collection change starts the timer with its current interval. If no item is
            // shown yet, the tick then shows the first one.
            timer.Start();
        }

        /// <summary>
        /// The empty body leaves item containers without the base preparation.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
        }
    }
}
