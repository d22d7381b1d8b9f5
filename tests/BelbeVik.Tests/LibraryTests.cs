/*
 * Exercises the shared library code one piece at a time: queued isolated-storage requests, the
 * trial flag, cache clearing in the settings view model, property-change events, value converters,
 * the three layout panels, and back navigation. Each test begins with Session.NewDevice or
 * Session.Launch. Asynchronous work is observed only after the device pumps it with
 * Device.RunUntilIdle or Device.RunUntil. Callbacks store their results in locals for the test to
 * assert on. Storage effects are checked through the helpers or by reading the device's folder
 * directly through Session.StorePath.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using BelbeVik.Collage;
using BelbeVik.Common;
using Microsoft.Phone.Controls;
using StandIn;
using Xunit;

namespace BelbeVik.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// Upper bound for every Device.RunUntil call in this class; RunUntil returns false when
        /// its condition is still unmet after five seconds, and the wrapping Assert.True then fails
        /// the test.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

        [Fact]
        public void L01_IsolatedStorageHelper_RunsRequestsForOneFileInCallOrder()
        {
            Session.NewDevice();
            // Cached is created before any request names a file inside it.
            IsolatedStorageHelper.ApplicationStorage.CreateDirectory("Cached");

            // A save, a delete and a save on one path are queued back to back; the later read
            // expecting "last" holds only if they run in the order called.
            IsolatedStorageHelper.SaveFileContentToIsolatedStorage("Cached\\a.txt", "first");
            IsolatedStorageHelper.DeleteFileFromIsolatedStorage("Cached\\a.txt");
            IsolatedStorageHelper.SaveFileContentToIsolatedStorage("Cached\\a.txt", "last");
            string saved = null;
            // The completion callback receives the saved file's name, which is asserted below to
            // equal the path passed in.
            IsolatedStorageHelper.SaveFileStreamToIsolatedStorage("Cached\\b.bin", new MemoryStream(new byte[] { 1, 2, 3 }), name => saved = name);
            // Drains the queued storage work so the reads below see the results of all four
            // requests.
            Device.RunUntilIdle();

            string contents = null;
            Stream stream = null;
            string[] names = null;
            IsolatedStorageHelper.GetFileContentFromIsolatedStorage("Cached\\a.txt", text => contents = text);
            IsolatedStorageHelper.GetFileStreamFromIsolatedStorage("Cached\\b.bin", s => stream = s);
            IsolatedStorageHelper.GetFileNamesFromIsolatedStorage("Cached", list => names = list);
            // All three reads answer through callbacks, so the test waits until every local has
            // been set.
            Assert.True(Device.RunUntil(() => contents != null && stream != null && names != null, Wait));

            Assert.Equal("last", contents);
            Assert.Equal("Cached\\b.bin", saved);
            // The stream handed to the callback belongs to the test, which disposes it after
            // checking that all three bytes arrived.
            using (stream)
            {
                Assert.Equal(3, stream.Length);
            }
            // Names come back without the folder prefix and in no promised order, so they are
            // sorted before comparing.
            Assert.Equal(new[] { "a.txt", "b.bin" }, names.OrderBy(n => n).ToArray());

            IsolatedStorageHelper.DeleteFileFromIsolatedStorage("Cached\\a.txt");
            Device.RunUntilIdle();
            Assert.False(IsolatedStorageHelper.FileExists("Cached\\a.txt"));

            // A save with no stream, or whose stream fails to read, reports no filename, and the
            // next request for the file still runs.
            var failing = new MemoryStream(new byte[] { 1 });
            // A closed MemoryStream throws on any read, which makes this save fail part-way.
            failing.Close();
            var results = new List<string>();
            // Three saves for the same file are queued in a row: one with no stream, one whose
            // read throws, and one good one.
            IsolatedStorageHelper.SaveFileStreamToIsolatedStorage("Cached\\b.bin", null, results.Add);
            IsolatedStorageHelper.SaveFileStreamToIsolatedStorage("Cached\\b.bin", failing, results.Add);
            IsolatedStorageHelper.SaveFileStreamToIsolatedStorage("Cached\\b.bin", new MemoryStream(new byte[] { 4, 5 }), results.Add);
            Assert.True(Device.RunUntil(() => results.Count == 3, Wait));
            // Results arrive in call order: the two failed saves report null, and only the third
            // reports the path.
            Assert.Equal(new[] { null, null, "Cached\\b.bin" }, results);
            // Reads the bytes from the device's folder directly, confirming that the last save
            // replaced the earlier three-byte content.
            Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(Session.StorePath("Cached\\b.bin")));
        }

        [Fact]
        public void L04_MarketplaceHelper_IsTrialOnlyAfterInitialize()
        {
            Session.NewDevice();
            // On a new device IsTrial stays false until Initialize is called.
            Assert.False(MarketplaceHelper.Instance.IsTrial);
            MarketplaceHelper.Instance.Initialize();
            Assert.True(MarketplaceHelper.Instance.IsTrial);
        }

        [Fact]
        public void L05_SettingsViewModel_ClearsCachesAndReportsSpace()
        {
            // NewDevice returns the host folder that backs the device's storage; its drive
            // supplies the free space the test expects.
            string folder = Session.NewDevice();
            var storage = IsolatedStorageHelper.ApplicationStorage;
            storage.CreateDirectory("Cached");
            storage.CreateDirectory("Images");
            storage.CreateDirectory("Collages");
            foreach (var name in new[] { "Cached\\1.txt", "Images\\2.jpg", "Collages\\3" })
            {
                // Empty files are enough, since only their existence is checked.
                storage.OpenFile(name, FileMode.Create).Close();
            }
            var changed = new List<string>();
            SettingsViewModel.Instance.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            // ClearCachedData empties Cached only; the file under Images must still exist until
            // ClearCachedImages runs.
            SettingsViewModel.Instance.ClearCachedData();
            Device.RunUntilIdle();
            Assert.False(storage.FileExists("Cached\\1.txt"));
            Assert.True(storage.FileExists("Images\\2.jpg"));
            SettingsViewModel.Instance.ClearCachedImages();
            Device.RunUntilIdle();

            Assert.False(storage.FileExists("Images\\2.jpg"));
            // Collages survive both clears.
            Assert.True(storage.FileExists("Collages\\3"));
            Assert.Contains("AvailableStorage", changed);
            Assert.Same(SettingsViewModel.Instance, SettingsViewModel.Instance.Current);
            // Expected size in whole megabytes; for example, 52,428,800,000 free bytes / 1024 /
            // 1024 = 50000.
            long megabytes = new DriveInfo(folder).AvailableFreeSpace / 1024 / 1024;
            Assert.Matches("^[0-9]+ MB$", SettingsViewModel.Instance.AvailableStorage);
            // A margin of 100 MB either side allows for free space changing between the view
            // model's reading and the test's.
            Assert.InRange(int.Parse(SettingsViewModel.Instance.AvailableStorage.Split(' ')[0]), megabytes - 100, megabytes + 100);
        }

        [Fact]
        public void L10_ViewModelBase_RaisesEachStateTransitionOnce_AndPageUsesViewModelAsDataContext()
        {
            Session.NewDevice();
            var viewModel = new ViewModelBase();
            var events = new List<string>();
            viewModel.PropertyChanged += (sender, e) => events.Add(e.PropertyName);
            // The handler reads ViewModelState when the event fires, so each entry records the
            // state just set.
            viewModel.ViewModelStateChanged += (sender, e) => events.Add(viewModel.ViewModelState.ToString());
            viewModel.ViewModelState = ViewModelState.Loading;
            // Setting the same state again raises nothing, so the expected list holds one
            // PropertyChanged and one ViewModelStateChanged per real transition, in that order.
            viewModel.ViewModelState = ViewModelState.Loading;
            viewModel.ViewModelState = ViewModelState.Loaded;
            Assert.Equal(new[] { "ViewModelState", "Loading", "ViewModelState", "Loaded" }, events);

            var note = new Note("n");
            var noteEvents = new List<string>();
            note.PropertyChanged += (sender, e) => noteEvents.Add(e.PropertyName);
            // Setting Text raises exactly one PropertyChanged, named "Text".
            note.Text = "hello";
            Assert.Equal(new[] { "Text" }, noteEvents);

            var page = new BelbeVikPage();
            // Assigning ViewModel also sets the page's DataContext, and reassigning it replaces
            // the DataContext.
            page.ViewModel = viewModel;
            Assert.Same(viewModel, page.DataContext);
            var other = new ViewModelBase();
            page.ViewModel = other;
            Assert.Same(other, page.DataContext);
        }

        [Fact]
        public void L11_Converters_TurnValuesIntoDisplayValues()
        {
            var culture = CultureInfo.InvariantCulture;
            var days = new DateTimeToDayStringConverter();
            // Dates one day either side of now, and now itself, become relative day names.
            Assert.Equal("Yesterday", days.Convert(DateTime.Now.AddDays(-1), typeof(string), null, culture));
            Assert.Equal("Today", days.Convert(DateTime.Now, typeof(string), null, culture));
            Assert.Equal("Tomorrow", days.Convert(DateTime.Now.AddDays(1), typeof(string), null, culture));
            // Any other date is formatted as dd-MMM-yyyy, and the expected text is produced with
            // the same pattern.
            Assert.Equal(new DateTime(2020, 3, 5).ToString("dd-MMM-yyyy"), days.Convert(new DateTime(2020, 3, 5), typeof(string), null, culture));
            // Input that is not a DateTime converts to null.
            Assert.Null(days.Convert("not a date", typeof(string), null, culture));

            var brush = (System.Windows.Media.ImageBrush)new ImageSourceToImageBrushConverter().Convert(new System.Windows.Media.Imaging.BitmapImage(), null, null, culture);
            Assert.Equal(System.Windows.Media.Stretch.UniformToFill, brush.Stretch);
            Assert.Equal(System.Windows.Media.AlignmentY.Top, brush.AlignmentY);

            var width = new ItemsGreaterThanToPanoramaItemWidthConverter();
            // The parameter "2" is a threshold: three items exceed it and give the fixed width
            // 845, while two items do not and give NaN, which lets the width size automatically.
            Assert.Equal(845.0, width.Convert(new List<int> { 1, 2, 3 }, null, "2", culture));
            Assert.Equal(double.NaN, width.Convert(new List<int> { 1, 2 }, null, "2", culture));

            var visibility = new ItemsLessThanToVisibilityConverter();
            // Visible while the item count is below the parameter: 1 < 2 gives Visible, and 2 < 2
            // gives Collapsed.
            Assert.Equal(Visibility.Visible, visibility.Convert(new List<int> { 1 }, null, "2", culture));
            Assert.Equal(Visibility.Collapsed, visibility.Convert(new List<int> { 1, 2 }, null, "2", culture));
        }

        [Fact]
        public void L12_Panels_ArrangeTheirChildren()
        {
            Session.NewDevice();
            var grid = new AutoGridPanel();
            for (int i = 0; i < 5; i++)
            {
                grid.Children.Add(new Border());
            }
            // Five children in 400×300 make rows 100 high. The first child spans the full width,
            // child 2 takes the left half of the third row, and child 3 takes the right half of
            // the second row.
            Device.Show(grid, 400, 300);
            Assert.Equal(new Rect(0, 0, 400, 100), LayoutInformation.GetLayoutSlot((FrameworkElement)grid.Children[0]));
            Assert.Equal(new Rect(0, 200, 200, 100), LayoutInformation.GetLayoutSlot((FrameworkElement)grid.Children[2]));
            Assert.Equal(new Rect(200, 100, 200, 100), LayoutInformation.GetLayoutSlot((FrameworkElement)grid.Children[3]));

            var wrap = new UniformWrapPanel();
            wrap.Children.Add(new Border { Width = 100, Height = 50 });
            wrap.Children.Add(new Border { Width = 150, Height = 40 });
            wrap.Children.Add(new Border { Width = 80, Height = 60 });
            // Every cell is as wide as the widest child, 150. Two cells (300) fit in 320, so the
            // third child wraps to a new row at y = 50, the tallest height in the first row, and
            // keeps its own height of 60.
            Device.Show(wrap, 320, 400);
            Assert.Equal(new Rect(150, 0, 150, 40), LayoutInformation.GetLayoutSlot((FrameworkElement)wrap.Children[1]));
            Assert.Equal(new Rect(0, 50, 150, 60), LayoutInformation.GetLayoutSlot((FrameworkElement)wrap.Children[2]));

            var stack = new IndexedStackPanel();
            var first = new Border { Height = 30 };
            var second = new Border { Height = 20, Width = 120 };
            stack.Children.Add(first);
            stack.Children.Add(second);
            // Only first gets an explicit index (1). Second, with no index set, is stacked above
            // it.
            IndexedStackPanel.SetIndex(first, 1);
            Device.Show(stack, 200, 400);
            // Children stretch to the panel's width of 200 and stack in index order: second at
            // 0–20, then first at 20–50.
            Assert.Equal(new Rect(0, 0, 200, 20), LayoutInformation.GetLayoutSlot(second));
            Assert.Equal(new Rect(0, 20, 200, 30), LayoutInformation.GetLayoutSlot(first));
            stack.Measure(new Size(double.PositiveInfinity, 400));
            // Desired width is the widest desired child, 120 (first sets no width); desired height
            // is the sum 30 + 20 = 50.
            Assert.Equal(new Size(120, 50), stack.DesiredSize);
        }

        [Fact]
        public void L18_ToObservableCollection_AndNavigateBack()
        {
            // The extension keeps the source order.
            var collection = new[] { 3, 1, 2 }.ToObservableCollection();
            Assert.Equal(new[] { 3, 1, 2 }, collection);

            Session.Launch();
            Device.Tap((UIElement)Session.Page<MainPage>().FindName("NewCollageButton"));
            Assert.IsType<ArtboardView>(Device.Frame.Content);
            var application = new BelbeVikApplication();
            // Called before NavigationFrame is set, so it must return without throwing. After the
            // frame is assigned, the second call takes the frame back to MainPage.
            application.NavigateBack();
            application.NavigationFrame = Device.Frame;
            application.NavigateBack();
            Device.RunUntilIdle();
            Assert.IsType<MainPage>(Device.Frame.Content);
        }
    }
}
