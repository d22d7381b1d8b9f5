/*
 * Holds one image request's inputs and output: raw bytes, a file name, a persist flag, a callback
 * and the resulting bitmap.
 */
using System.Windows.Media.Imaging;
using System.Net.NetworkInformation;

namespace BelbeVik.Common
{
	public class GetBitmapImageRequest
	{
		public byte[] ImageData { get; set; }

       

        public bool Persist { get; set; }

        public string Filename { get; set; }

        public GetImageSourceDelegate GetImageSourceDelegate { get; set; }

        public BitmapImage Image { get; set; }
	}
}
