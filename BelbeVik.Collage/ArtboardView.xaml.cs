/*
 * A collage editing page that binds an artboard control to an ArtboardViewModel, created on first
 * navigation from the "id" query value or a new GUID. Toolbar handlers add pictures and notes,
 * open a background picker overlay, export a full-quality JPEG to the picture library, save a
 * thumbnail together with the collage, or delete it. Export and save share one pattern: call
 * Artboard.PrepareForExport, hide the app bar behind a wait border, then let several rendering
 * frames pass before capturing the artboard into a WriteableBitmap. Photos the user chooses are
 * stored through PhotoHelper under new GUIDs and reported to HomepageViewModel as unsaved.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using BelbeVik.Common;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;

using System.Windows.Media.Imaging;
using System.IO;
using System.IO.IsolatedStorage;
using System.Collections.Generic;
using System.Windows.Resources;

namespace BelbeVik.Collage
{
    public partial class ArtboardView : BelbeVikPage
    {
        public ArtboardView()
        {
            InitializeComponent();
            // Deletions requested by the artboard go to the view model, and any item update saves
            // the active collage immediately.
            Artboard.DeleteItem += new EventHandler(Artboard_DeleteItem);
            Artboard.ItemUpdated += new EventHandler(Artboard_ItemUpdated);
        }

        void Artboard_ItemUpdated(object sender, EventArgs e)
        {
            (ViewModel as ArtboardViewModel).SaveActive();
        }

        //Back Button Handling
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // While the background overlay is open, Back only closes it, restoring the app bar and
            // artboard hit testing as Close_Click does, and cancels the page navigation.
            if (BackgroundPopup.Visibility == Visibility.Visible)
            {
                ApplicationBar.IsVisible = true;
                BackgroundPopup.Visibility = Visibility.Collapsed;
                Artboard.IsHitTestVisible = true;
                (ViewModel as ArtboardViewModel).SaveActive();
                e.Cancel = true;
            }
            else
            {
                base.OnBackKeyPress(e);
            }
        }

        void Artboard_DeleteItem(object sender, EventArgs e)
        {
            (ViewModel as ArtboardViewModel).DeleteItem(sender as CollageItem);
        }

        //Event Handling
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // A view model already set on this page instance is kept, so returning from a chooser
            // task does not reload or replace the collage; only a fresh page reads the id.
            if (ViewModel == null)
            {
                string id = Guid.NewGuid().ToString();
                if (NavigationContext.QueryString.ContainsKey("id"))
                {
                    id = NavigationContext.QueryString["id"];
                }
                ViewModel = new ArtboardViewModel(id);
            }

            //Fit the artboard to the screen
            double width = (Orientation == PageOrientation.Portrait ||
                            Orientation == PageOrientation.PortraitDown ||
                            Orientation == PageOrientation.PortraitUp) ?
                            480 : 656;
            // Portrait gives 480 by 656 and landscape 656 by 480, swapping the same two extents.
            double height = (Orientation == PageOrientation.Portrait ||
                            Orientation == PageOrientation.PortraitDown ||
                            Orientation == PageOrientation.PortraitUp) ?
                            656 : 480;

            // Passes false here, where the orientation change handler passes true for the same
            // fit.
            Artboard.FitToScreen(width, height, false);
        }

        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            base.OnOrientationChanged(e);

            //Fit the artboard to the screen
            double width = (Orientation == PageOrientation.Portrait ||
                            Orientation == PageOrientation.PortraitDown ||
                            Orientation == PageOrientation.PortraitUp) ?
                            480 : 656;
            double height = (Orientation == PageOrientation.Portrait ||
                            Orientation == PageOrientation.PortraitDown ||
                            Orientation == PageOrientation.PortraitUp) ?
                            656 : 480;

            Artboard.FitToScreen(width, height, true);
        }

        int exportCount = 0;
        private void Export_Click(object sender, EventArgs e)
        {
            // Trial users cannot export; OK opens the marketplace detail task, which with no
            // content identifier set shows this app's own listing.
            if (MarketplaceHelper.Instance.IsTrial)
            {
                var result = MessageBox.Show("You are currently using the trial version of Collage, and therefore cannot export collages to your library.\n\r\n\rPlease purchase the full version to export your collages. Click 'OK' to go to the Marketplace now, or 'Cancel' to return to Collage.",
                    "Trial Version", MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.OK)
                {
                    var task = new MarketplaceDetailTask();
                    task.Show();
                }
            }
            else
            {
                Artboard.PrepareForExport();

                // The capture is deferred to Export_Rendering so that several frames render after
                // PrepareForExport; resetting the counter after subscribing is fine because the
                // handler cannot run before this click handler returns.
                CompositionTarget.Rendering += Export_Rendering;

                WaitBorder.Visibility = Visibility.Visible;
                ApplicationBar.IsVisible = false;

                exportCount = 0;
            }
        }

        void Export_Rendering(object sender, EventArgs e)
        {
            // Counts run 0, 1, 2 on the first three frames, each returning early; the fourth frame
            // sees 3 and captures, unhooking itself first so it runs only once.
            if (exportCount <= 2)
            {
                exportCount++;
                return;
            }

            CompositionTarget.Rendering -= Export_Rendering;

            // Renders the artboard element at its current size into a new bitmap, which is
            // converted to JPEG and saved under a new GUID name.
            WriteableBitmap img = new WriteableBitmap(Artboard, null);
            Stream jpegStream = GetJpegStream(img);
            PicturesHelper.SavePicture(Guid.NewGuid().ToString(), jpegStream);
            MessageBox.Show("You picture has been exported to the 'Saved Pictures' library.", "Collage", MessageBoxButton.OK);

            WaitBorder.Visibility = Visibility.Collapsed;
            ApplicationBar.IsVisible = true;
        }

        /// <summary>
        /// Encodes the bitmap as a JPEG at quality 100 with the FluxJpeg encoder and returns the
        /// MemoryStream rewound to its start, which the caller then owns.
        /// </summary>
        private static Stream GetJpegStream(WriteableBitmap bitmap)
        {
            int w = bitmap.PixelWidth;
            int h = bitmap.PixelHeight;
            // Three bands hold red, green and blue; alpha is dropped, and each band is indexed as
            // [column, row].
            int bands = 3;
            byte[][,] raster = new byte[bands][,];
            for (int i = 0; i < bands; i++)
            {
                raster[i] = new byte[w, h];
            }
            for (int row = 0; row < h; row++)
            {
                for (int col = 0; col < w; col++)
                {
                    // Pixels is a flat row-major array of packed ARGB ints, so the pixel at column
                    // 3 of row 2 in a 480-wide bitmap is at index 963; casting to byte keeps the
                    // low eight bits after each shift, so 0xFF336699 yields red 0x33, green 0x66,
                    // blue 0x99.
                    int pixel = bitmap.Pixels[w * row + col];
                    raster[0][col, row] = (byte)(pixel >> 16);  // Red
                    raster[1][col, row] = (byte)(pixel >> 8);   // Green
                    raster[2][col, row] = (byte)(pixel);  // Blue
                }
            }
            FluxJpeg.Core.ColorModel model = new FluxJpeg.Core.ColorModel { colorspace = FluxJpeg.Core.ColorSpace.RGB };
            FluxJpeg.Core.Image img = new FluxJpeg.Core.Image(model, raster);
            var ms = new MemoryStream();
            FluxJpeg.Core.Encoder.JpegEncoder jpgEnc = new FluxJpeg.Core.Encoder.JpegEncoder(img, 100, ms);
            jpgEnc.Encode();

            // Without rewinding, a reader would start at the end of the encoded data and read
            // nothing.
            ms.Seek(0, System.IO.SeekOrigin.Begin);

            return ms;
        }

        private void Add_Click(object sender, EventArgs e)
        {
            PhotoChooserTask photoChooser = new PhotoChooserTask();
            photoChooser.Completed += new EventHandler<PhotoResult>(AddTask_Completed);
            photoChooser.Show();
        }

        void AddTask_Completed(object sender, PhotoResult e)
        {
            // A cancelled chooser or an empty stream adds nothing; otherwise the photo is stored,
            // added as a Picture item and marked unsaved on the home view model.
            if (e.TaskResult == TaskResult.OK)
            {
                if (e.ChosenPhoto != null && e.ChosenPhoto.Length > 0)
                {
                    string id = Guid.NewGuid().ToString();
                    PhotoHelper.SavePhoto(id, e.ChosenPhoto, false, true, false, false, false, false);
                    (ViewModel as ArtboardViewModel).Items.Add(new Picture(id));
                    HomepageViewModel.Instance.AddUnsavedPhoto(id);
                }
            }
        }

        private void AddNote_Click(object sender, EventArgs e)
        {
            string id = Guid.NewGuid().ToString();
            (ViewModel as ArtboardViewModel).Items.Add(new Note(id));
        }

        private void FitToScreen_Click(object sender, EventArgs e)
        {
            // Fits to the canvas's measured size rather than the fixed 480 and 656 extents used on
            // navigation.
            Artboard.FitToScreen(RootCanvas.ActualWidth, RootCanvas.ActualHeight, true);
        }

        private void ChangeBackground_Click(object sender, EventArgs e)
        {
            // Opening the overlay hides the app bar and blocks touches on the artboard;
            // Close_Click and the Back key undo all three steps.
            ApplicationBar.IsVisible = false;
            BackgroundPopup.Visibility = Visibility.Visible;
            Artboard.IsHitTestVisible = false;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            ApplicationBar.IsVisible = true;
            BackgroundPopup.Visibility = Visibility.Collapsed;
            Artboard.IsHitTestVisible = true;
            (ViewModel as ArtboardViewModel).SaveActive();
        }

        private void ReturnToMain_Click(object sender, EventArgs e)
        {
            NavigationService.GoBack();
        }

        private void PickBackground_Click(object sender, RoutedEventArgs e)
        {
            PhotoChooserTask photoChooser = new PhotoChooserTask();
            photoChooser.Completed += new EventHandler<PhotoResult>(PickBackgroundTask_Completed);
            photoChooser.Show();
        }

        void PickBackgroundTask_Completed(object sender, PhotoResult e)
        {
            if (e.TaskResult == TaskResult.OK)
            {
                if (e.ChosenPhoto != null && e.ChosenPhoto.Length > 0)
                {
                    string id = Guid.NewGuid().ToString();
                    // The chosen photo is stored and marked unsaved like an added picture, then
                    // wrapped as the custom background entry below.
                    PhotoHelper.SavePhoto(id, e.ChosenPhoto, false, true, false, false, false, false);

                    BackgroundItem newBackground = new BackgroundItem { PictureId = id, Name = "Custom Background" };
                    // At most one custom background is kept, always at index 0; choosing another
                    // deletes the old photo and replaces that entry, even while a preset is chosen.
                    if ((ViewModel as ArtboardViewModel).Backgrounds[0].Name == "Custom Background")
                    {
                        PhotoHelper.DeletePhoto((ViewModel as ArtboardViewModel).Backgrounds[0].PictureId);
                        (ViewModel as ArtboardViewModel).Backgrounds.Remove((ViewModel as ArtboardViewModel).Backgrounds[0]);
                    }
                    (ViewModel as ArtboardViewModel).Backgrounds.Insert(0, newBackground);
                    (ViewModel as ArtboardViewModel).Background = newBackground;

                    HomepageViewModel.Instance.AddUnsavedPhoto(id);
                }
            }
        }

        int saveCount = 0;
        /// <summary>
        /// Follows the same deferred capture as Export_Click, but has no trial check and ends in
        /// Save_Rendering.
        /// </summary>
        private void Save_Click(object sender, EventArgs e)
        {
            Artboard.PrepareForExport();

            CompositionTarget.Rendering += Save_Rendering;

            WaitBorder.Visibility = Visibility.Visible;
            ApplicationBar.IsVisible = false;

            saveCount = 0;
        }

        void Save_Rendering(object sender, EventArgs e)
        {
            // Skips three frames exactly as Export_Rendering does before capturing.
            if (saveCount <= 2)
            {
                saveCount++;
                return;
            }

            CompositionTarget.Rendering -= Save_Rendering;

            //Render to bitmap & save
            WriteableBitmap bitmap = new WriteableBitmap(Artboard, null);
            IsolatedStorageFile fs = IsolatedStorageFile.GetUserStoreForApplication();
            // Creates the Images folder on first save so OpenFile can create the thumbnail inside
            // it.
            if (!fs.DirectoryExists("Images"))
            {
                fs.CreateDirectory("Images");
            }
            using (var stream = fs.OpenFile(string.Format(@"\Images\{0}_largeThumbnail.jpg", (ViewModel as ArtboardViewModel).Id), FileMode.Create))
            {
                int width = 250;
                // 0.8 times 250 gives a 200 pixel height, so the thumbnail is stored at 250 by 200
                // with orientation 0 and JPEG quality 60, named after the collage id and
                // overwriting any earlier thumbnail.
                int height = (int)(0.8 * width);
                bitmap.SaveJpeg(stream, width, height, 0, 60);
                stream.Close();
            }

            //Save the artboard
            (ViewModel as ArtboardViewModel).Save();

            MessageBox.Show("You collage has been saved to your collection.", "Collage Saved", MessageBoxButton.OK);

            WaitBorder.Visibility = Visibility.Collapsed;
            ApplicationBar.IsVisible = true;
        }

        private void DeleteCollage_Click(object sender, EventArgs e)
        {
            // Only OK deletes the collage through the view model and returns to the previous page;
            // Cancel leaves everything unchanged.
            var result = MessageBox.Show("Are you sure you wish to delete this collage?",
                    "Delete Collage", MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                //Delete collage
                (ViewModel as ArtboardViewModel).Delete();

                //Return to main
                NavigationService.GoBack();
            }
        }

        private void InstantTextBox_GotFocus(object sender, RoutedEventArgs e)
        {

        }
    }
}
