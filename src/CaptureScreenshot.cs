/*
 * Copies a rectangle of the screen into a GDI+ bitmap and converts it to a WPF image source. The
 * GDI bitmap handle made for the conversion is freed before the method returns.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Fenbera.Applications.DrawAnywhere
{
    public static class CaptureScreenshot
    {
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// The screen's pixels in the given area.
        /// </summary>
        public static ImageSource Capture(Rect area)
        {
            // Width and height are truncated to whole pixels, and a size of zero makes the Bitmap
            // constructor throw.
            using (Bitmap bitmap = new Bitmap((int)area.Width, (int)area.Height))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    // Copies from screen position (area.X, area.Y) into the bitmap's top-left
                    // corner, over the bitmap's full size.
                    graphics.CopyFromScreen((int)area.X, (int)area.Y, 0, 0, bitmap.Size);
                }
                // GetHbitmap hands back a new GDI handle that the caller owns.
                IntPtr hBitmap = bitmap.GetHbitmap();
                try
                {
                    return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    // Runs whether or not the conversion succeeds, so the handle is always
                    // released.
                    DeleteObject(hBitmap);
                }
            }
        }
    }
}
