/*
 * Provides an ItemsControl whose ReorderableItem containers can be dragged up and down to trade
 * places while ReorderEnabled is true. Each prepared container gets an IndexedStackPanel index, a
 * zero CompositeTransform and three manipulation handlers, and stays in the containers list until
 * it is cleared. During a drag, the vertical movement is summed. Once that sum passes the
 * neighbour's height, the two panel indexes are swapped, the neighbour is animated back from an
 * offset, and ItemsReordered reports both data items. The Items collection itself is left
 * unchanged here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace BelbeVik.Common
{
    public class ReoderableItemsControl : ItemsControl
    {
        //One ContainerManipulationStarted event handler for each container,
        // fire them only if ReorderEnabled
        private List<ReorderableItem> containers = new List<ReorderableItem>();

        public ReoderableItemsControl()
        {
            // Looks up the default style keyed on this type rather than on ItemsControl.
            DefaultStyleKey = typeof(ReoderableItemsControl);
        }

        public static readonly DependencyProperty FirstItemBottomMarginProperty =
            DependencyProperty.Register("FirstItemBottomMargin"
            , typeof(double)
            , typeof(ReoderableItemsControl)
            , new PropertyMetadata(0.0));

        public double FirstItemBottomMargin
        {
            get { return (double)GetValue(FirstItemBottomMarginProperty); }
            set { SetValue(FirstItemBottomMarginProperty, value); }
        }

        /// <summary>
        /// The minimum height given to the container in the first slot; it moves to the other
        /// container when a swap involves index 0.
        /// </summary>
        public static readonly DependencyProperty FirstItemMinHeightProperty =
            DependencyProperty.Register("FirstItemMinHeight"
            , typeof(double)
            , typeof(ReoderableItemsControl)
            , new PropertyMetadata(0.0));

        public double FirstItemMinHeight
        {
            get { return (double)GetValue(FirstItemMinHeightProperty); }
            set { SetValue(FirstItemMinHeightProperty, value); }
        }

        public static readonly DependencyProperty ReorderEnabledProperty =
            DependencyProperty.Register("ReorderEnabled"
            , typeof(bool)
            , typeof(ReoderableItemsControl)
            , new PropertyMetadata(false, new PropertyChangedCallback(ReorderEnabled_Changed))
            );

        public bool ReorderEnabled
        {
            get { return (bool)GetValue(ReorderEnabledProperty); }
            set { SetValue(ReorderEnabledProperty, value); }
        }

        /// <summary>
        /// Sends the new value to every listed container before raising the event, so handlers find
        /// the containers already updated.
        /// </summary>
        private static void ReorderEnabled_Changed(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var control = obj as ReoderableItemsControl;
            control.UpdateContainerStates();
            control.RaiseReorderEnabledChanged();
        }

        public event EventHandler ReorderEnabledChanged;
        private void RaiseReorderEnabledChanged()
        {
            if (ReorderEnabledChanged != null)
            {
                ReorderEnabledChanged(this, EventArgs.Empty);
            }
        }

        private void UpdateContainerStates()
        {
            foreach (var item in containers)
            {
                item.ReorderEnabled = this.ReorderEnabled;
            }
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var container = element as ReorderableItem;
            if (container != null)
            {
                // The panel index starts equal to the item's position and is swapped during drags,
                // so it can differ from Items order afterwards. Containers at or below that place
                // move down one, so no two share an index.
                int index = this.Items.IndexOf(item);
                // With containers at indexes 0, 1 and 2 and a new item at position 1, the old 1
                // and 2 become 2 and 3 and the new container takes 1.
                foreach (var other in containers)
                {
                    if (IndexedStackPanel.GetIndex(other) >= index)
                    {
                        IndexedStackPanel.SetIndex(other, IndexedStackPanel.GetIndex(other) + 1);
                    }
                }
                IndexedStackPanel.SetIndex(container, index);
                container.ReorderEnabled = this.ReorderEnabled;
                container.ManipulationStarted += container_ManipulationStarted;
                container.ManipulationDelta += container_ManipulationDelta;
                container.ManipulationCompleted += container_ManipulationCompleted;

                // A new zero transform drops any drag offset a reused container still had.
                container.RenderTransform = new CompositeTransform()
                {
                    TranslateY = 0
                };

                //First container should always have a min height
                if (this.Items.IndexOf(item) == 0)
                {
                    // This test uses the Items position, not the panel index, and the two can
                    // differ once drags have swapped indexes.
                    container.MinHeight = this.FirstItemMinHeight;
                }

                // Each prepared container is listed until it is cleared.
                containers.Add(container);
            }
        }

        /// <summary>
        /// A container whose item left is unhooked and unlisted, so it takes no part in drags and
        /// is hooked only once when prepared again.
        /// </summary>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);
            var container = element as ReorderableItem;
            if (container != null)
            {
                container.ManipulationStarted -= container_ManipulationStarted;
                container.ManipulationDelta -= container_ManipulationDelta;
                container.ManipulationCompleted -= container_ManipulationCompleted;
                containers.Remove(container);
            }
        }

        public event EventHandler<ItemsReorderedEventArgs> ItemsReordered;
        /// <summary>
        /// Generated containers are always ReorderableItem, so the as casts in prepare and clear
        /// succeed for them.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ReorderableItem();
        }

        /// <summary>
        /// An item that is already a ReorderableItem serves as its own container and is hooked the
        /// same way.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ReorderableItem;
        }

        /// <summary>
        /// Vertical movement summed since the drag started or since the last swap; one field is
        /// shared by all containers and is reset at both points.
        /// </summary>
        double swapDelta = 0;
        void container_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            if (ReorderEnabled)
            {
                //Reset swap delta
                swapDelta = 0;

                //Bring container to front
                var container = sender as UIElement;
                // Raising the ZIndex to the item count draws the dragged container over its
                // neighbours while it moves.
                Canvas.SetZIndex(container, this.Items.Count);
            }
        }

        void container_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            if (ReorderEnabled)
            {
                // The sum is compared below with the neighbour's height, so slow, small moves
                // still add up to a swap.
                swapDelta += e.DeltaManipulation.Translation.Y;

                //Order couple of things
                var orderedContainers = containers.OrderBy(container => IndexedStackPanel.GetIndex(container)).ToList();
                ReorderableItem container = sender as ReorderableItem;

                //Compute the max translate delta
                double topDeltaMax = 0;
                // The negated sum of the heights above is the farthest the container may move up;
                // two 80-pixel items above give -160, which clamps the translation applied at the
                // end.
                for (int i = 0; i < orderedContainers.IndexOf(container); i++)
                {
                    topDeltaMax -= orderedContainers[i].DesiredSize.Height;
                }

                double bottomDeltaMax = 0;
                // The sum of the heights below is the farthest it may move down; the translation
                // is clamped between these two bounds.
                for (int i = orderedContainers.IndexOf(container) + 1; i < orderedContainers.Count; i++)
                {
                    bottomDeltaMax += orderedContainers[i].DesiredSize.Height;
                }

                //If we should swap, do it
                ReorderableItem swapContainer = null;
                double swapContainerOffset = 0;
                // A swap happens only once the movement passes the whole height of the neighbour
                // in the drag direction; moving down 90 past an 80-high neighbour swaps, while 70
                // does not.
                if (swapDelta > 0 && orderedContainers.Last() != container)
                {
                    if (swapDelta > orderedContainers[orderedContainers.IndexOf(container) + 1].DesiredSize.Height)
                    {
                        swapContainer = orderedContainers[orderedContainers.IndexOf(container) + 1];
                        // The neighbour moves up into the dragged container's slot, so it starts
                        // offset down by its own height.
                        swapContainerOffset = orderedContainers[orderedContainers.IndexOf(container) + 1].DesiredSize.Height;
                    }
                }
                else if (swapDelta < 0 && orderedContainers.First() != container)
                {
                    if (Math.Abs(swapDelta) > orderedContainers[orderedContainers.IndexOf(container) - 1].DesiredSize.Height)
                    {
                        swapContainer = orderedContainers[orderedContainers.IndexOf(container) - 1];
                        // Moving up, the neighbour starts offset up by its own height, hence the
                        // negative value.
                        swapContainerOffset = orderedContainers[orderedContainers.IndexOf(container) - 1].DesiredSize.Height * -1;
                    }
                }

                if (swapContainer != null)
                {
                    //Swap
                    var originalIndex = IndexedStackPanel.GetIndex(swapContainer);
                    IndexedStackPanel.SetIndex(swapContainer, IndexedStackPanel.GetIndex(container));
                    IndexedStackPanel.SetIndex(container, originalIndex);

                    // When either container takes index 0, the minimum height moves with the
                    // first slot.
                    if (originalIndex == 0)
                    {
                        swapContainer.MinHeight = 0;
                        container.MinHeight = this.FirstItemMinHeight;
                    }
                    else if (IndexedStackPanel.GetIndex(swapContainer) == 0)
                    {
                        container.MinHeight = 0;
                        swapContainer.MinHeight = this.FirstItemMinHeight;
                    }

                    //Animate the swap container
                    swapDelta = 0;

                    // The neighbour starts at its offset and eases back to 0 over 300 ms, so it
                    // slides from where it was drawn into its new slot.
                    DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames();
                    EasingDoubleKeyFrame f0KeyFrame = new EasingDoubleKeyFrame()
                    {
                        KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(0)),
                        Value = swapContainerOffset,
                    };


                    EasingDoubleKeyFrame f1KeyFrame = new EasingDoubleKeyFrame()
                    {
                        KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(300)),
                        Value = 0,
                        EasingFunction = new QuadraticEase()
                        {
                            EasingMode = EasingMode.EaseOut
                        }
                    };

                    animation.KeyFrames.Add(f0KeyFrame);
                    animation.KeyFrames.Add(f1KeyFrame);

                    // The swap container's RenderTransform is a CompositeTransform set in
                    // preparation or after a drag, which is why TranslateY is the target path.
                    Storyboard.SetTarget(animation, swapContainer.RenderTransform);
                    Storyboard.SetTargetProperty(animation, new PropertyPath("TranslateY"));

                    Storyboard storyboard = new Storyboard();
                    storyboard.Children.Add(animation);
                    storyboard.Begin();

                    //Raise event last
                    if (ItemsReordered != null)
                    {
                        // Item1 is the dragged container's data and Item2 the neighbour's. Because
                        // swapDelta is now 0, the dragged container is then drawn at its new slot
                        // with no offset.
                        ItemsReordered(this, new ItemsReorderedEventArgs()
                        {
                            Item1 = container.DataContext,
                            Item2 = swapContainer.DataContext
                        });
                    }
                }

                //Translate
                container.RenderTransform = new CompositeTransform()
                {
                    TranslateY = Math.Min(Math.Max(swapDelta, topDeltaMax), bottomDeltaMax)
                };
            }
        }

        /// <summary>
        /// Restores the ZIndex to the container's panel index and clears the offset, so the
        /// container rests in the slot its swaps gave it.
        /// </summary>
        void container_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            if (ReorderEnabled)
            {
                //Set to original z-index
                var container = sender as UIElement;
                Canvas.SetZIndex(container, IndexedStackPanel.GetIndex(container));

                container.RenderTransform = new CompositeTransform()
                {
                    TranslateY = 0
                };
            }
        }
    }
}
