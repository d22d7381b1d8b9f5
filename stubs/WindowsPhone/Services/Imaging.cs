// Stand-in for Silverlight for Windows Phone: System.Windows.Media.ImageSource and the bitmaps of
// System.Windows.Media.Imaging, decoding with StbImageSharp and encoding with StbImageWriteSharp.
// Nothing is rendered: a bitmap of an element holds only its solid background colour.
using System;
using System.IO;
using System.Reflection;

namespace System.Windows.Media
{
    /// <summary>
    /// A picture that can be shown.
    /// </summary>
    public abstract class ImageSource : DependencyObject
    {
    }
}

namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// A bitmap whose pixels are kept as premultiplied ARGB ints, row by row, as on the phone.
    /// </summary>
    public abstract class BitmapSource : ImageSource
    {
        internal int[] pixels = new int[0];
        private int pixelWidth;
        private int pixelHeight;

        public int PixelWidth
        {
            get
            {
                return this.pixelWidth;
            }
        }

        public int PixelHeight
        {
            get
            {
                return this.pixelHeight;
            }
        }

        /// <summary>
        /// Decodes the image (JPEG, PNG, BMP, GIF) from the stream's current position.
        /// </summary>
        public virtual void SetSource(Stream streamSource)
        {
            int width;
            int height;
            int[] decoded = Decode(streamSource, out width, out height);
            this.SetPixels(decoded, width, height);
        }

        internal void SetPixels(int[] pixels, int width, int height)
        {
            this.pixels = pixels;
            this.pixelWidth = width;
            this.pixelHeight = height;
        }

        internal static int[] Decode(Stream stream, out int width, out int height)
        {
            MemoryStream memory = new MemoryStream();
            stream.CopyTo(memory);
            StbImageSharp.ImageResult image = StbImageSharp.ImageResult.FromMemory(memory.ToArray(), StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            width = image.Width;
            height = image.Height;
            int[] result = new int[width * height];
            byte[] data = image.Data;
            for (int i = 0; i < result.Length; i++)
            {
                int alpha = data[4 * i + 3];
                result[i] = (alpha << 24)
                    | (data[4 * i] * alpha / 255 << 16)
                    | (data[4 * i + 1] * alpha / 255 << 8)
                    | (data[4 * i + 2] * alpha / 255);
            }

            return result;
        }
    }

    /// <summary>
    /// A bitmap made from a stream or from a uri (a uri is only kept: nothing is fetched).
    /// </summary>
    public class BitmapImage : BitmapSource
    {
        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            this.UriSource = uriSource;
        }

        public Uri UriSource { get; set; }
    }

    /// <summary>
    /// A bitmap whose pixels can be read and written through Pixels.
    /// </summary>
    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(BitmapSource source)
        {
            this.SetPixels((int[])source.pixels.Clone(), source.PixelWidth, source.PixelHeight);
        }

        /// <summary>
        /// The element's size in pixels, filled with its Background colour when that is a
        /// SolidColorBrush, else transparent. There is no renderer, so nothing else is drawn and
        /// the transform is not applied.
        /// </summary>
        public WriteableBitmap(UIElement element, Transform transform)
        {
            FrameworkElement frameworkElement = element as FrameworkElement;
            int width = 0;
            int height = 0;
            if (frameworkElement != null)
            {
                width = ToPixels(frameworkElement.ActualWidth, frameworkElement.Width);
                height = ToPixels(frameworkElement.ActualHeight, frameworkElement.Height);
            }

            int fill = 0;
            PropertyInfo property = element.GetType().GetProperty("Background", typeof(Brush));
            SolidColorBrush brush = property == null ? null : property.GetValue(element, null) as SolidColorBrush;
            if (brush != null)
            {
                Color color = brush.Color;
                fill = (color.A << 24) | (color.R * color.A / 255 << 16) | (color.G * color.A / 255 << 8) | (color.B * color.A / 255);
            }

            int[] filled = new int[width * height];
            for (int i = 0; i < filled.Length; i++)
            {
                filled[i] = fill;
            }

            this.SetPixels(filled, width, height);
        }

        /// <summary>
        /// The pixels as premultiplied ARGB ints, row by row; changes are kept.
        /// </summary>
        public int[] Pixels
        {
            get
            {
                return this.pixels;
            }
        }

        private static int ToPixels(double actual, double set)
        {
            double size = actual > 0 ? actual : set;
            return double.IsNaN(size) || size <= 0 ? 0 : (int)Math.Round(size);
        }
    }

    /// <summary>
    /// The phone's JPEG extension methods for WriteableBitmap.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Scales the bitmap to width x height (nearest pixel) and writes it as a JPEG at the
        /// stream's position. Orientation is not applied.
        /// </summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            WriteJpeg(bitmap.Pixels, bitmap.PixelWidth, bitmap.PixelHeight, targetStream, targetWidth, targetHeight, quality);
        }

        internal static void WriteJpeg(int[] pixels, int width, int height, Stream targetStream, int targetWidth, int targetHeight, int quality)
        {
            if (targetWidth <= 0 || targetHeight <= 0)
            {
                throw new ArgumentException(string.Format("Cannot write a {0}x{1} JPEG.", targetWidth, targetHeight));
            }

            byte[] data = new byte[targetWidth * targetHeight * 3];
            for (int y = 0; y < targetHeight; y++)
            {
                for (int x = 0; x < targetWidth; x++)
                {
                    int pixel = 0;
                    if (width > 0 && height > 0)
                    {
                        pixel = pixels[(int)((long)y * height / targetHeight) * width + (int)((long)x * width / targetWidth)];
                    }

                    int index = 3 * (y * targetWidth + x);
                    data[index] = (byte)(pixel >> 16);
                    data[index + 1] = (byte)(pixel >> 8);
                    data[index + 2] = (byte)pixel;
                }
            }

            new StbImageWriteSharp.ImageWriter().WriteJpg(data, targetWidth, targetHeight, StbImageWriteSharp.ColorComponents.RedGreenBlue, targetStream, quality);
        }
    }
}
