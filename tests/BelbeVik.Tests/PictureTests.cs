/*
 * Drives collage-editing scenarios through the UI and checks the files left in the device's
 * storage: added photos and backgrounds, saved collages and thumbnails, export to the media
 * library, deletion, and cleanup of unsaved photos. NewCollage taps the homepage button and
 * returns the artboard's view model. AddPhoto picks a photo of the given size through the menu and
 * returns the newest Picture. Unsaved returns the contents of the UnsavedPhotos file, which holds
 * the ids of pictures added since the last save. The last two tests call PhotoHelper and
 * PicturesHelper directly to check each saved size and the media-library lookups.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BelbeVik.Collage;
using BelbeVik.Common;
using Microsoft.Phone.Tasks;
using StandIn;
using Xunit;

namespace BelbeVik.Tests
{
    public class PictureTests
    {
        private static ArtboardViewModel NewCollage()
        {
            Device.Tap((UIElement)Session.Page<MainPage>().FindName("NewCollageButton"));
            return (ArtboardViewModel)Session.Page<ArtboardView>().ViewModel;
        }

        private static Picture AddPhoto(ArtboardViewModel collage, int width, int height)
        {
            Session.Menu("add photo");
            Device.ChoosePhoto(Session.Photo(width, height));
            // Pictures are appended, so the last one is the photo just chosen.
            return collage.Items.OfType<Picture>().Last();
        }

        private static string Unsaved()
        {
            string path = Session.StorePath("UnsavedPhotos");
            // Returns null when the file is absent, which the tests read as no unsaved photos.
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        [Fact]
        public void C03_AddPhoto_PutsAScaledCopyOnTheBoard()
        {
            Session.Launch();
            var collage = NewCollage();
            Session.Menu("add photo");
            // Cancelling the chooser adds nothing to the board.
            Device.CancelChooser();
            Assert.Empty(collage.Items);
            // A list cut short by an interrupted write.
            File.WriteAllText(Session.StorePath("UnsavedPhotos"), "<Pictures><Picture Id=");

            // The photo must still be added despite the truncated list written above.
            var picture = AddPhoto(collage, 800, 1200);

            Assert.Single(collage.Items);
            var background = Session.Image(Session.StorePath(string.Format("Images\\{0}_background.jpg", picture.Id)));
            // An 800×1200 photo gives a 400×600 background: both sides are halved, so the aspect
            // ratio is kept.
            Assert.Equal(600, background.Height);
            Assert.Equal(400, background.Width);
            // The new picture's id is now recorded in the unsaved list.
            Assert.Contains(picture.Id, Unsaved());
        }

        [Fact]
        public void C07_OwnPhotoBackground_IsFirstAndReplacesAnEarlierOne()
        {
            Session.Launch();
            var collage = NewCollage();
            var view = Session.Page<ArtboardView>();
            Session.Menu("change background");
            Device.Tap((UIElement)view.FindName("PickBackgroundButton"));
            // The first own photo becomes the background; its picture id is kept for the checks
            // below.
            Device.ChoosePhoto(Session.Photo(300, 200));
            string first = collage.Background.PictureId;
            // A preset chosen in between still leaves the earlier own photo to be replaced.
            Device.Tap(Session.Descendants<ListBoxItem>((UIElement)view.FindName("BackgroundsList")).Single(i => ((BackgroundItem)i.Content).Name == "Blue"));
            Device.Tap((UIElement)view.FindName("PickBackgroundButton"));
            Device.ChoosePhoto(Session.Photo(200, 300));

            // The second own photo replaces the first instead of adding a second "Custom
            // Background" entry, stays at index 0, and the first photo's background file is
            // deleted.
            Assert.Equal("Custom Background", collage.Background.Name);
            Assert.Same(collage.Background, collage.Backgrounds[0]);
            Assert.Equal(1, collage.Backgrounds.Count(b => b.Name == "Custom Background"));
            Assert.NotEqual(first, collage.Background.PictureId);
            Assert.False(File.Exists(Session.StorePath(string.Format("Images\\{0}_background.jpg", first))));
            Assert.True(File.Exists(Session.StorePath(string.Format("Images\\{0}_background.jpg", collage.Background.PictureId))));
        }

        [Fact]
        public void C09_SaveCollage_WritesItAndItsThumbnail_AndListsItFirst()
        {
            Session.Launch();
            var withNote = NewCollage();
            Session.Menu("add note");
            // The first collage, holding only a note, is saved and left via Back before the second
            // one is made.
            Session.Menu("save");
            Device.Back();
            var withPhoto = NewCollage();
            var picture = AddPhoto(withPhoto, 400, 300);
            Session.Menu("save");

            foreach (var collage in new[] { withPhoto, withNote })
            {
                Assert.True(File.Exists(Session.StorePath("Collages\\" + collage.Id)));
                var thumbnail = Session.Image(Session.StorePath(string.Format("Images\\{0}_largeThumbnail.jpg", collage.Id)));
                // Thumbnails are 250×200 whatever the collage contains.
                Assert.Equal(250, thumbnail.Width);
                Assert.Equal(200, thumbnail.Height);
            }
            Assert.Contains("Collage Saved: You collage has been saved to your collection.", Device.Messages);
            // Saving removes the unsaved list, while the saved picture's background file is kept.
            Assert.Null(Unsaved());
            Assert.True(File.Exists(Session.StorePath(string.Format("Images\\{0}_background.jpg", picture.Id))));
            Device.Back();
            // The homepage lists the most recently saved collage first.
            Assert.Equal(new[] { withPhoto.Id, withNote.Id }, HomepageViewModel.Instance.ArtboardViewModels.Select(a => a.Id).ToArray());
        }

        [Fact]
        public void C09_SaveCollage_OpenedFromTheHomepage_ShowsItsNewDateInItsListedPlace()
        {
            Session.NewDevice();
            Session.WriteCollage("garden", DateTime.Today.AddDays(-1), "Green", string.Empty);
            Session.WriteCollage("kitchen", new DateTime(2026, 3, 2), "White", string.Empty);
            Session.Start();
            var list = (ItemsControl)Session.Page<MainPage>().FindName("CollagesList");
            // The last button belongs to "kitchen", listed after "garden".
            Device.Tap(Session.Descendants<Button>(list).Last());
            Session.Menu("add note");
            Session.Menu("save");
            Session.Menu("return to main");

            // After the save, "kitchen" keeps its place in the list and only its date changes, to
            // today; the day converter shows the two dates as Yesterday and Today.
            Assert.Equal(new[] { "garden", "kitchen" }, HomepageViewModel.Instance.ArtboardViewModels.Select(a => a.Id).ToArray());
            Assert.Equal(new[] { "Yesterday", "Today" }, Session.Descendants<TextBlock>(list).Select(t => t.Text).ToArray());
        }

        [Fact]
        public void C11_Export_IsForPurchasedAppsOnly()
        {
            Session.Launch();
            NewCollage();
            Session.Menu("export");
            // A trial install only shows the trial message and opens the marketplace page; nothing
            // is written to the media library.
            Assert.Contains(Device.Messages, m => m.StartsWith("Trial Version:"));
            Assert.IsType<MarketplaceDetailTask>(Assert.Single(Device.LaunchedTasks));
            Assert.False(Directory.Exists(Path.Combine(Device.Folder, "MediaLibrary")));

            Session.NewDevice();
            // After the purchase the app is started again on the new device, and export writes one
            // image into SavedPictures.
            Device.PurchaseForTest();
            Session.Start();
            NewCollage();
            Session.Menu("export");
            var exported = Session.Image(Assert.Single(Directory.GetFiles(Path.Combine(Device.Folder, "MediaLibrary", "SavedPictures"))));
            // The exported image is 1280×1024.
            Assert.Equal(1280, exported.Width);
            Assert.Equal(1024, exported.Height);
        }

        [Fact]
        public void C12_DeleteCollage_AfterConfirming_RemovesItsFiles()
        {
            Session.Launch();
            var collage = NewCollage();
            var picture = AddPhoto(collage, 400, 300);
            Session.Menu("save");

            // Cancel leaves the saved collage file in place and keeps the artboard open.
            Device.AnswerNext(MessageBoxResult.Cancel);
            Session.Menu("delete collage");
            Assert.True(File.Exists(Session.StorePath("Collages\\" + collage.Id)));
            Assert.IsType<ArtboardView>(Device.Frame.Content);

            // OK deletes the collage, returns to MainPage, and removes its image files along with
            // it.
            Device.AnswerNext(MessageBoxResult.OK);
            Session.Menu("delete collage");
            Assert.IsType<MainPage>(Device.Frame.Content);
            Assert.Empty(HomepageViewModel.Instance.ArtboardViewModels);
            Assert.False(File.Exists(Session.StorePath("Collages\\" + collage.Id)));
            Assert.Empty(Directory.GetFiles(Session.StorePath("Images")));
        }

        [Fact]
        public void C13_LeaveWithoutSaving_DeletesTheUnsavedPhotos()
        {
            Session.Launch();
            var picture = AddPhoto(NewCollage(), 400, 300);
            Session.Menu("return to main");
            Assert.IsType<MainPage>(Device.Frame.Content);
            // Leaving without saving keeps the photo's files at first; they are removed only when
            // the next collage is started, which also clears the unsaved list.
            Assert.True(File.Exists(Session.StorePath(string.Format("Images\\{0}_background.jpg", picture.Id))));

            NewCollage();
            Assert.False(File.Exists(Session.StorePath(string.Format("Images\\{0}_background.jpg", picture.Id))));
            Assert.Null(Unsaved());
        }

        [Fact]
        public void L02_PhotoHelper_SavesEachSizeAsked_AndDeletesThemAll()
        {
            Session.NewDevice();
            // Every size flag is set, so all six image files are written.
            PhotoHelper.SavePhoto("p", Session.Photo(1000, 500), true, true, true, true, true, true);

            // Each entry is a name format, a width and a height. A 1000×500 photo gives a 1200×600
            // background, a 250×125 large thumbnail and a 150×75 small one.
            var expected = new[] { "{0}.jpg 1000 500", "{0}_background.jpg 1200 600", "{0}_grayBackground.jpg 1200 600", "{0}_headline.jpg 400 200", "{0}_largeThumbnail.jpg 250 125", "{0}_smallThumbnail.jpg 150 75" };
            foreach (var size in expected.Select(e => e.Split(' ')))
            {
                var image = Session.Image(Session.StorePath("Images\\" + string.Format(size[0], "p")));
                Assert.Equal(new[] { int.Parse(size[1]), int.Parse(size[2]) }, new[] { image.Width, image.Height });
            }
            var gray = Session.Image(Session.StorePath("Images\\p_grayBackground.jpg")).Data;
            // Samples every 997th three-byte pixel and requires the channel differences to total
            // at most 6, which means near-gray.
            for (int i = 0; i < gray.Length; i += 3 * 997)
            {
                Assert.InRange(Math.Abs(gray[i] - gray[i + 1]) + Math.Abs(gray[i + 1] - gray[i + 2]), 0, 6);
            }
            using (var stream = PhotoHelper.GetPhotoStream("p", PhotoHelper.HeadlineNameFormat))
            {
                Assert.True(stream.Length > 0);
            }
            // An id with no saved photo returns null instead of throwing.
            Assert.Null(PhotoHelper.GetPhotoStream("missing", PhotoHelper.HeadlineNameFormat));

            PhotoHelper.DeletePhoto("p");
            // DeletePhoto removes every size it saved.
            Assert.Empty(Directory.GetFiles(Session.StorePath("Images")));
        }

        [Fact]
        public void L03_PicturesHelper_SavesToAndFindsInTheMediaLibrary()
        {
            Session.NewDevice();
            var saved = PicturesHelper.SavePicture("holiday", Session.Photo(320, 240));

            // The saved picture's name is the given name with ".jpg" appended.
            Assert.Equal("holiday.jpg", saved.Name);
            Assert.Equal(320, PicturesHelper.GetPicture("holiday.jpg").PixelWidth);
            // The thumbnail is at least 1 pixel wide and no wider than the 320-pixel original.
            Assert.InRange(PicturesHelper.GetThumbnail("holiday.jpg").PixelWidth, 1, 320);
            Assert.Equal("holiday.jpg", PicturesHelper.GetPictureFromToken("holiday.jpg").Name);
            // Unknown names return null from both lookups.
            Assert.Null(PicturesHelper.GetPicture("unknown.jpg"));
            Assert.Null(PicturesHelper.GetPictureFromToken("unknown.jpg"));
        }
    }
}
