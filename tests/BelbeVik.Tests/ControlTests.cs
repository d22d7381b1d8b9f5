/*
 * These tests check the library's controls on their own, with no app page: the manipulation board,
 * the flicking pager, the reorderable list, the transition slideshow, the image and content
 * display controls, and the input controls. Each test makes the controls in code, with XAML
 * templates where one is needed, shows them on a new device and drives them with taps, drags and
 * manipulations. Before it asserts, it calls RunUntilIdle or RunUntil so that queued layout,
 * bindings and timers have run. The nested Thing class is the data item bound through member paths
 * or bindings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BelbeVik.Common;
using StandIn;
using Xunit;

namespace BelbeVik.Tests
{
    public class ControlTests
    {
        /// <summary>
        /// A data item as a program using the library would have one.
        /// </summary>
        public class Thing : INotifyPropertyChanged
        {
            /// <summary>
            /// Scales start at 1, so an item with no scale set is drawn at natural size.
            /// </summary>
            private double x, y, scaleX = 1, scaleY = 1, rotation;
            private int zIndex;
            private string text;

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Each setter raises PropertyChanged even when the value does not change. Bindings
            /// therefore hear every write.
            /// </summary>
            public double X { get { return x; } set { x = value; Changed("X"); } }
            public double Y { get { return y; } set { y = value; Changed("Y"); } }
            public double ScaleX { get { return scaleX; } set { scaleX = value; Changed("ScaleX"); } }
            public double ScaleY { get { return scaleY; } set { scaleY = value; Changed("ScaleY"); } }
            public double Rotation { get { return rotation; } set { rotation = value; Changed("Rotation"); } }
            public int ZIndex { get { return zIndex; } set { zIndex = value; Changed("ZIndex"); } }
            public string Text { get { return text; } set { text = value; Changed("Text"); } }

            private void Changed(string name)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(name));
                }
            }
        }

        /// <summary>
        /// A template (or other object) from XAML, with the presentation and library namespaces.
        /// </summary>
        private static T Xaml<T>(string root, string content)
        {
            // The content is wrapped in a root element that sets the presentation namespace as
            // default and maps prefix c to the library's namespace. The result is then cast to T,
            // so a root of another type throws.
            return (T)XamlReader.Load("<" + root + " xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\""
                + " xmlns:c=\"clr-namespace:BelbeVik.Common;assembly=BelbeVik.Common\">" + content + "</" + root + ">");
        }

        [Fact]
        public void L13_ManipulationItemsControl_BindsContainers_PlacesNewItems_FitsMovesAndDeletes()
        {
            Session.NewDevice();
            var first = new Thing { X = 100, Y = 50, ScaleX = 1.5, ScaleY = 1.5, Rotation = 10 };
            var items = new ObservableCollection<Thing> { first };
            var board = new ManipulationItemsControl
            {
                Width = 1280,
                Height = 1024,
                ItemsPanel = Xaml<ItemsPanelTemplate>("ItemsPanelTemplate", "<Canvas />"),
                XMemberPath = "X",
                YMemberPath = "Y",
                ScaleXMemberPath = "ScaleX",
                ScaleYMemberPath = "ScaleY",
                RotationMemberPath = "Rotation",
                ZIndexMemberPath = "ZIndex",
            };
            // ItemsSource is set after the member paths. The board is then shown inside a Canvas
            // because it places itself with Canvas.Left and Canvas.Top.
            board.ItemsSource = items;
            var canvas = new Canvas();
            canvas.Children.Add(board);
            Device.Show(canvas, 480, 800);

            var firstContainer = Session.Descendants<ManipulationContentControl>(board).Single();
            var firstTransform = (CompositeTransform)firstContainer.RenderTransform;
            var slot = LayoutInformation.GetLayoutSlot(firstContainer);
            // X and Y place the layout slot, and the container's own width is 400. Scale and
            // rotation go only into the render transform and do not change the slot.
            Assert.Equal(new[] { 100.0, 50, 400 }, new[] { slot.X, slot.Y, slot.Width });
            Assert.Equal(1.5, firstTransform.ScaleX);
            Assert.Equal(1.5, firstTransform.ScaleY);
            Assert.Equal(10.0, firstTransform.Rotation);

            // Both ways: the item moves its container, the container writes back to its item.
            first.X = 300;
            first.Rotation = 45;
            firstContainer.ScaleX = 2;
            firstContainer.Y = 70;
            // Changes on the item reach the container only after RunUntilIdle.
            Device.RunUntilIdle();
            Assert.Equal(300.0, LayoutInformation.GetLayoutSlot(firstContainer).X);
            Assert.Equal(45.0, firstTransform.Rotation);
            Assert.Equal(2.0, first.ScaleX);
            Assert.Equal(70.0, first.Y);

            // An item without a place lands at (20, 20), above the others.
            var second = new Thing { X = -1, Y = -1 };
            items.Add(second);
            Device.RunUntilIdle();
            var secondContainer = Session.Descendants<ManipulationContentControl>(board).Single(c => c.Content == second);
            Assert.Equal(20.0, second.X);
            Assert.Equal(20.0, second.Y);
            Assert.Equal(new Point(20, 20), new Point(Canvas.GetLeft(secondContainer), Canvas.GetTop(secondContainer)));
            // The placed item's ZIndex is written back to the item and mirrored on its container
            // with Canvas.ZIndex.
            Assert.True(second.ZIndex > first.ZIndex);
            Assert.Equal(second.ZIndex, Canvas.GetZIndex(secondContainer));
            Assert.Equal(first.ZIndex, Canvas.GetZIndex(firstContainer));

            var boardTransform = (CompositeTransform)board.RenderTransform;
            board.FitToScreen(480, 800, false);
            // With 480 by 800, the scale is the smaller of 480 / 1280 = 0.375 and 800 / 1024. Left
            // is (480 - 1280) / 2 = -400 and top is (800 - 1024) / 2 = -112.
            Assert.Equal(new[] { 0.375, 0.375, -400, -112 }, new[] { boardTransform.ScaleX, boardTransform.ScaleY, Canvas.GetLeft(board), Canvas.GetTop(board) });
            board.FitToScreen(800, 480, true);
            Device.RunUntilIdle();
            // With 800 by 480, the height limits: 480 / 1024 = 0.46875. Left is (800 - 1280) / 2 =
            // -240 and top is (480 - 1024) / 2 = -272.
            Assert.Equal(new[] { 0.46875, 0.46875, -240, -272 }, new[] { boardTransform.ScaleX, boardTransform.ScaleY, Canvas.GetLeft(board), Canvas.GetTop(board) });
            board.MoveHere(100, 200, 2, 4);
            Device.RunUntilIdle();
            // The assertion expects scales 0.5 and 0.25, the reciprocals of the last two
            // arguments, and a position of the first two arguments negated.
            Assert.Equal(new[] { 0.5, 0.25, -100, -200 }, new[] { boardTransform.ScaleX, boardTransform.ScaleY, Canvas.GetLeft(board), Canvas.GetTop(board) });

            object deleted = null;
            // DeleteItem passes the data item as the sender, not the container.
            board.DeleteItem += (sender, e) => deleted = sender;
            Device.Tap(Session.Descendants<Button>(secondContainer).Single(b => b.Name == "DeleteButton"));
            Assert.Same(second, deleted);
        }

        [Fact]
        public void L14_FlickingItemsControl_PagesByDragAndFlick_WrapsOnlyWithThreeOrMore()
        {
            Session.NewDevice();
            var flicking = new FlickingItemsControl { ItemsSource = new[] { "a", "b", "c" } };
            Device.Show(flicking, 480, 800);
            // Formats "index previous current next", with "-" for a missing neighbour. For
            // example, "0 cab" means index 0 with c before a and b after it.
            Func<string> page = () => string.Format("{0} {1}{2}{3}", flicking.SelectedIndex, flicking.PreviousItem ?? "-", flicking.CurrentItem ?? "-", flicking.NextItem ?? "-");
            // A completed inertial manipulation from the centre with a 40-pixel move in the
            // velocity's direction. A positive velocity moves right, towards the previous item.
            Action<double> flick = velocity => Device.Manipulate(flicking, new Point(240, 400), new Point(Math.Sign(velocity) * 40, 0), new Point(velocity, 0), true);
            Assert.Equal("0 cab", page());

            // A 300-pixel drag left goes to the next page. The 100-pixel drag right that follows
            // does not move back.
            Device.Drag(flicking, -300, 0);
            Assert.Equal("1 abc", page());
            Device.Drag(flicking, 100, 0);
            Assert.Equal("1 abc", page());
            flick(2000);
            Assert.Equal("0 cab", page());
            // From index 0, a rightward flick wraps to the last item, index 2.
            flick(2000);
            Assert.Equal("2 bca", page());
            flick(-2000);
            Assert.Equal("0 cab", page());
            // Once the flick has settled, the scroll position is back at 0.
            Assert.Equal(0.0, flicking.ScrollPosition);
            // A short, slow leftward flick snaps back.
            flick(-100);
            Assert.Equal("0 cab", page());

            flicking.ItemsSource = new[] { "x", "y" };
            Device.RunUntilIdle();
            // With two items there is no wrapping: at index 0 the previous item is "-".
            Assert.Equal("0 -xy", page());
            flick(2000);
            // A rightward flick on the first of two items stays put.
            Assert.Equal("0 -xy", page());
            flick(-100);
            Assert.Equal("0 -xy", page());
            Device.Drag(flicking, -300, 0);
            Assert.Equal("1 xy-", page());
            flick(-2000);
            // A leftward flick on the last of two items stays put.
            Assert.Equal("1 xy-", page());
            flick(2000);
            Assert.Equal("0 -xy", page());
        }

        [Fact]
        public void L15_ReoderableItemsControl_DragPastNeighbourSwapsIndices_AndRaisesItemsReordered()
        {
            Session.NewDevice();
            var source = new ObservableCollection<string> { "a", "b", "c" };
            var list = new ReoderableItemsControl
            {
                ItemsPanel = Xaml<ItemsPanelTemplate>("ItemsPanelTemplate", "<c:IndexedStackPanel />"),
                ItemTemplate = Xaml<DataTemplate>("DataTemplate", "<Border Height=\"80\" />"),
                FirstItemMinHeight = 50,
                ItemsSource = source,
            };
            var reordered = new List<string>();
            list.ItemsReordered += (sender, e) => reordered.Add(e.Item1 + "<>" + e.Item2);
            Device.Show(list, 480, 800);
            // ReorderEnabled is set after showing. The test expects every existing container to
            // pick it up.
            list.ReorderEnabled = true;
            var containers = Session.Descendants<ReorderableItem>(list).ToArray();
            Assert.All(containers, c => Assert.True(c.ReorderEnabled));
            Assert.Equal(new[] { 0, 1, 2 }, containers.Select(IndexedStackPanel.GetIndex));

            Device.Drag(containers[0], 0, 70);
            // A 70-pixel drag of an 80-high item does not pass its neighbour, so no swap happens.
            Assert.Empty(reordered);
            Device.Drag(containers[0], 0, 90);
            Assert.Equal(new[] { "a<>b" }, reordered);
            // The 90-pixel drag passes b. The first two indices swap, and ItemsReordered reports
            // the pair.
            Assert.Equal(new[] { 1, 0, 2 }, containers.Select(IndexedStackPanel.GetIndex));
            // The slots follow the new indices at 80 per row. The dragged item's translation is
            // reset to 0.
            Assert.Equal(new[] { 80.0, 0, 160 }, containers.Select(c => LayoutInformation.GetLayoutSlot(c).Y));
            Assert.Equal(0.0, ((CompositeTransform)containers[0].RenderTransform).TranslateY);
            // The minimum height of 50 moves to the container that now holds index 0.
            Assert.Equal(new[] { 0.0, 50, 0 }, containers.Select(c => c.MinHeight));

            // A removed item's container takes no part in later drags.
            source.Remove("c");
            // With c removed, the same 90-pixel drag passes no neighbour and raises nothing.
            Device.Drag(containers[0], 0, 90);
            Assert.Equal(new[] { "a<>b" }, reordered);

            // An item added later is enabled and takes its own place, the ones below move down.
            source.Insert(1, "x");
            var added = Session.Descendants<ReorderableItem>(list).Single(c => (string)c.Content == "x");
            Assert.True(added.ReorderEnabled);
            // Inserting x at index 1 gives b, x, a indices 0, 1 and 2.
            Assert.Equal(new[] { 0, 1, 2 }, new[] { containers[1], added, containers[0] }.Select(IndexedStackPanel.GetIndex));

            // Items that are their own containers are hooked once when prepared again.
            var own = new[] { new ReorderableItem { Height = 80 }, new ReorderableItem { Height = 80 } };
            var ownList = new ReoderableItemsControl { ItemsPanel = list.ItemsPanel, ItemsSource = own, ReorderEnabled = true };
            ownList.ItemsReordered += (sender, e) => reordered.Add("own");
            Device.Show(ownList, 480, 800);
            // Setting a copied list as the source prepares the same item containers again.
            ownList.ItemsSource = own.ToList();
            Device.Drag(own[0], 0, 50);
            // The 50-pixel drag adds no "own" entry. The list still holds only the earlier swap.
            Assert.Equal(new[] { "a<>b" }, reordered);
        }

        [Fact]
        public void L16_TransitionItemsControl_AdvancesOnItsTimerAndWraps_TapsGoForwardAndBack()
        {
            Session.NewDevice();
            var items = new[] { "a", "b", "c" };
            // Only the slideshow has a short interval. The other two wait an hour, so only taps
            // move them.
            var slideshow = new TransitionItemsControl { ItemsSource = items, Interval = TimeSpan.FromMilliseconds(100) };
            var forward = new TransitionItemsControl { ItemsSource = items, Interval = TimeSpan.FromHours(1) };
            var back = new TransitionItemsControl { ItemsSource = items, Interval = TimeSpan.FromHours(1) };
            var panel = new StackPanel();
            panel.Children.Add(slideshow);
            panel.Children.Add(forward);
            panel.Children.Add(back);
            var started = 0;
            slideshow.Started += (sender, e) => started++;
            Device.Show(panel, 480, 800);
            // This timer starts at show time and is used later to get past the 1.5 s quiet period
            // after the last change.
            var watch = Stopwatch.StartNew();

            var shown = new List<object> { slideshow.CurrentItem };
            Assert.True(Device.RunUntil(() =>
            {
                if (slideshow.CurrentItem != shown.Last())
                {
                    shown.Add(slideshow.CurrentItem);
                }
                return shown.Count == 4;
            }, TimeSpan.FromSeconds(2)));
            // With 100 ms steps, three changes within 2 s give a, b, c and then a again, wrapping.
            Assert.Equal(new object[] { "a", "b", "c", "a" }, shown);
            // Started fires once, not once per change.
            Assert.Equal(1, started);

            // A tap within 1.5 s of the last change is ignored.
            Action<TransitionItemsControl, double> tap = (control, x) => Device.Manipulate(control, new Point(x, 1), new Point(0, 0), new Point(0, 0), false);
            tap(forward, 400);
            Assert.Equal("a", forward.CurrentItem);
            // Waits until more than 1.6 s have passed since show time, so the next taps are no
            // longer ignored.
            Device.RunUntil(() => watch.ElapsedMilliseconds > 1600, TimeSpan.FromSeconds(2));
            tap(forward, 400);
            tap(back, 80);
            Assert.Equal("b", forward.CurrentItem);
            // Going back from a wraps round to c.
            Assert.Equal("c", back.CurrentItem);

            // Out of the tree the slideshow pauses; back in, it goes on.
            panel.Children.Remove(slideshow);
            Device.RunUntilIdle();
            object paused = slideshow.CurrentItem;
            // For 300 ms after leaving the tree, the slideshow does not change.
            Assert.False(Device.RunUntil(() => slideshow.CurrentItem != paused, TimeSpan.FromMilliseconds(300)));
            panel.Children.Add(slideshow);
            // Added back to the tree, it changes again within a second.
            Assert.True(Device.RunUntil(() => slideshow.CurrentItem != paused, TimeSpan.FromSeconds(1)));
        }

        [Fact]
        public void L17_DisplayControls_MirrorSize_BrushTheImage_ScaleAndClip()
        {
            Session.NewDevice();
            var animating = new AnimatingContentControl { Width = 300, Height = 200, Content = "x" };
            var centered = new CenteredImage { Width = 100, Height = 100 };
            var first = new BitmapImage();
            centered.ImageSource = first;
            var offset = new OffsetImage { ImageWidth = 200, ImageHeight = 100, ImageScaleX = 1.5, ImageScaleY = 2 };
            var canvas = new Canvas();
            canvas.Children.Add(animating);
            canvas.Children.Add(centered);
            canvas.Children.Add(offset);
            Device.Show(canvas, 480, 800);

            // ControlWidth and ControlHeight mirror the control's size. A later change to Width
            // shows up after layout.
            Assert.Equal(new Size(300, 200), new Size(animating.ControlWidth, animating.ControlHeight));
            animating.Width = 250;
            Device.RunUntilIdle();
            Assert.Equal(250.0, animating.ControlWidth);

            var brush = Assert.IsType<ImageBrush>(centered.Background);
            Assert.Same(first, brush.ImageSource);
            // The image is brushed filling the area without distortion, centred across and aligned
            // to the top.
            Assert.Equal(Stretch.UniformToFill, brush.Stretch);
            Assert.Equal(AlignmentX.Center, brush.AlignmentX);
            Assert.Equal(AlignmentY.Top, brush.AlignmentY);
            var second = new BitmapImage();
            centered.ImageSource = second;
            // Setting a new image source updates the existing brush.
            Assert.Same(second, ((ImageBrush)centered.Background).ImageSource);

            // The desired size is the image size times the scale: 200 × 1.5 by 100 × 2 = 300 by
            // 200. The clip covers the same rectangle.
            Assert.Equal(new Size(300, 200), offset.DesiredSize);
            Assert.Equal(new Rect(0, 0, 300, 200), ((RectangleGeometry)offset.Clip).Rect);
            var root = Session.Descendants<Grid>(offset).Single(g => g.Name == "RootLayout");
            Assert.Equal(1.5, ((CompositeTransform)root.RenderTransform).ScaleX);
            offset.ImageScaleX = 2;
            Device.RunUntilIdle();
            // With ImageScaleX set to 2, the width becomes 400 while the height stays 200.
            Assert.Equal(new Size(400, 200), offset.DesiredSize);
            Assert.Equal(new Rect(0, 0, 400, 200), ((RectangleGeometry)offset.Clip).Rect);
            Assert.Equal(2.0, ((CompositeTransform)root.RenderTransform).ScaleX);

            // Given unbounded width, an image of no set width asks for its content's width.
            var unbounded = new OffsetImage { ImageScaleX = 2 };
            unbounded.Measure(new Size(double.PositiveInfinity, 100));
            // With no width set, the content width of 0 is used, and the height of 100 comes from
            // the measure.
            Assert.Equal(new Size(0, 100), unbounded.DesiredSize);
        }

        [Fact]
        public void L17_OffsetItemsControl_PreparesOnlyItemsInRange()
        {
            Session.NewDevice();
            var control = new OffsetItemsControl { StartIndex = 1, EndIndex = 2, ItemsSource = new[] { "a", "b", "c", "d" } };
            Device.Show(control, 480, 800);
            // Reads each of the four containers' content. A container outside the range has null
            // content.
            Func<OffsetItemsControl, object[]> contents = c => Enumerable.Range(0, 4).Select(i => ((ContentPresenter)c.ItemContainerGenerator.ContainerFromIndex(i)).Content).ToArray();
            Assert.Equal(new object[] { null, "b", "c", null }, contents(control));
            // Only items in the range get a text block.
            Assert.Equal(new[] { "b", "c" }, Session.Descendants<TextBlock>(control).Select(t => t.Text));

            // Without an end index, every item from the start on is prepared.
            var open = new OffsetItemsControl { StartIndex = 2, ItemsSource = new[] { "a", "b", "c", "d" } };
            Device.Show(open, 480, 800);
            Assert.Equal(new object[] { null, null, "c", "d" }, contents(open));
        }

        [Fact]
        public void L17_InputControls_TiltWhilePressed_AndUpdateSourceOnEachChange()
        {
            Session.NewDevice();
            var button = new TiltButton { Width = 200, Height = 100, Content = "tilt" };
            var thing = new Thing { Text = "old" };
            var box = new InstantTextBox();
            box.SetBinding(TextBox.TextProperty, new Binding("Text") { Source = thing, Mode = BindingMode.TwoWay });
            var panel = new StackPanel();
            panel.Children.Add(button);
            panel.Children.Add(box);
            Device.Show(panel, 480, 800);

            var tilts = new List<Point>();
            Action record = () =>
            {
                var projection = (PlaneProjection)button.Projection;
                tilts.Add(new Point(projection.RotationX, projection.RotationY));
            };
            button.ManipulationStarted += (sender, e) => record();
            button.ManipulationDelta += (sender, e) => record();
            // A press at the top-left corner and a large move, with no velocity and no inertia.
            Device.Manipulate(button, new Point(0, 0), new Point(1000, 1000), new Point(0, 0), false);
            // The press tilts the button one way and the move tilts it the other way, at 15
            // degrees each.
            Assert.Equal(new[] { new Point(-15, 15), new Point(15, -15) }, tilts);
            var flat = (PlaneProjection)button.Projection;
            // After the manipulation completes, the projection is flat again.
            Assert.Equal(new[] { 0.0, 0, 0 }, new[] { flat.RotationX, flat.RotationY, flat.GlobalOffsetZ });

            // The source is written on the change itself, while the box still has the focus.
            var atChange = new List<string>();
            box.TextChanged += (sender, e) => atChange.Add(thing.Text);
            Device.Type(box, "hello");
            box.Text = "hello again";
            Assert.Equal(new[] { "hello", "hello again" }, atChange);
            Assert.Equal("hello again", thing.Text);
        }
    }
}
