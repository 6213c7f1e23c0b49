using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Fenbera.Applications.DrawAnywhere.Utils
{
    public static class ImageSourceExtension
    {
        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// The image as a Windows Forms icon, e.g. for a NotifyIcon. The image must be a
        /// BitmapSource, as a Window's Icon loaded from a file is.
        /// </summary>
        public static System.Drawing.Icon ToIcon(this ImageSource imageSource)
        {
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create((BitmapSource)imageSource));
            using (MemoryStream stream = new MemoryStream())
            {
                encoder.Save(stream);
                stream.Position = 0;
                using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(stream))
                {
                    IntPtr hIcon = bitmap.GetHicon();
                    try
                    {
                        // The clone owns a copy of the handle, so the original can be destroyed.
                        return (System.Drawing.Icon)System.Drawing.Icon.FromHandle(hIcon).Clone();
                    }
                    finally
                    {
                        DestroyIcon(hIcon);
                    }
                }
            }
        }
    }
}
