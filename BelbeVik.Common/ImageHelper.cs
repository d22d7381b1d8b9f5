/*
 * Gives a caller a bitmap for an image. Online, the bitmap loads straight from the URI and is
 * passed to the callback at once, while a background request copies the same image into isolated
 * storage under the Images folder. Offline, the stored copy is read back and passed to the
 * callback instead. The shared in-progress list keeps a file from being downloaded twice and keeps
 * offline reads away from a file that is still being written. An entry leaves that list when the
 * save callback runs or when the request throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Imaging;
using System.IO;

namespace BelbeVik.Common
{
    public static class ImageHelper
    {
        /// <summary>
        /// Holds the prefixed paths, such as "\Images\cat.jpg", whose download has started but not
        /// yet finished or failed.
        /// </summary>
        public static List<string> CachingImagesInProgress = new List<string>();


        private static Dictionary<string, List<GetImageSourceDelegate>> callbacksByFileName =
            new Dictionary<string, List<GetImageSourceDelegate>>();

        public static void GetImageSource(string imageUri, string filename, GetImageSourceDelegate callback)
        {
            // Prefixing here makes the in-progress list, the existence checks and the saved file
            // all use one path, so "cat.jpg" becomes "\Images\cat.jpg" everywhere.
            filename = "\\Images\\" + filename;

            if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
            {
                var bmp = new BitmapImage();
                bmp.UriSource = new Uri(imageUri, UriKind.Absolute);

                //On UI
                callback(bmp);

                //While this is happening, save the image to iso store in the background
                if (!CachingImagesInProgress.Contains(filename)
                     && !IsolatedStorageHelper.FileExists(filename))
                {
                    if (!CachingImagesInProgress.Contains(filename))
                    {
                        CachingImagesInProgress.Add(filename);
                    }
                    // Only starts the request and returns, so the entry added above stays listed
                    // until HandleFileSaved or the failure path removes it.
                    GetBitmapImage(new Uri(imageUri, UriKind.RelativeOrAbsolute), filename);
                }
            }
            else
            {
                // Offline, a file still listed as in progress may be only partly written, so it is
                // skipped; in that case, and when no copy is stored, the callback is never called.
                if (IsolatedStorageHelper.FileExists(filename)
                     && !CachingImagesInProgress.Contains(filename))
                {
                    IsolatedStorageHelper.GetFileStreamFromIsolatedStorage(filename,
                       (stream) =>
                       {
                           // If decoding throws, the exception is swallowed and the callback is
                           // not called for this request.
                           try
                           {
                               var bmp = new BitmapImage();
                               // A null or empty stream still reaches the callback, as a
                               // BitmapImage with no source.
                               if (stream != null && stream.Length > 0)
                               {
                                   bmp.SetSource(stream);
                               }

                               callback(bmp);
                           }
                           catch (Exception)
                           {
                           }
                       });
                }
            }
        }

        private static void GetBitmapImage(Uri imageUri, string filename)
        {
            var req = (HttpWebRequest)WebRequest.Create(imageUri);
            // With buffering off, the response is returned before the whole body is read, so the
            // stream goes to the save call as it arrives.
            req.AllowReadStreamBuffering = false;
            req.BeginGetResponse(result =>
            {
                try
                {
                    //Get the response and stream
                    var rsp = (HttpWebResponse)req.EndGetResponse(result);
                    Stream stream = rsp.GetResponseStream();

                    //Save the image to disk ("Images\<filename>")
                    if (!IsolatedStorageHelper.ApplicationStorage.DirectoryExists("Images"))
                    {
                        // The folder must exist before saving, or the "\Images\" path built in
                        // GetImageSource cannot be written.
                        IsolatedStorageHelper.ApplicationStorage.CreateDirectory("Images");
                    }
                    // Saved or not, the file leaves the in-progress list.
                    IsolatedStorageHelper.SaveFileStreamToIsolatedStorage(filename, stream, savedFilename => HandleFileSaved(filename));
                }
                catch (Exception)
                {
                    // Clearing the entry on any failure lets a later online call start the
                    // download again.
                    CachingImagesInProgress.Remove(filename);
                }
            }, null);
        }

        /// <summary>
        /// Ignores the name the save call passes back and removes the prefixed path that
        /// GetImageSource added.
        /// </summary>
        private static void HandleFileSaved(string filename)
        {
            CachingImagesInProgress.Remove(filename);
        }


    }
}
