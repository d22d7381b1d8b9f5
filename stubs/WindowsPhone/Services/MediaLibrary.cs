// Stand-in for the XNA media library of Windows Phone: Microsoft.Xna.Framework.Media pictures,
// kept in the folder "MediaLibrary" of the device folder (Pictures/ and SavedPictures/).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;
using StandIn;

namespace Microsoft.Xna.Framework.Media
{
    /// <summary>
    /// The phone's pictures: Pictures/ (every picture) and SavedPictures/ (saved by apps).
    /// </summary>
    public sealed class MediaLibrary
    {
        /// <summary>
        /// Every picture on the phone: those in Pictures/, then those in SavedPictures/.
        /// </summary>
        public PictureCollection Pictures
        {
            get
            {
                List<Picture> pictures = List("Pictures");
                pictures.AddRange(List("SavedPictures"));
                return new PictureCollection(pictures);
            }
        }

        public PictureCollection SavedPictures
        {
            get
            {
                return new PictureCollection(List("SavedPictures"));
            }
        }

        /// <summary>
        /// Writes the stream, from its position, to SavedPictures/name.
        /// </summary>
        public Picture SavePicture(string name, Stream source)
        {
            string folder = Path.Combine(Device.Folder, "MediaLibrary", "SavedPictures");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, Path.GetFileName(name));
            using (FileStream file = File.Create(path))
            {
                source.CopyTo(file);
            }

            return new Picture(path);
        }

        /// <summary>
        /// The picture named by the token, or null.
        /// </summary>
        public Picture GetPictureFromToken(string token)
        {
            foreach (Picture picture in this.Pictures)
            {
                if (picture.Name == token)
                {
                    return picture;
                }
            }

            return null;
        }

        private static List<Picture> List(string folderName)
        {
            List<Picture> pictures = new List<Picture>();
            string folder = Path.Combine(Device.Folder, "MediaLibrary", folderName);
            if (Directory.Exists(folder))
            {
                string[] paths = Directory.GetFiles(folder);
                Array.Sort(paths, StringComparer.Ordinal);
                foreach (string path in paths)
                {
                    pictures.Add(new Picture(path));
                }
            }

            return pictures;
        }
    }

    /// <summary>
    /// A list of pictures.
    /// </summary>
    public sealed class PictureCollection : IEnumerable<Picture>
    {
        private readonly List<Picture> pictures;

        internal PictureCollection(List<Picture> pictures)
        {
            this.pictures = pictures;
        }

        public IEnumerator<Picture> GetEnumerator()
        {
            return this.pictures.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.pictures.GetEnumerator();
        }
    }

    /// <summary>
    /// One picture of the media library, named by its file name.
    /// </summary>
    public sealed class Picture
    {
        private readonly string path;

        internal Picture(string path)
        {
            this.path = path;
        }

        public string Name
        {
            get
            {
                return Path.GetFileName(this.path);
            }
        }

        public Stream GetImage()
        {
            return new MemoryStream(File.ReadAllBytes(this.path));
        }

        /// <summary>
        /// A JPEG of the picture at most 99 pixels wide and high.
        /// </summary>
        public Stream GetThumbnail()
        {
            int width;
            int height;
            int[] pixels;
            using (Stream image = this.GetImage())
            {
                pixels = BitmapSource.Decode(image, out width, out height);
            }

            double scale = Math.Min(1.0, 99.0 / Math.Max(width, height));
            MemoryStream thumbnail = new MemoryStream();
            Extensions.WriteJpeg(pixels, width, height, thumbnail, Math.Max(1, (int)(width * scale)), Math.Max(1, (int)(height * scale)), 75);
            thumbnail.Position = 0;
            return thumbnail;
        }
    }
}
