/*
 * Hosts items as ManipulationContentControl containers that the user drags, pinches and rotates by
 * touch, and lets the whole control be panned and zoomed while no item is selected.
 * PrepareContainerForItemOverride binds each container's position, scale, rotation and z-order two
 * ways to members of its data item, places new items and wires the container's gesture listener.
 * Item gestures act only on the single selected item and mark themselves Handled. The control's
 * own listener pans Canvas.Left and Canvas.Top and scales its CompositeTransform when nothing is
 * selected. Finished item drags and pinches raise ItemUpdated, and FitToScreen and MoveHere
 * animate the control's pan and scale through one prebuilt storyboard.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using GestureEventArgs = Microsoft.Phone.Controls.GestureEventArgs;

namespace BelbeVik.Common
{
    public class ManipulationItemsControl : ItemsControl
    {
        /// <summary>
        /// The one selected container, or null; item gestures apply only to it, and the control
        /// pans and zooms only while it is null.
        /// </summary>
        ManipulationContentControl selectedItem;

        /// <summary>
        /// Property paths on each data item; a null or empty path leaves that container property
        /// unbound.
        /// </summary>
        public string ZIndexMemberPath { get; set; }
        public string RotationMemberPath { get; set; }
        public string ScaleXMemberPath { get; set; }
        public string ScaleYMemberPath { get; set; }
        public string XMemberPath { get; set; }
        public string YMemberPath { get; set; }

        /// <summary>
        /// Length, in milliseconds, of every key frame in resetPanAndScale.
        /// </summary>
        double resetDuration = 500;
        Storyboard resetPanAndScale;
        DoubleKeyFrame resetXKeyFrame;
        DoubleKeyFrame resetYKeyFrame;
        DoubleKeyFrame resetScaleXKeyFrame;
        DoubleKeyFrame resetScaleYKeyFrame;
        Storyboard panAndScale;
        DoubleKeyFrame xKeyFrame;
        DoubleKeyFrame yKeyFrame;
        DoubleKeyFrame scaleXKeyFrame;
        DoubleKeyFrame scaleYKeyFrame;
        /// <summary>
        /// Baselines captured when a pinch starts: itemStartScale and itemStartAngle for the
        /// selected item, startScale for the control itself.
        /// </summary>
        double itemStartScale = 1;
        double startScale = 1;
        double itemStartAngle;

        /// <summary>
        /// ItemUpdated fires with this control as sender after any item drag or pinch ends;
        /// DeleteItem forwards a container's Delete with that container as sender.
        /// </summary>
        public event EventHandler ItemUpdated;
        public event EventHandler DeleteItem;

        public ManipulationItemsControl()
        {
            DefaultStyleKey = typeof(ManipulationItemsControl);

            // The control's own listener acts on gestures no item has handled: panning, zooming
            // and clearing the selection.
            var gl = GestureService.GetGestureListener(this);
            gl.PinchStarted += ManipulationItemsControl_PinchStarted;
            gl.PinchDelta += ManipulationItemsControl_PinchDelta;

            gl.DragDelta += ManipulationItemsControl_DragDelta;
            gl.GestureBegin += ManipulationItemsControl_GestureBegin;

            // A centre origin makes pinch zoom scale the control about its middle; the storyboard
            // below targets this transform instance, so replacing RenderTransform later would
            // leave the animation on the old one.
            RenderTransform = new CompositeTransform();
            RenderTransformOrigin = new Point(0.5, 0.5);

            // The four key frames get their Value from FitToScreen or MoveHere just before Begin;
            // only the target values change between runs.
            resetPanAndScale = new Storyboard();

            var x = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTarget(x, this);
            Storyboard.SetTargetProperty(x, new PropertyPath("(Canvas.Left)"));
            resetXKeyFrame = new EasingDoubleKeyFrame()
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(resetDuration)),
                EasingFunction = new QuadraticEase()
                {
                    EasingMode = EasingMode.EaseOut
                },
            };
            x.KeyFrames.Add(resetXKeyFrame);
            resetPanAndScale.Children.Add(x);

            var y = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTarget(y, this);
            Storyboard.SetTargetProperty(y, new PropertyPath("(Canvas.Top)"));
            resetYKeyFrame = new EasingDoubleKeyFrame()
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(resetDuration)),
                EasingFunction = new QuadraticEase()
                {
                    EasingMode = EasingMode.EaseOut
                },
            };
            y.KeyFrames.Add(resetYKeyFrame);
            resetPanAndScale.Children.Add(y);

            var scaleX = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTarget(scaleX, RenderTransform);
            Storyboard.SetTargetProperty(scaleX, new PropertyPath("ScaleX"));
            resetScaleXKeyFrame = new EasingDoubleKeyFrame()
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(resetDuration)),
                EasingFunction = new QuadraticEase()
                {
                    EasingMode = EasingMode.EaseOut
                },
            };
            scaleX.KeyFrames.Add(resetScaleXKeyFrame);
            resetPanAndScale.Children.Add(scaleX);

            var scaleY = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTarget(scaleY, RenderTransform);
            Storyboard.SetTargetProperty(scaleY, new PropertyPath("ScaleY"));
            resetScaleYKeyFrame = new EasingDoubleKeyFrame()
            {
                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(resetDuration)),
                EasingFunction = new QuadraticEase()
                {
                    EasingMode = EasingMode.EaseOut
                },
            };
            scaleY.KeyFrames.Add(resetScaleYKeyFrame);
            resetPanAndScale.Children.Add(scaleY);
        }

        /// <summary>
        /// Items that already are ManipulationContentControl serve as their own containers; all
        /// others are wrapped in a new one.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ManipulationContentControl;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ManipulationContentControl();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            if (element is ManipulationContentControl)
            {
                var manipulationContentControl = element as ManipulationContentControl;

                if (!string.IsNullOrEmpty(ZIndexMemberPath))
                {
                    // Two-way with the item as Source, so values that gestures write to the
                    // container flow back into the data item.
                    var zIndexBinding = new Binding(ZIndexMemberPath) { Mode = BindingMode.TwoWay, Source = item };
                    manipulationContentControl.SetBinding(ManipulationContentControl.ZIndexProperty, zIndexBinding);
                }

                if (!string.IsNullOrEmpty(RotationMemberPath))
                {
                    var rotationBinding = new Binding(RotationMemberPath) { Mode = BindingMode.TwoWay, Source = item };
                    manipulationContentControl.SetBinding(ManipulationContentControl.RotationProperty, rotationBinding);
                }
                if (!string.IsNullOrEmpty(ScaleXMemberPath))
                {
                    var scaleXBinding = new Binding(ScaleXMemberPath) { Mode = BindingMode.TwoWay, Source = item };
                    manipulationContentControl.SetBinding(ManipulationContentControl.ScaleXProperty, scaleXBinding);
                }
                if (!string.IsNullOrEmpty(ScaleYMemberPath))
                {
                    var scaleYBinding = new Binding(ScaleYMemberPath) { Mode = BindingMode.TwoWay, Source = item };
                    manipulationContentControl.SetBinding(ManipulationContentControl.ScaleYProperty, scaleYBinding);
                }
                if (!string.IsNullOrEmpty(XMemberPath))
                {
                    var xBinding = new Binding(XMemberPath) { Mode = BindingMode.TwoWay, Source = item };
                    manipulationContentControl.SetBinding(ManipulationContentControl.XProperty, xBinding);
                }
                if (!string.IsNullOrEmpty(YMemberPath))
                {
                    var yBinding = new Binding(YMemberPath) { Mode = BindingMode.TwoWay, Source = item };
                    manipulationContentControl.SetBinding(ManipulationContentControl.YProperty, yBinding);
                }

                manipulationContentControl.IsSelectedChanged += manipulationContentControl_IsSelectedChanged;
                manipulationContentControl.Delete += manipulationContentControl_Delete;
                // Every container is fixed at 400 wide.
                manipulationContentControl.Width = 400;

                // zIndex is static, so the counter is shared by all instances. A container with
                // ZIndex 0 gets the next counter value; one loaded higher pushes the counter past
                // it, so loading 80 while the counter is 50 moves it to 81 and later items stack
                // above.
                if (manipulationContentControl.ZIndex == 0)
                {
                    manipulationContentControl.ZIndex = zIndex++;
                }
                else if (manipulationContentControl.ZIndex > zIndex)
                {
                    zIndex = manipulationContentControl.ZIndex + 1;
                }

                // X and Y both at -1 mean no position yet, and the item is placed at 20,20; a -1
                // in only one of them is kept.
                if (manipulationContentControl.X == -1 && manipulationContentControl.Y == -1)
                {
                    manipulationContentControl.X = 20;
                    manipulationContentControl.Y = 20;
                }

                // Handlers on each container's own listener move, scale and rotate the selected
                // item and bring a touched item to the front.
                var gl = GestureService.GetGestureListener(manipulationContentControl);
                gl.PinchStarted += ManipulationContentControl_PinchStarted;
                gl.PinchDelta += ManipulationContentControl_PinchDelta;
                gl.PinchCompleted += gl_PinchCompleted;

                gl.DragDelta += ManipulationContentControl_DragDelta;
                gl.DragCompleted += gl_DragCompleted;
                gl.Tap += gl_Tap;
                gl.GestureBegin += gl_GestureBegin;

                // Set after IsSelectedChanged is subscribed, so the change goes through the
                // single-selection handler.
                manipulationContentControl.IsSelected = true;
            }
        }

        private void gl_Tap(object sender, GestureEventArgs e)
        {
        }

        /// <summary>
        /// Raised for every container's drag end, selected or not, with the control rather than the
        /// item as sender.
        /// </summary>
        private void gl_DragCompleted(object sender, DragCompletedGestureEventArgs e)
        {
            if (ItemUpdated != null)
            {
                ItemUpdated(this, EventArgs.Empty);
            }
        }

        private void gl_PinchCompleted(object sender, PinchGestureEventArgs e)
        {
            if (ItemUpdated != null)
            {
                ItemUpdated(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Forwards the container's Delete with the container as sender, so handlers receive the
        /// item's container.
        /// </summary>
        private void manipulationContentControl_Delete(object sender, EventArgs e)
        {
            if (DeleteItem != null)
            {
                DeleteItem(sender, e);
            }
        }

        /// <summary>
        /// Any selection change first deselects the current item, so at most one stays selected;
        /// the sender then becomes the selection only if it is now selected.
        /// </summary>
        void manipulationContentControl_IsSelectedChanged(object sender, EventArgs e)
        {
            var mc = sender as ManipulationContentControl;

            if (selectedItem != null)
            {
                this.selectedItem.IsSelected = false;
                this.selectedItem = null;
            }

            if (mc.IsSelected)
            {
                this.selectedItem = mc;
            }
        }

        /// <summary>
        /// The first handler to see a gesture on a container brings it to the front with the next
        /// counter value and marks it Handled, so the control's GestureBegin, which checks Handled,
        /// leaves the selection alone.
        /// </summary>
        void gl_GestureBegin(object sender, GestureEventArgs e)
        {
            if (e.Handled == false)
            {
                (sender as ManipulationContentControl).ZIndex = zIndex++;
                e.Handled = true;
            }
        }

        void ManipulationContentControl_PinchStarted(object sender, PinchStartedGestureEventArgs e)
        {
            if (e.Handled == false)
            {
                // Only the selected item is pinched; an unselected item leaves the event unhandled
                // for the control, which zooms only when nothing is selected.
                if (sender == selectedItem)
                {
                    var transform = (sender as UIElement).RenderTransform as CompositeTransform;
                    // ScaleX alone is kept as the baseline, and PinchDelta writes it to both axes,
                    // so the item scales uniformly.
                    itemStartScale = transform.ScaleX;
                    itemStartAngle = transform.Rotation;
                    e.Handled = true;
                }
            }
        }

        void ManipulationContentControl_DragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            if (e.Handled == false)
            {
                if (sender == selectedItem)
                {
                    // Finger movement is divided by this control's scale so the item tracks the
                    // finger on a zoomed canvas: at scale 0.5 a 10 pixel drag moves it 20 units.
                    // The result goes to X and Y, and through them to the data item when bound.
                    selectedItem.X = System.Windows.Controls.Canvas.GetLeft(sender as UIElement) + e.HorizontalChange * (1 / (RenderTransform as CompositeTransform).ScaleX);
                    selectedItem.Y = System.Windows.Controls.Canvas.GetTop(sender as UIElement) + e.VerticalChange * (1 / (RenderTransform as CompositeTransform).ScaleY);
                    e.Handled = true;
                }
            }
        }

        void ManipulationContentControl_PinchDelta(object sender, PinchGestureEventArgs e)
        {
            if (e.Handled == false)
            {
                if (sender == selectedItem)
                {
                    // The formula reduces to baseline times DistanceRatio: a baseline of 1.5 with
                    // fingers twice as far apart gives 3. Item scale has no limit, unlike the
                    // control's zoom.
                    selectedItem.ScaleX = itemStartScale + (e.DistanceRatio - 1) * itemStartScale;
                    selectedItem.ScaleY = itemStartScale + (e.DistanceRatio - 1) * itemStartScale;
                    // TotalAngleDelta is measured from the pinch start, so it is added to the
                    // captured angle rather than accumulated.
                    selectedItem.Rotation = itemStartAngle + e.TotalAngleDelta;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// A gesture no item handled, such as one starting on empty space, deselects the current
        /// item; the selectedItem field itself is cleared by the IsSelectedChanged handler.
        /// </summary>
        void ManipulationItemsControl_GestureBegin(object sender, GestureEventArgs e)
        {
            if (e.Handled == false)
            {
                if (selectedItem != null)
                {
                    selectedItem.IsSelected = false;
                }
            }
        }

        void ManipulationItemsControl_PinchStarted(object sender, PinchStartedGestureEventArgs e)
        {
            if (e.Handled == false)
            {
                if (selectedItem == null)
                {
                    // Baseline for the zoom in PinchDelta, with ScaleX standing for both axes.
                    startScale = (RenderTransform as CompositeTransform).ScaleX;
                    e.Handled = true;
                }
            }
        }

        void ManipulationItemsControl_DragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            if (e.Handled == false)
            {
                if (selectedItem == null)
                {
                    // Pans by the raw finger movement, because Canvas.Left and Canvas.Top place
                    // the control in its parent and are not affected by its own render scale.
                    System.Windows.Controls.Canvas.SetLeft(this, System.Windows.Controls.Canvas.GetLeft(this) + e.HorizontalChange);
                    System.Windows.Controls.Canvas.SetTop(this, System.Windows.Controls.Canvas.GetTop(this) + e.VerticalChange);
                    e.Handled = true;
                }
            }
        }

        void ManipulationItemsControl_PinchDelta(object sender, PinchGestureEventArgs e)
        {
            if (e.Handled == false)
            {
                if (selectedItem == null)
                {
                    var transform = RenderTransform as CompositeTransform;
                    var scaleDelta = startScale + (e.DistanceRatio - 1) * startScale;
                    // Zoom is clamped to 0.25 through 2: a baseline of 1.5 with a ratio of 2 gives
                    // 3, which is held at 2.
                    transform.ScaleX = transform.ScaleY = Math.Min(2, Math.Max(0.25, scaleDelta));
                    e.Handled = true;
                }
            }
        }

        public ManipulationContentControl SelectedItem
        {
            get
            {
                return selectedItem;
            }
        }

        /// <summary>
        /// Deselects the current item so none is selected during export.
        /// </summary>
        public void PrepareForExport()
        {
            if (selectedItem != null)
            {
                this.selectedItem.IsSelected = false;
            }
        }

        public void FitToScreen(double width, double height, bool animate)
        {
            // The offsets below assume scaling about the centre. They subtract half the size
            // difference because a centre origin keeps the unscaled box's centre in place, so
            // centring that box on the screen also centres the scaled canvas.
            RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
            // With animate, the storyboard moves from the current pan and scale to the fitted ones
            // over 500 ms; otherwise the same values are set at once.
            if (animate == true)
            {
                if (width < height)
                {
                    // In portrait the width limits the fit: the 1280x1024 canvas scales by
                    // width/1280 and is centred both ways around the middle origin. For example,
                    // with a 480x800 screen the scale is 0.375, so Left is -400 and Top is -112.
                    resetXKeyFrame.Value = -((1280 - width) / 2);
                    resetYKeyFrame.Value = -((1024 - height) / 2);
                    resetScaleXKeyFrame.Value = width / 1280;
                    resetScaleYKeyFrame.Value = width / 1280;
                }
                else
                {
                    // In landscape the height limits the fit: the scale is height/1024 and the
                    // canvas is centred the same way. For example, with an 800x480 screen the scale
                    // is 0.46875, so Left is -240 and Top is -272.
                    resetXKeyFrame.Value = -((1280 - width) / 2);
                    resetYKeyFrame.Value = -((1024 - height) / 2);
                    resetScaleXKeyFrame.Value = height / 1024;
                    resetScaleYKeyFrame.Value = height / 1024;
                }
                resetPanAndScale.Begin();
            }
            else
            {
                // The same fit applied immediately; the storyboard's key frame values are left as
                // they were.
                if (width < height)
                {
                    var transform = RenderTransform as CompositeTransform;
                    transform.ScaleX = transform.ScaleY = width / 1280;
                    System.Windows.Controls.Canvas.SetLeft(this, -((1280 - width) / 2));
                    System.Windows.Controls.Canvas.SetTop(this, -((1024 - height) / 2));
                }
                else
                {
                    var transform = RenderTransform as CompositeTransform;
                    transform.ScaleX = transform.ScaleY = height / 1024;
                    System.Windows.Controls.Canvas.SetLeft(this, -((1280 - width) / 2));
                    System.Windows.Controls.Canvas.SetTop(this, -((1024 - height) / 2));
                }
            }
        }

        /// <summary>
        /// Animates Canvas.Left and Canvas.Top to the negated x and y and each scale to its
        /// reciprocal: arguments 100, 50, 2, 2 give Left -100, Top -50 and a scale of 0.5.
        /// </summary>
        public void MoveHere(double x, double y, double scaleX, double scaleY)
        {
            resetXKeyFrame.Value = -x;
            resetYKeyFrame.Value = -y;
            resetScaleXKeyFrame.Value = 1 / scaleX;
            resetScaleYKeyFrame.Value = 1 / scaleY;
            resetPanAndScale.Begin();
        }

        /// <summary>
        /// Starting value of the shared z-order counter that containers loaded with ZIndex 0 draw
        /// from.
        /// </summary>
        static int zIndex = 50;
    }
}
