/*
 * These tests drive the collage app through the Session and Device helpers: each one prepares a
 * device, sometimes writes saved collages into the store first, starts the app and then taps,
 * drags or uses the menu as a user would. Results are read back from the view models, from named
 * elements found on the current page, and from the list of tasks and messages the device records.
 * The order is fixed in every test: prepare the device and its files, start, act, and only then
 * assert.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BelbeVik.Collage;
using BelbeVik.Collage.Views;
using BelbeVik.Common;
using Microsoft.Phone.Tasks;
using StandIn;
using Xunit;

namespace BelbeVik.Tests
{
    public class AppTests
    {
        [Fact]
        public void C01_Launch_ListsSavedCollagesNewestFirst_AndShowsTrial()
        {
            // A fresh device comes first, then the collage files, then Start. The files must be in
            // the store before the app starts so the home page can list them.
            Session.NewDevice();
            Session.WriteCollage("older", new DateTime(2020, 1, 1), "Black", string.Empty);
            Session.WriteCollage("newer", new DateTime(2021, 1, 1), "Blue", string.Empty);
            Session.Start();

            var page = Session.Page<MainPage>();
            // The two collages are written oldest first, and the assertion expects them newest
            // first. So the list order comes from the stored dates and not from the order of
            // writing.
            Assert.Equal(new[] { "newer", "older" }, HomepageViewModel.Instance.ArtboardViewModels.Select(a => a.Id).ToArray());
            // Each listed collage gets one button in CollagesList, so two collages give a count of
            // 2.
            Assert.Equal(2, Session.Descendants<Button>((ItemsControl)page.FindName("CollagesList")).Count());
            // The trial flag is shown as the text of a boolean, so the test expects the string
            // "True" and not a bool.
            Assert.Equal("True", ((TextBlock)page.FindName("IsTrialText")).Text);
        }

        [Fact]
        public void C01_Relaunch_AfterACollageLeftUnsaved_ListsEachCollageFromItsOwnFile()
        {
            Session.NewDevice();
            Session.WriteCollage("garden", DateTime.Today.AddDays(-1), "Green", string.Empty);
            Session.WriteCollage("kitchen", new DateTime(2026, 3, 2), "White",
                "<Item Id=\"note1\" IsNote=\"true\" Text=\"eggs\" ZIndex=\"60\" Rotation=\"0\" ScaleX=\"1\" ScaleY=\"1\" X=\"100\" Y=\"200\" />");
            Session.Start();
            // Tapping the last button in the list opens that collage on the artboard page.
            Device.Tap(Session.Descendants<Button>((ItemsControl)Session.Page<MainPage>().FindName("CollagesList")).Last());
            var note = Session.Descendants<ManipulationContentControl>((UIElement)Session.Page<ArtboardView>().FindName("Artboard")).Single();
            Device.Tap(note);
            // Tapping the note selects it, and dragging it edits the collage. Then the test leaves
            // through the menu and Back without any other step.
            Device.Drag(note, 30, 15);
            Session.Menu("return to main");
            Device.Back();
            // After leaving this way, the Active file is still in the store. This is the state the
            // relaunch below starts from.
            Assert.True(System.IO.File.Exists(Session.StorePath("Collages\\Active")));

            // Restart runs the app again on the same store.
            Session.Restart();
            var collages = HomepageViewModel.Instance.ArtboardViewModels;
            // The collages are compared in list order. Each one's id, date, background and items
            // must match exactly what was written before the edit.
            Assert.Equal(new[] { "garden", "kitchen" }, collages.Select(a => a.Id).ToArray());
            Assert.Equal(new[] { DateTime.Today.AddDays(-1), new DateTime(2026, 3, 2) }, collages.Select(a => a.LastUpdated).ToArray());
            Assert.Equal(new[] { "Green", "White" }, collages.Select(a => a.Background.Name).ToArray());
            Assert.Empty(collages[0].Items);
            Assert.Equal("eggs", ((Note)Assert.Single(collages[1].Items)).Text);
        }

        [Fact]
        public void C02_NewCollage_OpensAFittedCorkboard()
        {
            // Launch does the whole start-up in one call, for tests that need no collages written
            // beforehand.
            Session.Launch();
            Device.Tap((UIElement)Session.Page<MainPage>().FindName("NewCollageButton"));

            var view = Session.Page<ArtboardView>();
            var collage = (ArtboardViewModel)view.ViewModel;
            // A new collage's id must parse as a Guid.
            Assert.True(Guid.TryParse(collage.Id, out _));
            Assert.Equal("Corkboard", collage.Background.Name);
            Assert.Empty(collage.Items);
            var board = (ManipulationItemsControl)view.FindName("Artboard");
            // Fitting the board's 1280 width to the 480-wide screen gives a scale of 480 / 1280 =
            // 0.375.
            Assert.Equal(480.0 / 1280, ((CompositeTransform)board.RenderTransform).ScaleX, 6);
            // The board is scaled about its centre, so its unscaled box is centred: (480 - 1280) /
            // 2 = -400.
            Assert.Equal(-400.0, Canvas.GetLeft(board), 6);
        }

        [Fact]
        public void C10_OpenSavedCollage_RestoresItemsAndBackground()
        {
            Session.NewDevice();
            Session.WriteCollage("saved", new DateTime(2021, 5, 1), "Blue",
                "<Item Id=\"note1\" IsNote=\"true\" Text=\"hello\" ZIndex=\"60\" Rotation=\"15\" ScaleX=\"1.5\" ScaleY=\"1.5\" X=\"100\" Y=\"200\" />");
            Session.Start();
            Device.Tap(Session.Descendants<Button>((ItemsControl)Session.Page<MainPage>().FindName("CollagesList")).First());

            var view = Session.Page<ArtboardView>();
            var collage = (ArtboardViewModel)view.ViewModel;
            Assert.Equal("saved", collage.Id);
            Assert.Equal("Blue", collage.Background.Name);
            var note = Assert.IsType<Note>(Assert.Single(collage.Items));
            Assert.Equal("hello", note.Text);
            var container = Session.Descendants<ManipulationContentControl>((UIElement)view.FindName("Artboard")).Single();
            Assert.Equal(100.0, Canvas.GetLeft(container));
            Assert.Equal(200.0, Canvas.GetTop(container));
            Assert.Equal(1.5, ((CompositeTransform)container.RenderTransform).ScaleX);
            Assert.Equal(15.0, ((CompositeTransform)container.RenderTransform).Rotation);
        }

        [Fact]
        public void C15_FeedbackAndWebSite_LaunchEmailAndBrowser()
        {
            Session.Launch();
            var page = Session.Page<MainPage>();
            Device.Tap((UIElement)page.FindName("SendEmailButton"));
            Device.Tap((UIElement)page.FindName("WebSiteButton"));

            var email = Assert.IsType<EmailComposeTask>(Device.LaunchedTasks[0]);
            // The first launched task must be an email. The assertions check its recipient and
            // subject exactly.
            Assert.Equal("support@apps.example", email.To);
            Assert.Equal("Feedback on Picture Frame", email.Subject);
            // The second task is the browser, and it must be in that order, since the two buttons
            // were tapped one after the other.
            Assert.Equal("http://apps.example", Assert.IsType<WebBrowserTask>(Device.LaunchedTasks[1]).URL);
        }

        [Fact]
        public void C16_UnhandledError_IsShownAndMailed_AndTheAppKeepsRunning()
        {
            Session.Launch();
            var page = Session.Page<MainPage>();
            ((Button)page.FindName("WebSiteButton")).Click += (sender, e) => { throw new InvalidOperationException("broken handler"); };
            Device.Tap((UIElement)page.FindName("WebSiteButton"));

            // The error text and a prompt to send details appear among the device's messages.
            Assert.Contains(Device.Messages, m => m.Contains("broken handler"));
            Assert.Contains(Device.Messages, m => m.Contains("Please click 'OK' to send details"));
            // Exactly one email task is launched to send the report. Its body carries the error
            // text and the trial state.
            var email = Device.LaunchedTasks.OfType<EmailComposeTask>().Single();
            Assert.Equal("Collage Error", email.Subject);
            Assert.Contains("broken handler", email.Body);
            Assert.Contains("Trial: True", email.Body);

            // After the error the app must still navigate, so tapping New Collage has to reach the
            // artboard page.
            Device.Tap((UIElement)page.FindName("NewCollageButton"));
            Assert.IsType<ArtboardView>(Device.Frame.Content);
        }

        [Fact]
        public void C17_Page1_Opens()
        {
            Session.Launch();
            // Navigate only queues the navigation. RunUntilIdle lets it finish before the content
            // is checked.
            Device.Frame.Navigate(new Uri("/Views/Page1.xaml", UriKind.Relative));
            Device.RunUntilIdle();
            Assert.IsType<Page1>(Device.Frame.Content);
        }
    }
}
