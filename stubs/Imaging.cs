// Stand-in for Silverlight's imaging (System.Windows.Media.Imaging: decoding, WriteableBitmap and
// rendering an element into one), Microsoft.Phone's SaveJpeg extension, and the members of the
// WriteableBitmapEx library that the app calls. Pixels are ARGB ints; decoding and encoding are done
// by the StbImageSharp and StbImageWriteSharp packages.
using System;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        internal int[] pixels = new int[0];

        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }

        internal void Init(int width, int height)
        {
            PixelWidth = width;
            PixelHeight = height;
            pixels = new int[width * height];
        }
    }

    public class BitmapImage : BitmapSource
    {
        /// <summary>Decodes the bytes from the stream's current position to its end.</summary>
        public void SetSource(Stream streamSource)
        {
            var rest = new MemoryStream();
            streamSource.CopyTo(rest);
            var image = StbImageSharp.ImageResult.FromMemory(rest.ToArray(), StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            Init(image.Width, image.Height);
            byte[] d = image.Data;
            for (int i = 0; i < pixels.Length; i++) pixels[i] = d[4 * i + 3] << 24 | d[4 * i] << 16 | d[4 * i + 1] << 8 | d[4 * i + 2];
        }
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            Init(pixelWidth, pixelHeight);
        }

        public WriteableBitmap(BitmapSource source) : this(source.PixelWidth, source.PixelHeight)
        {
            source.pixels.CopyTo(pixels, 0);
        }

        /// <summary>
        /// Draws the element's image through the transform into a bitmap as large as the transformed
        /// element's bounds from (0,0), with the element's opacity.
        /// </summary>
        public WriteableBitmap(UIElement element, Transform transform)
        {
            var fe = (FrameworkElement)element;
            double w = fe.ActualWidth, h = fe.ActualHeight;
            var t = transform as CompositeTransform ?? new CompositeTransform();
            var corners = new[] { new Point(0, 0), new Point(w, 0), new Point(w, h), new Point(0, h) }.Select(t.Map).ToArray();
            Init((int)Math.Ceiling(Math.Max(0, corners.Max(p => p.X))), (int)Math.Ceiling(Math.Max(0, corners.Max(p => p.Y))));
            // Only the first Image found at or below the element is drawn, sampled by nearest
            // pixel, and no other element is painted. Silverlight renders the element's whole
            // visual tree. With no image source, the bitmap stays fully transparent.
            var source = FindImage(element)?.Source as BitmapSource;
            if (source == null) return;
            for (int y = 0; y < PixelHeight; y++)
            {
                for (int x = 0; x < PixelWidth; x++)
                {
                    var p = t.Unmap(new Point(x + 0.5, y + 0.5));
                    if (p.X < 0 || p.Y < 0 || p.X >= w || p.Y >= h) continue;
                    int c = source.pixels[(int)(p.Y * source.PixelHeight / h) * source.PixelWidth + (int)(p.X * source.PixelWidth / w)];
                    pixels[y * PixelWidth + x] = (int)(((uint)c >> 24) * fe.Opacity) << 24 | c & 0xFFFFFF;
                }
            }
        }

        /// <summary>
        /// These ints keep straight alpha as decoded, so GetPixel and SetPixel pass colour channels
        /// through unchanged. Silverlight's WriteableBitmap.Pixels hold premultiplied ARGB, and
        /// WriteableBitmapEx converts to and from that form in GetPixel and SetPixel.
        /// </summary>
        public int[] Pixels { get { return pixels; } }

        static Image FindImage(UIElement e)
        {
            return e as Image ?? e.Kids.Select(FindImage).FirstOrDefault(i => i != null);
        }
    }

    /// <summary>Microsoft.Phone's extension.</summary>
    public static class Extensions
    {
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            if (targetWidth != bitmap.PixelWidth || targetHeight != bitmap.PixelHeight)
                bitmap = bitmap.Resize(targetWidth, targetHeight, WriteableBitmapExtensions.Interpolation.Bilinear);
            var rgb = new byte[bitmap.Pixels.Length * 3];
            for (int i = 0; i < bitmap.Pixels.Length; i++)
            {
                rgb[3 * i] = (byte)(bitmap.Pixels[i] >> 16);
                rgb[3 * i + 1] = (byte)(bitmap.Pixels[i] >> 8);
                rgb[3 * i + 2] = (byte)bitmap.Pixels[i];
            }
            new StbImageWriteSharp.ImageWriter().WriteJpg(rgb, targetWidth, targetHeight, StbImageWriteSharp.ColorComponents.RedGreenBlue, targetStream, quality);
        }
    }

    /// <summary>The WriteableBitmapEx members the app calls.</summary>
    public static class WriteableBitmapExtensions
    {
        public enum Interpolation { Bilinear }

        public static WriteableBitmap Resize(this WriteableBitmap bmp, int width, int height, Interpolation interpolation)
        {
            var result = new WriteableBitmap(width, height);
            int pw = bmp.PixelWidth, ph = bmp.PixelHeight;
            for (int y = 0; y < height; y++)
            {
                double sy = Math.Max(0, (y + 0.5) * ph / height - 0.5);
                int y0 = Math.Min((int)sy, ph - 1), y1 = Math.Min(y0 + 1, ph - 1);
                for (int x = 0; x < width; x++)
                {
                    double sx = Math.Max(0, (x + 0.5) * pw / width - 0.5);
                    int x0 = Math.Min((int)sx, pw - 1), x1 = Math.Min(x0 + 1, pw - 1);
                    int c = 0;
                    for (int shift = 0; shift < 32; shift += 8)
                    {
                        double top = Channel(bmp, x0, y0, shift) * (1 - sx + x0) + Channel(bmp, x1, y0, shift) * (sx - x0);
                        double bottom = Channel(bmp, x0, y1, shift) * (1 - sx + x0) + Channel(bmp, x1, y1, shift) * (sx - x0);
                        c |= (int)Math.Round(top * (1 - sy + y0) + bottom * (sy - y0)) << shift;
                    }
                    result.Pixels[y * width + x] = c;
                }
            }
            return result;
        }

        static int Channel(WriteableBitmap bmp, int x, int y, int shift)
        {
            return (bmp.Pixels[y * bmp.PixelWidth + x] >> shift) & 255;
        }

        /// <summary>The part outside the bitmap stays transparent.</summary>
        public static WriteableBitmap Crop(this WriteableBitmap bmp, int x, int y, int width, int height)
        {
            var result = new WriteableBitmap(width, height);
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    if (x + i >= 0 && y + j >= 0 && x + i < bmp.PixelWidth && y + j < bmp.PixelHeight)
                        result.Pixels[j * width + i] = bmp.Pixels[(y + j) * bmp.PixelWidth + x + i];
                }
            }
            return result;
        }

        public static Color GetPixel(this WriteableBitmap bmp, int x, int y)
        {
            int c = bmp.Pixels[y * bmp.PixelWidth + x];
            return Color.FromArgb((byte)(c >> 24), (byte)(c >> 16), (byte)(c >> 8), (byte)c);
        }

        public static void SetPixel(this WriteableBitmap bmp, int x, int y, Color color)
        {
            bmp.Pixels[y * bmp.PixelWidth + x] = color.A << 24 | color.R << 16 | color.G << 8 | color.B;
        }
    }
}
