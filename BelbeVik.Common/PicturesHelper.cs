/*
 * Saves pictures to and loads them from the device media library through the XNA MediaLibrary.
 * GetPicture and GetThumbnail search the Pictures collection, then SavedPictures, for an item
 * whose name equals the id. They return a decoded BitmapImage, or null if none loads. When reading
 * a picture raises InvalidOperationException, a warning is shown and the application navigates
 * back, at most once per process through the shared messageShown flag.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace BelbeVik.Common
{
    public static class PicturesHelper
    {
        /// <summary>
        /// Shared by GetPicture and GetThumbnail and never reset, so after the first failure any
        /// later failures are silent and the search simply goes on.
        /// </summary>
        static bool messageShown;
        /// <summary>
        /// Stores the stream under the id plus a .jpg extension and returns the library's Picture
        /// for it.
        /// </summary>
        public static Microsoft.Xna.Framework.Media.Picture SavePicture(string id, System.IO.Stream stream)
        {
            var library = new Microsoft.Xna.Framework.Media.MediaLibrary();
            return library.SavePicture(string.Format("{0}.jpg", id), stream);
        }

        public static System.Windows.Media.Imaging.BitmapImage GetPicture(string id)
        {
            var library = new Microsoft.Xna.Framework.Media.MediaLibrary();

            // The name comparison is exact and case-sensitive, and the first matching item that
            // decodes is returned.
            foreach (var item in library.Pictures)
            {
                if (item.Name == id)
                {
                    var img = new System.Windows.Media.Imaging.BitmapImage();
                    try
                    {
                        img.SetSource(item.GetImage());
                        return img;
                    }
                    catch (InvalidOperationException)
                    {
                        // After the message the loop continues, so a later matching item or the
                        // SavedPictures pass can still return an image.
                        if (messageShown == false)
                        {
                            messageShown = true;
                            MessageBox.Show("You cannot play a slide show whilst Zune is still running. Please close Zune on your computer, and try again.");
                            // The cast to BelbeVikApplication throws if the running application is
                            // of another type.
                            if (System.Windows.Application.Current != null)
                                (System.Windows.Application.Current as BelbeVikApplication).NavigateBack();
                        }
                    }
                }
            }

            // Reached only when no item in Pictures both matched and loaded.
            foreach (var item in library.SavedPictures)
            {
                if (item.Name == id)
                {
                    var img = new System.Windows.Media.Imaging.BitmapImage();
                    try
                    {
                        img.SetSource(item.GetImage());
                        return img;
                    }
                    catch (InvalidOperationException)
                    {
                        if (messageShown == false)
                        {
                            messageShown = true;
                            MessageBox.Show("You cannot play a slide show whilst Zune is still running. Please close Zune on your computer, and try again.");
                            if (System.Windows.Application.Current != null)
                                (System.Windows.Application.Current as BelbeVikApplication).NavigateBack();
                        }
                    }
                }
            }
            // Null means no matching item could be loaded from either collection.
            return null;
        }

        /// <summary>
        /// Uses the same search and failure handling as GetPicture, but decodes the library's
        /// thumbnail instead of the full image.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapImage GetThumbnail(string id)
        {
            var library = new Microsoft.Xna.Framework.Media.MediaLibrary();

            foreach (var item in library.Pictures)
            {
                if (item.Name == id)
                {
                    var img = new System.Windows.Media.Imaging.BitmapImage();
                    try
                    {
                        img.SetSource(item.GetThumbnail());
                        return img;
                    }
                    catch (InvalidOperationException)
                    {
                        if (messageShown == false)
                        {
                            messageShown = true;
                            MessageBox.Show("You cannot play a slide show whilst Zune is still running. Please close Zune on your computer, and try again.");
                            if (System.Windows.Application.Current != null)
                                (System.Windows.Application.Current as BelbeVikApplication).NavigateBack();
                        }
                    }
                }
            }

            foreach (var item in library.SavedPictures)
            {
                if (item.Name == id)
                {
                    var img = new System.Windows.Media.Imaging.BitmapImage();
                    try
                    {
                        img.SetSource(item.GetThumbnail());
                        return img;
                    }
                    catch (InvalidOperationException)
                    {
                        if (messageShown == false)
                        {
                            messageShown = true;
                            MessageBox.Show("You cannot play a slide show whilst Zune is still running. Please close Zune on your computer, and try again.");
                            if (System.Windows.Application.Current != null)
                                (System.Windows.Application.Current as BelbeVikApplication).NavigateBack();
                        }
                    }
                }
            }
            return null;
        }

        public static Microsoft.Xna.Framework.Media.Picture GetPictureFromToken(string token)
        {
            // Resolves a token into a library Picture; MediaLibrary decides which tokens it
            // accepts.
            var library = new Microsoft.Xna.Framework.Media.MediaLibrary();
            return library.GetPictureFromToken(token);
        }
    }
}
