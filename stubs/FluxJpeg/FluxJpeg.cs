// Replacement for the FluxJpeg encoder (FluxJpeg.Core): only the members the app calls, writing
// the raster as a real JPEG through StbImageWriteSharp.
using System;
using System.IO;

namespace FluxJpeg.Core
{
    /// <summary>
    /// The colour spaces of a raster.
    /// </summary>
    public enum ColorSpace
    {
        RGB
    }

    /// <summary>
    /// How a raster's bands are read.
    /// </summary>
    public struct ColorModel
    {
        public ColorSpace colorspace;
    }

    /// <summary>
    /// A raster of bands (red, green and blue), each indexed [x, y].
    /// </summary>
    public class Image
    {
        internal readonly ColorModel ColorModel;
        internal readonly byte[][,] Raster;

        public Image(ColorModel cm, byte[][,] raster)
        {
            this.ColorModel = cm;
            this.Raster = raster;
        }
    }
}

namespace FluxJpeg.Core.Encoder
{
    /// <summary>
    /// Writes an Image as a JPEG to a stream.
    /// </summary>
    public class JpegEncoder
    {
        private readonly Image image;
        private readonly int quality;
        private readonly Stream outStream;

        public JpegEncoder(Image image, int quality, Stream outStream)
        {
            this.image = image;
            this.quality = quality;
            this.outStream = outStream;
        }

        public void Encode()
        {
            byte[][,] raster = this.image.Raster;
            if (this.image.ColorModel.colorspace != ColorSpace.RGB || raster.Length != 3)
            {
                throw new NotSupportedException("Only an RGB raster of three bands can be encoded.");
            }

            int width = raster[0].GetLength(0);
            int height = raster[0].GetLength(1);
            byte[] data = new byte[width * height * 3];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    for (int band = 0; band < 3; band++)
                    {
                        data[(y * width + x) * 3 + band] = raster[band][x, y];
                    }
                }
            }

            new StbImageWriteSharp.ImageWriter().WriteJpg(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlue, this.outStream, this.quality);
        }
    }
}
