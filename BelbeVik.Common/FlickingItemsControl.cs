/*
 * Pages through Items one full item width at a time by following horizontal drags and flicks. Only
 * three items are exposed at once: PreviousItem, CurrentItem and NextItem, placed at -width, 0 and
 * +width, and ScrollPosition carries the offset of that strip. The manipulation handlers move
 * ScrollPosition while the finger is down. On release they pick a target index and an end offset,
 * and one storyboard animates ScrollPosition there. When it completes, the offset returns to 0 and
 * SelectedIndex is set, whose change callback wraps the index and reassigns the three items.
 * isAnimating and isManipulating gate the handlers so that a drag cannot begin while a page
 * animation runs.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace BelbeVik.Common
{
    public class FlickingItemsControl : System.Windows.Controls.ItemsControl
    {
        /// <summary>
        /// One storyboard is reused for every release. Its single key frame gets a new Value and
        /// KeyTime before each Begin.
        /// </summary>
        Storyboard panStoryboard;
        EasingDoubleKeyFrame panKeyFrame;
        /// <summary>
        /// True from the start of a page animation until one frame after it completes. While it is
        /// set, every manipulation event is marked handled and ignored.
        /// </summary>
        bool isAnimating = false;
        DoubleAnimationUsingKeyFrames panAnimation;
        /// <summary>
        /// The index to select when the running animation completes. It may be -1 or Items.Count,
        /// which the SelectedIndex callback wraps.
        /// </summary>
        int nextIndex;
        /// <summary>
        /// Set only by a manipulation that started while nothing was animating. Delta and Completed
        /// act only while it is set, and Completed always clears it.
        /// </summary>
        bool isManipulating = false;

        public FlickingItemsControl()
        {
            DefaultStyleKey = typeof(FlickingItemsControl);
            SizeChanged += new SizeChangedEventHandler(FlickingItemsControl_SizeChanged);
            // setup the animation, we animate ScrollPosition to page the control
            panStoryboard = new Storyboard();
            panAnimation = new DoubleAnimationUsingKeyFrames();

            // The animation targets this control's own ScrollPosition dependency property, so the
            // drag handlers and the animation write one shared value.
            Storyboard.SetTarget(panAnimation, this);
            Storyboard.SetTargetProperty(panAnimation, new PropertyPath("ScrollPosition"));

            panKeyFrame = new EasingDoubleKeyFrame();
            // Ease-out makes the slide decelerate as it approaches its end offset.
            panKeyFrame.EasingFunction = new QuadraticEase() { EasingMode = EasingMode.EaseOut };

            panAnimation.KeyFrames.Add(panKeyFrame);
            panStoryboard.Children.Add(panAnimation);
            panStoryboard.Completed += new EventHandler(panStoryboard_Completed);
        }

        void panStoryboard_Completed(object sender, EventArgs e)
        {
            // Stopping releases the animated ScrollPosition, which would otherwise hold its end
            // value over every later local one. It then rests at 0, also when the release snapped
            // back, and setting SelectedIndex runs UpdateSelectedIndex, which reassigns the three
            // items, so the new page is shown at rest.
            panStoryboard.Stop();
            ScrollPosition = 0;
            SelectedIndex = nextIndex;
            // isAnimating is cleared on the next rendered frame rather than here, so a touch
            // arriving before that frame is still rejected.
            CompositionTarget.Rendering += CompositionTarget_Rendering;
        }
        void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            // Unsubscribing first makes this handler run for a single frame only.
            CompositionTarget.Rendering -= CompositionTarget_Rendering;
            isAnimating = false;
        }
        void FlickingItemsControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Each page takes exactly the control's size, so the neighbours sit one full width off
            // either side. A 480-wide control puts PreviousItem at -480 and NextItem at 480, with
            // CurrentItemPosition left at 0.
            ItemWidth = e.NewSize.Width;
            ItemHeight = e.NewSize.Height;
            PreviousItemPosition = -e.NewSize.Width;
            NextItemPosition = e.NewSize.Width;
        }

        #region DependencyProperty Declarations
        public static readonly DependencyProperty ItemWidthProperty = DependencyProperty.Register("ItemWidth", typeof(double), typeof(FlickingItemsControl), new PropertyMetadata(0.0));

        public double ItemWidth
        {
            get { return (double)GetValue(ItemWidthProperty); }
            set
            {
                SetValue(ItemWidthProperty, value);
            }
        }

        public static readonly DependencyProperty ItemHeightProperty = DependencyProperty.Register("ItemHeight", typeof(double), typeof(FlickingItemsControl), new PropertyMetadata(0.0));

        public double ItemHeight
        {
            get { return (double)GetValue(ItemHeightProperty); }
            set
            {
                SetValue(ItemHeightProperty, value);
            }
        }

        public static readonly DependencyProperty PreviousItemProperty = DependencyProperty.Register("PreviousItem", typeof(object), typeof(FlickingItemsControl), new PropertyMetadata(null));

        public object PreviousItem
        {
            get { return GetValue(PreviousItemProperty); }
            set
            {
                SetValue(PreviousItemProperty, value);
            }
        }

        public static readonly DependencyProperty PreviousItemPositionProperty = DependencyProperty.Register("PreviousItemPosition", typeof(object), typeof(FlickingItemsControl), new PropertyMetadata(0.0));

        public object PreviousItemPosition
        {
            get { return GetValue(PreviousItemPositionProperty); }
            set
            {
                SetValue(PreviousItemPositionProperty, value);
            }
        }

        public static readonly DependencyProperty CurrentItemProperty = DependencyProperty.Register("CurrentItem", typeof(object), typeof(FlickingItemsControl), new PropertyMetadata(null));

        public object CurrentItem
        {
            get { return GetValue(CurrentItemProperty); }
            set
            {
                SetValue(CurrentItemProperty, value);
            }
        }
        public static readonly DependencyProperty CurrentItemPositionProperty = DependencyProperty.Register("CurrentItemPosition", typeof(double), typeof(FlickingItemsControl), new PropertyMetadata(0.0));

        public double CurrentItemPosition
        {
            get { return (double)GetValue(CurrentItemPositionProperty); }
            set
            {
                SetValue(CurrentItemPositionProperty, value);
            }
        }

        public static readonly DependencyProperty NextItemProperty = DependencyProperty.Register("NextItem", typeof(object), typeof(FlickingItemsControl), new PropertyMetadata(null));

        public object NextItem
        {
            get { return GetValue(NextItemProperty); }
            set
            {
                SetValue(NextItemProperty, value);
            }
        }

        public static readonly DependencyProperty NextItemPositionProperty = DependencyProperty.Register("NextItemPosition", typeof(double), typeof(FlickingItemsControl), new PropertyMetadata(0.0));

        public double NextItemPosition
        {
            get { return (double)GetValue(NextItemPositionProperty); }
            set
            {
                SetValue(NextItemPositionProperty, value);
            }
        }
        #endregion

        #region Touch Handler Overrides
        protected override void OnManipulationStarted(System.Windows.Input.ManipulationStartedEventArgs e)
        {
            base.OnManipulationStarted(e);
            // A drag is accepted only while no page animation runs. Otherwise the event is marked
            // handled and isManipulating stays false, so the later Delta and Completed calls do
            // nothing.
            if (!isAnimating)
            {
                isManipulating = true;
                return;
            }

            e.Handled = true;
        }

        protected override void OnManipulationDelta(System.Windows.Input.ManipulationDeltaEventArgs e)
        {
            // when we're doing the delta (manipulation in progress), we should not be animating, since we're the thing that would
            // do the animating
            if (!isAnimating && isManipulating)
            {
                // only follow the finger while the accumulated horizontal translation stays within one item width
                if (e.CumulativeManipulation.Translation.X < ItemWidth &&
                    e.CumulativeManipulation.Translation.X > -ItemWidth)
                {
                    base.OnManipulationDelta(e);
                    // if there is only one item, it can only be dragged a little either way, and there's no "rollover"
                    if (Items.Count < 2)
                    {
                        // With one item (or none), the offset is clamped to a third of the width
                        // each way. ItemWidth 480 allows -160 to 160, and the release always
                        // returns it to 0.
                        ScrollPosition = Math.Max(Math.Min(ScrollPosition + e.DeltaManipulation.Translation.X, ItemWidth / 3), -ItemWidth / 3);
                    }
                    else if (Items.Count < 3)
                    {
                        // cannot scroll to previous, so move only back to original position
                        if (SelectedIndex == 0)
                        {
                            // With two items and the first one shown, a rightward drag, which
                            // would reveal a previous item, is capped at +ItemWidth/3. A leftward
                            // drag toward the second item is not capped here.
                            ScrollPosition = Math.Min(ScrollPosition + e.DeltaManipulation.Translation.X, ItemWidth / 3);
                        }
                        // cannot scroll to next, so move only back to original position
                        else if (SelectedIndex == 1)
                        {
                            // With the second of two items shown, a leftward drag is capped at
                            // -ItemWidth/3. A rightward drag back to the first item is free.
                            ScrollPosition = Math.Max(ScrollPosition + e.DeltaManipulation.Translation.X, -ItemWidth / 3);
                        }
                    }
                    else
                    {
                        // normal scroll next/previous
                        ScrollPosition = ScrollPosition + e.DeltaManipulation.Translation.X;

                    }
                }
                else
                {
                    // Once the total drag reaches a full width, the offset stops tracking the
                    // finger and further deltas are swallowed.
                    e.Handled = true;
                }
            }
            else
            {
                e.Handled = true;
            }
        }

        protected override void OnManipulationCompleted(System.Windows.Input.ManipulationCompletedEventArgs e)
        {

            if (!isAnimating && isManipulating)
            {
                base.OnManipulationCompleted(e);

                double duration;

                // With fewer than three items there is no wrap-around, so a move past either end,
                // or any move with a single item, snaps back. With three or more items, both
                // directions are always open.
                if (Items.Count < 3)
                {
                    // cannot scroll to previous from the first item, a single item never moves,
                    // and cannot scroll to next from the second item
                    if ((SelectedIndex == 0 && e.TotalManipulation.Translation.X > 0) ||
                        Items.Count == 1 ||
                        (SelectedIndex == 1 && e.TotalManipulation.Translation.X < 0))
                    {
                        // move back to the current position
                        nextIndex = SelectedIndex;
                        // Snapping back always takes a fixed 500 ms.
                        panKeyFrame.Value = 0;
                        panKeyFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(500));
                    }
                    else
                    {
                        // A release pages forward if the drag went left more than half the control
                        // width, or if it was a leftward flick faster than 1500 (its X velocity is
                        // negative, so below -1500), mirroring the rightward test.
                        if (-e.TotalManipulation.Translation.X > this.ActualWidth / 2 ||
                            (e.TotalManipulation.Translation.X < 0 && e.IsInertial && e.FinalVelocities.LinearVelocity.X < -1500))
                        {
                            nextIndex = SelectedIndex + 1;
                            panKeyFrame.Value = -ItemWidth;
                            duration = 500;
                            if (e.IsInertial)
                            {
                                // total distance from scroll position to below position
                                double totalDistance = -ItemWidth - ScrollPosition;
                                // The duration is the remaining distance divided by the release
                                // velocity, converted to ms and clamped to 250..1500. For example,
                                // ItemWidth 480, ScrollPosition -100 and velocity -300 give -380 /
                                // -300 * 1000 ≈ 1267 ms, while velocity -2000 gives 190, which is
                                // raised to 250. A velocity pointing away from the target gives a
                                // negative value, which also becomes 250.
                                duration = Math.Min(Math.Max((totalDistance / e.FinalVelocities.LinearVelocity.X * 1000), 250), 1500);

                            }
                            panKeyFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(duration));
                        }
                        else if (e.TotalManipulation.Translation.X > this.ActualWidth / 2 ||
                            (e.TotalManipulation.Translation.X > 0 && e.IsInertial && e.FinalVelocities.LinearVelocity.X > 1500))
                        {
                            nextIndex = SelectedIndex - 1;
                            panKeyFrame.Value = ItemWidth;
                            duration = 500;
                            if (e.IsInertial)
                            {
                                // total distance from scroll position to below position
                                double totalDistance = ItemWidth - ScrollPosition;
                                // This mirrors the forward case. From ScrollPosition 100 at
                                // velocity 300, (480 - 100) / 300 * 1000 ≈ 1267 ms.
                                duration = Math.Min(Math.Max((totalDistance / e.FinalVelocities.LinearVelocity.X * 1000), 250), 1500);

                            }
                            panKeyFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(duration));
                        }
                        else
                        {
                            // Here the drag was neither far enough nor fast enough. For example,
                            // on a 480-wide control a 100-pixel drag released at 800 returns to
                            // offset 0.
                            nextIndex = SelectedIndex;
                            panKeyFrame.Value = 0;
                            panKeyFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(500));
                        }
                    }
                }
                else
                {
                    // full speed - do swipes however the user wants them
                    if (-e.TotalManipulation.Translation.X > this.ActualWidth / 2 ||
                        (e.TotalManipulation.Translation.X < 0 && e.IsInertial && e.FinalVelocities.LinearVelocity.X < -1500))
                    {
                        // From the last item, nextIndex becomes Items.Count. The SelectedIndex
                        // callback turns that into 0 once the animation completes.
                        nextIndex = SelectedIndex + 1;
                        panKeyFrame.Value = -ItemWidth;
                        duration = 500;
                        if (e.IsInertial)
                        {
                            // total distance from scroll position to below position
                            double totalDistance = -ItemWidth - ScrollPosition;
                            // This uses the same distance-over-velocity timing and the same
                            // 250..1500 ms clamp as the two-item case.
                            duration = Math.Min(Math.Max((totalDistance / e.FinalVelocities.LinearVelocity.X * 1000), 250), 1500);

                        }
                        panKeyFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(duration));
                    }
                    else if (e.TotalManipulation.Translation.X > this.ActualWidth / 2 ||
                        (e.TotalManipulation.Translation.X > 0 && e.IsInertial && e.FinalVelocities.LinearVelocity.X > 1500))
                    {
                        // From the first item this is -1, which the SelectedIndex callback turns
                        // into the last index.
                        nextIndex = SelectedIndex - 1;
                        panKeyFrame.Value = ItemWidth;
                        duration = 500;
                        if (e.IsInertial)
                        {
                            // total distance from scroll position to below position
                            double totalDistance = ItemWidth - ScrollPosition;
                            duration = Math.Min(Math.Max((totalDistance / e.FinalVelocities.LinearVelocity.X * 1000), 250), 1500);

                        }
                        panKeyFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(duration));
                    }
                    else
                    {
                        nextIndex = SelectedIndex;
                        panKeyFrame.Value = 0;
                        panKeyFrame.KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(500));
                    }
                }

                // after we setup the animation, start the animation
                isAnimating = true;
                // isAnimating is raised before Begin so that touches during the slide are
                // rejected. It is cleared only a frame after Completed.
                panStoryboard.Begin();
            }
            else
            {
                // This is a release of a drag that was refused at its start, or one that arrived
                // while animating.
                e.Handled = true;
            }
            // Cleared on every release, accepted or not, so each drag must be accepted afresh in
            // OnManipulationStarted.
            isManipulating = false;

        }
        #endregion

        /// <summary>
        /// Defaults to 0. Its change callback does the wrapping and refreshes the three exposed
        /// items, so assigning the index is what redraws the pages.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(FlickingItemsControl), new PropertyMetadata(0, new PropertyChangedCallback(SelectedIndex_Changed)));

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set
            {
                SetValue(SelectedIndexProperty, value);
            }
        }

        private static void SelectedIndex_Changed(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var control = obj as FlickingItemsControl;
            // Out-of-range values re-enter this callback. Items.Count wraps to 0, -1 wraps to
            // Items.Count - 1, and the second pass calls UpdateSelectedIndex. With 5 items, 5
            // becomes 0 and -1 becomes 4. With no items, nothing is refreshed.
            if (control.SelectedIndex > control.Items.Count - 1)
            {
                // this sets us back to index 0.
                control.SelectedIndex = 0;
            }
            else if (control.SelectedIndex == -1 && control.Items.Count > 0)
            {
                control.SelectedIndex = control.Items.Count - 1;
            }
            else if (control.Items.Count > 0)
            {
                control.UpdateSelectedIndex();
            }
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            // Any change to the collection returns to the first item. When the index is already 0,
            // setting it would not change the property, so its callback would not run, and the
            // refresh is called directly instead.
            if (SelectedIndex != 0)
            {
                // will call update
                SelectedIndex = 0;
            }
            else
            {
                UpdateSelectedIndex();
            }
        }

        private void UpdateSelectedIndex()
        {
            // This repeats the callback's reset for the direct call from OnItemsChanged. The reset
            // re-enters through the callback, which then refreshes.
            if (SelectedIndex > Items.Count - 1)
            {
                SelectedIndex = 0;
            }
            else
            {

                PreviousItem = null;
                CurrentItem = null;
                NextItem = null;

                // Every refresh shows the current item at rest.
                ScrollPosition = 0;
                if (SelectedIndex > 0)
                {
                    PreviousItem = Items[SelectedIndex - 1];
                }
                else if (SelectedIndex == 0 && Items.Count > 2)
                {
                    // Wrapping happens only with three or more items. With 5 items, index 0 gets
                    // item 4 as its previous one. With 2 items, the first has none.
                    PreviousItem = Items[Items.Count - 1];
                }
                else
                {
                    PreviousItem = null;
                }
                // Only reached with a valid index, because the guard above resets anything past
                // the end.
                CurrentItem = Items[SelectedIndex];

                if (Items.Count > SelectedIndex + 1)
                {
                    NextItem = Items[SelectedIndex + 1];
                }
                else if (SelectedIndex == Items.Count - 1 && Items.Count > 2)
                {
                    // Likewise, the last of 5 items gets item 0 as next, while the second of 2
                    // gets none.
                    NextItem = Items[0];
                }
                else
                {
                    NextItem = null;
                }
            }
        }

        /// <summary>
        /// The offset of the whole three-item strip during a drag or animation. Paging forward ends
        /// at -ItemWidth and paging back at +ItemWidth, before the completion handler resets it to
        /// 0.
        /// </summary>
        public static readonly DependencyProperty ScrollPositionProperty = DependencyProperty.Register("ScrollPosition", typeof(double), typeof(FlickingItemsControl), new PropertyMetadata(0.0));

        public double ScrollPosition
        {
            get { return (double)GetValue(ScrollPositionProperty); }
            set
            {
                SetValue(ScrollPositionProperty, value);
            }
        }

        /// <summary>
        /// The empty body leaves generated item containers without the base ItemsControl
        /// preparation.
        /// </summary>
        protected override void  PrepareContainerForItemOverride(DependencyObject element, object item)
        {
        }
    }
}
