/*
 * A collage item whose images live in isolated storage as JPEG files named from its id, one file
 * per variant, read fresh on each property access.
 */
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.IO;
using BelbeVik.Common;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Resources;

namespace BelbeVik.Collage
{
    public class Picture : CollageItem
    {
		public Picture(string id)
            : base(id)
        {
        }

		public ImageSource Full
		{
			get { return this.GetImage("\\Images\\{0}.jpg"); }
		}

		public ImageSource Background
		{
			get { return this.GetImage("\\Images\\{0}_background.jpg"); }
		}

		public ImageSource GrayBackground
		{
			get { return this.GetImage("\\Images\\{0}_grayBackground.jpg"); }
		}

		public ImageSource Headline
		{
			get { return this.GetImage("\\Images\\{0}_headline.jpg"); }
		}

		public ImageSource LargeThumbnail
		{
			get { return this.GetImage("\\Images\\{0}_largeThumbnail.jpg"); }
		}

		public ImageSource SmallThumbnail
		{
			get { return this.GetImage("\\Images\\{0}_smallThumbnail.jpg"); }
		}

        // Get the picture from Isolated Storage & return it as a BitmapImage.
        public BitmapImage GetImage(string filenameFormat)
        {
			// Fills {0} in the format with the id, so for an id of p7 the Full getter opens
			// \Images\p7.jpg. An empty id or a missing file returns null.
			if (!string.IsNullOrEmpty(this.Id))
            {
				var storage = IsolatedStorageFile.GetUserStoreForApplication();
				string filename = string.Format(filenameFormat, Id);
				if (storage.FileExists(filename))
                {
					var image = new BitmapImage();

					// Opened with FileShare.None, so the file cannot be opened elsewhere until
					// this block ends.
					using (IsolatedStorageFileStream stream = storage.OpenFile(filename, FileMode.Open, FileAccess.Read, FileShare.None))
					{
						image.SetSource(stream);
					}

					return image;
                }
            }

            return null;
        }
    }
}
