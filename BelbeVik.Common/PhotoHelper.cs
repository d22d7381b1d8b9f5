/*
 * Stores JPEG variants of a photo in the application's isolated storage, and reads or deletes them
 * by id. SavePhoto decodes the stream once and writes each chosen variant under a path built from
 * the matching name format. GetPhotoStream opens one stored variant by id and format, and
 * DeletePhoto removes every variant that exists. The format constants are the shared contract
 * between the three methods.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace BelbeVik.Common
{
    public static class PhotoHelper
    {
        /// <summary>
        /// Each format takes the id as its only placeholder, and every path points into the Images
        /// directory that SavePhoto creates.
        /// </summary>
        public const string FullNameFormat = @"\Images\{0}.jpg";
        public const string BackgroundNameFormat = @"\Images\{0}_background.jpg";
        public const string GrayBackgroundNameFormat = @"\Images\{0}_grayBackground.jpg";
        public const string HeadlineNameFormat = @"\Images\{0}_headline.jpg";
        public const string LargeThumbnailNameFormat = @"\Images\{0}_largeThumbnail.jpg";
        public const string SmallThumbnailNameFormat = @"\Images\{0}_smallThumbnail.jpg";

        public static void SavePhoto(string id, Stream stream, bool full, bool background, bool grayBackground, bool headline, bool largeThumbnail, bool smallThumbnail)
        {
            // A null stream skips everything, so no directory or file is created.
            if (stream != null)
            {
                BitmapImage bmpSource = new BitmapImage();
                bmpSource.SetSource(stream);

                // One full-size writable copy serves every colour variant. SaveJpeg scales while
                // encoding, so the source pixels are never resized here.
                WriteableBitmap bmp = new WriteableBitmap(bmpSource);

                IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication();
                if (!iso.DirectoryExists("Images"))
                {
                    iso.CreateDirectory("Images");
                }

                if (full)
                {
                    // FileMode.Create replaces any existing file of the same name, so saving the
                    // same id again overwrites earlier variants.
                    var isoFileStream = iso.OpenFile(string.Format(FullNameFormat, id), FileMode.Create);
                    // The full-size variant is saved at quality 100; the 0 argument is the
                    // orientation passed to SaveJpeg.
                    bmp.SaveJpeg(isoFileStream, bmpSource.PixelWidth, bmpSource.PixelHeight, 0, 100);
                    isoFileStream.Close();
                }

                if (background)
                {

                    var isoFileStream = iso.OpenFile(string.Format(BackgroundNameFormat, id), FileMode.Create);
                    // Backgrounds are fixed at 600 pixels high with the width kept in proportion;
                    // a 1200 by 800 source gives 600 / 800 * 1200 = 900 wide.
                    int height = 600;
                    int width = (int)((double)height / bmpSource.PixelHeight * bmpSource.PixelWidth);
                    bmp.SaveJpeg(isoFileStream, width, height, 0, 75);
                    isoFileStream.Close();
                }

                if (grayBackground)
                {
                    // A second copy is made so the gray conversion leaves bmp unchanged for the
                    // variants written after it.
                    WriteableBitmap gray = new WriteableBitmap(bmpSource);

                    for (int y = 0; y < gray.PixelHeight; y++)
                    {
                        for (int x = 0; x < gray.PixelWidth; x++)
                        {
                            // Pixels is a flat row-major array, so row y starts at y times the
                            // width.
                            int index = gray.PixelWidth * y + x;
                            var pixel = gray.Pixels[index];
                            // With the int split in little-endian order, byte 0 is blue, 1 green,
                            // 2 red and 3 alpha, which the weights below rely on.
                            var bytes = BitConverter.GetBytes(pixel);

                            // Uses weighted luma with the standard 0.299, 0.587 and 0.114 factors.
                            // The factors add up to 1, so the result stays within 0 to 255. Alpha
                            // in byte 3 is left unchanged.
                            byte grayAverage = (byte)(0.299 * bytes[2] + 0.587 * bytes[1] + 0.114 * bytes[0]);

                            bytes[0] = grayAverage;
                            bytes[1] = grayAverage;
                            bytes[2] = grayAverage;

                            gray.Pixels[index] = BitConverter.ToInt32(bytes, 0);
                        }
                    }

                    var isoFileStream = iso.OpenFile(string.Format(GrayBackgroundNameFormat, id), FileMode.Create);
                    int height = 600;
                    int width = (int)((double)height / bmpSource.PixelHeight * bmpSource.PixelWidth);
                    gray.SaveJpeg(isoFileStream, width, height, 0, 75);
                    isoFileStream.Close();
                }

                if (headline)
                {
                    var isoFileStream = iso.OpenFile(string.Format(HeadlineNameFormat, id), FileMode.Create);
                    int width = 400;
                    // The headline and thumbnails fix the width and keep the proportion. A 1200 by
                    // 800 source at width 400 gives 800 / 1200 * 400 = 266.67, truncated to 266.
                    int height = (int)((double)bmpSource.PixelHeight / bmpSource.PixelWidth * width);
                    bmp.SaveJpeg(isoFileStream, width, height, 0, 75);
                    isoFileStream.Close();
                }

                if (largeThumbnail)
                {
                    var isoFileStream = iso.OpenFile(string.Format(LargeThumbnailNameFormat, id), FileMode.Create);
                    int width = 250;
                    int height = (int)((double)bmpSource.PixelHeight / bmpSource.PixelWidth * width);
                    // Thumbnails use quality 60, below the 75 used for the backgrounds and
                    // headline.
                    bmp.SaveJpeg(isoFileStream, width, height, 0, 60);
                    isoFileStream.Close();
                }

                if (smallThumbnail)
                {
                    var isoFileStream = iso.OpenFile(string.Format(SmallThumbnailNameFormat, id), FileMode.Create);
                    int width = 150;
                    int height = (int)((double)bmpSource.PixelHeight / bmpSource.PixelWidth * width);
                    bmp.SaveJpeg(isoFileStream, width, height, 0, 60);
                    isoFileStream.Close();
                }
            }
        }

        public static Stream GetPhotoStream(string id, string filenameFormat)
        {
            // A null or empty id, or a missing file under the formatted name, returns null instead
            // of throwing.
            if (!string.IsNullOrEmpty(id))
            {
                IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication();

                string filename = string.Format(filenameFormat, id);
                if (iso.FileExists(filename))
                {
                    // The file is opened read-only with FileShare.None, so the caller owns the
                    // stream. Other opens of that file fail until the caller disposes it.
                    return iso.OpenFile(filename, FileMode.Open, FileAccess.Read, FileShare.None);
                }
            }
            return null;
        }

        public static void DeletePhoto(string id)
        {
            IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication();
            // Each variant is checked before deletion, so an id with only some variants saved has
            // those removed and the rest skipped.
            if (iso.FileExists(string.Format(FullNameFormat, id)))
            {
                iso.DeleteFile(string.Format(FullNameFormat, id));
            }

            if (iso.FileExists(string.Format(BackgroundNameFormat, id)))
            {
                iso.DeleteFile(string.Format(BackgroundNameFormat, id));
            }

            if (iso.FileExists(string.Format(GrayBackgroundNameFormat, id)))
            {
                iso.DeleteFile(string.Format(GrayBackgroundNameFormat, id));
            }

            if (iso.FileExists(string.Format(HeadlineNameFormat, id)))
            {
                iso.DeleteFile(string.Format(HeadlineNameFormat, id));
            }

            if (iso.FileExists(string.Format(LargeThumbnailNameFormat, id)))
            {
                iso.DeleteFile(string.Format(LargeThumbnailNameFormat, id));
            }

            if (iso.FileExists(string.Format(SmallThumbnailNameFormat, id)))
            {
                iso.DeleteFile(string.Format(SmallThumbnailNameFormat, id));
            }
        }
    }
}
