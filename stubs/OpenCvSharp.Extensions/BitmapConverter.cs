// Stand-in for OpenCvSharp4.Extensions' BitmapConverter (that package is not served here):
// only the two members the program calls, ToMat and ToBitmap, for 8-bit grey, 24-bit BGR and
// 32-bit BGRA images.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace OpenCvSharp.Extensions
{
    /// <summary>
    /// Copies pixels row by row between System.Drawing bitmaps and Mats through one Copy helper,
    /// whose lock mode sets the direction; ToMat first redraws a bitmap of any pixel format other
    /// than 8-bit indexed, 24-bit RGB or 32-bit ARGB onto a new 32-bit ARGB bitmap and converts
    /// that.
    /// </summary>
    public static class BitmapConverter
    {
        /// <summary>Copies a bitmap into a new Mat: 8bppIndexed to CV_8UC1, 24bppRgb to CV_8UC3, other formats to CV_8UC4.</summary>
        public static Mat ToMat(this Bitmap src)
        {
            if (src.PixelFormat != PixelFormat.Format8bppIndexed && src.PixelFormat != PixelFormat.Format24bppRgb
                && src.PixelFormat != PixelFormat.Format32bppArgb)
            {
                using (var argb = new Bitmap(src.Width, src.Height, PixelFormat.Format32bppArgb))
                {
                    using (var g = Graphics.FromImage(argb))
                    {
                        g.DrawImage(src, new Rectangle(0, 0, src.Width, src.Height));
                    }
                    return ToMat(argb);
                }
            }
            MatType type = src.PixelFormat == PixelFormat.Format8bppIndexed ? MatType.CV_8UC1
                : src.PixelFormat == PixelFormat.Format24bppRgb ? MatType.CV_8UC3 : MatType.CV_8UC4;
            var dst = new Mat(src.Height, src.Width, type);
            Copy(src, dst, ImageLockMode.ReadOnly);
            return dst;
        }

        /// <summary>Copies a Mat into a new bitmap: CV_8UC1 to 8bppIndexed with a grey palette, CV_8UC3 to 24bppRgb, CV_8UC4 to 32bppArgb.</summary>
        public static Bitmap ToBitmap(this Mat src)
        {
            PixelFormat format;
            switch (src.Channels())
            {
                case 1: format = PixelFormat.Format8bppIndexed; break;
                case 3: format = PixelFormat.Format24bppRgb; break;
                case 4: format = PixelFormat.Format32bppArgb; break;
                default: throw new ArgumentException("Number of channels must be 1, 3 or 4.", nameof(src));
            }
            var dst = new Bitmap(src.Width, src.Height, format);
            if (format == PixelFormat.Format8bppIndexed)
            {
                ColorPalette palette = dst.Palette;
                for (int i = 0; i < 256; i++)
                {
                    palette.Entries[i] = Color.FromArgb(i, i, i);
                }
                dst.Palette = palette;
            }
            Copy(dst, src, ImageLockMode.WriteOnly);
            return dst;
        }

        private static void Copy(Bitmap bitmap, Mat mat, ImageLockMode mode)
        {
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), mode, bitmap.PixelFormat);
            try
            {
                int rowBytes = bitmap.Width * mat.Channels();
                var row = new byte[rowBytes];
                for (int y = 0; y < bitmap.Height; y++)
                {
                    IntPtr bmpRow = data.Scan0 + y * data.Stride;
                    IntPtr matRow = mat.Ptr(y);
                    if (mode == ImageLockMode.ReadOnly)
                    {
                        Marshal.Copy(bmpRow, row, 0, rowBytes);
                        Marshal.Copy(row, 0, matRow, rowBytes);
                    }
                    else
                    {
                        Marshal.Copy(matRow, row, 0, rowBytes);
                        Marshal.Copy(row, 0, bmpRow, rowBytes);
                    }
                }
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }
    }
}
