/*
 * These tests exercise the artboard page. Each one starts from a new collage opened through the
 * home page, then works on its notes, the board transform, the background picker and the Active
 * file the page keeps saved. NewCollage stores the opened page in a static field, and the Board,
 * Container and Active helpers read from it. Because of that, NewCollage must be the first call in
 * each test.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;
using BelbeVik.Collage;
using BelbeVik.Common;
using Microsoft.Phone.Controls;
using StandIn;
using Xunit;

namespace BelbeVik.Tests
{
    public class BoardTests
    {
        /// <summary>
        /// This field is shared by every test in the class. NewCollage overwrites it, and the
        /// helpers below read it.
        /// </summary>
        private static ArtboardView view;

        private static ArtboardViewModel NewCollage()
        {
            Session.Launch();
            Device.Tap((UIElement)Session.Page<MainPage>().FindName("NewCollageButton"));
            view = Session.Page<ArtboardView>();
            return (ArtboardViewModel)view.ViewModel;
        }

        /// <summary>
        /// Looked up by name on each use, so it always reads the current view.
        /// </summary>
        private static ManipulationItemsControl Board
        {
            get { return (ManipulationItemsControl)view.FindName("Artboard"); }
        }

        /// <summary>
        /// Single throws if no container holds the item, or if more than one does.
        /// </summary>
        private static ManipulationContentControl Container(CollageItem item)
        {
            return Session.Descendants<ManipulationContentControl>(Board).Single(c => c.Content == item);
        }

        private static CompositeTransform Transform(UIElement element)
        {
            return (CompositeTransform)element.RenderTransform;
        }

        /// <summary>
        /// Reads the Active file from the store as XML, so a test can check what the page saved.
        /// </summary>
        private static XElement Active()
        {
            return XElement.Load(Session.StorePath("Collages\\Active"));
        }

        [Fact]
        public void C04_AddNote_AndTypeItsText()
        {
            var collage = NewCollage();
            Session.Menu("add note");
            var note = Assert.IsType<Note>(Assert.Single(collage.Items));

            // Typing into the note's text box must update the note's Text right away, with no
            // extra step.
            Device.Type(Session.Descendants<InstantTextBox>(Container(note)).Single(), "shopping list");

            Assert.Equal("shopping list", note.Text);
        }

        [Fact]
        public void C05_MoveScaleAndRotateItems_AndPanAndZoomTheBoard()
        {
            var collage = NewCollage();
            Session.Menu("add note");
            Session.Menu("add note");
            var first = (Note)collage.Items[0];
            var second = (Note)collage.Items[1];
            // The note added last is selected when it is added.
            Assert.True(Container(second).IsSelected);

            Device.Drag(Container(second), 30, 15);
            Device.Pinch(Container(second), 1.5, 30);
            // The drag happens in screen units on a board scaled 0.375, so 30 and 15 become 80 and
            // 40 on the board. Starting from the new-note place (20, 20), that gives X = 100 and Y
            // = 60.
            Assert.Equal(new[] { 100.0, 60.0, 1.5, 30.0 }, new[] { second.X, second.Y, second.ScaleX, second.Rotation });
            var saved = Active().Descendants("Item").Single(i => (string)i.Attribute("Id") == second.Id);
            // The Active file must already hold the new values, written as attribute strings.
            Assert.Equal(new[] { "100", "60", "1.5", "30" }, new[] { "X", "Y", "ScaleX", "Rotation" }.Select(a => (string)saved.Attribute(a)).ToArray());

            Device.Tap(Container(first));
            Assert.True(Container(first).IsSelected);
            Assert.False(Container(second).IsSelected);
            // A double tap on the selected item clears the board's selection.
            Device.DoubleTap(Container(first));
            Assert.Null(Board.SelectedItem);

            double left = Canvas.GetLeft(Board);
            Device.Drag(Board, 10, 20);
            // Dragging the board moves the board's Canvas position by the drag and leaves the
            // notes' own X unchanged.
            Assert.Equal(left + 10, Canvas.GetLeft(Board));
            Assert.Equal(20.0, first.X);
            Device.Pinch(Board, 10, 0);
            // A pinch of 10 would overshoot, and the zoom stops at 2.0.
            Assert.Equal(2.0, Transform(Board).ScaleX);
            Device.Pinch(Board, 0.01, 0);
            // A pinch of 0.01 stops at the lower limit of 0.25.
            Assert.Equal(0.25, Transform(Board).ScaleX);
        }

        [Fact]
        public void C06_DeleteButton_RemovesTheSelectedItem()
        {
            var collage = NewCollage();
            Session.Menu("add note");
            Session.Menu("add note");
            var second = collage.Items[1];

            // Each container has its own DeleteButton, so tapping it in the second container
            // removes only that item.
            Device.Tap(Session.Descendants<Button>(Container(second)).Single(b => b.Name == "DeleteButton"));

            Assert.DoesNotContain(second, collage.Items);
            Assert.Single(collage.Items);
        }

        [Fact]
        public void C07_PickAColour_AndBackClosesThePicker()
        {
            var collage = NewCollage();
            var popup = (UIElement)view.FindName("BackgroundPopup");
            Session.Menu("change background");
            Assert.Equal(Visibility.Visible, popup.Visibility);
            // While the picker popup is open, the application bar is hidden.
            Assert.False(view.ApplicationBar.IsVisible);

            Device.Tap(Session.Descendants<ListBoxItem>((UIElement)view.FindName("BackgroundsList")).Single(i => ((BackgroundItem)i.Content).Name == "Blue"));
            Assert.Equal("Blue", collage.Background.Name);
            // Choosing a background sets both the view model's name and the colour of the board's
            // brush.
            Assert.Equal(Color.FromArgb(255, 27, 161, 226), ((SolidColorBrush)Board.Background).Color);
            Device.Tap((UIElement)view.FindName("CloseButton"));
            Assert.Equal(Visibility.Collapsed, popup.Visibility);
            // Closing the picker hides the popup, and the chosen name is saved to the Active file.
            Assert.Equal("Blue", (string)Active().Attribute("BackgroundName"));

            Session.Menu("change background");
            // With the picker open, Back closes the picker and the page stays on screen. The bar
            // shows again.
            Device.Back();
            Assert.Same(view, Device.Frame.Content);
            Assert.Equal(Visibility.Collapsed, popup.Visibility);
            Assert.True(view.ApplicationBar.IsVisible);
        }

        [Fact]
        public void C08_FitToScreen_AndRotating_RefitTheBoard()
        {
            NewCollage();
            Device.Pinch(Board, 2, 0);
            // Starting from the fitted scale of 0.375, a pinch of 2 gives 0.75.
            Assert.Equal(0.75, Transform(Board).ScaleX);

            Session.Menu("fit to screen");
            Assert.Equal(480.0 / 1280, Transform(Board).ScaleX, 6);
            // Scaled about its centre, the board is centred by centring its unscaled box.
            Assert.Equal(-(1024 - ((FrameworkElement)view.FindName("RootCanvas")).ActualHeight) / 2, Canvas.GetTop(Board), 6);

            Device.Rotate(PageOrientation.LandscapeLeft);
            // In landscape the height limits the fit: 480 / 1024 = 0.46875.
            Assert.Equal(480.0 / 1024, Transform(Board).ScaleX, 6);
        }
    }
}
