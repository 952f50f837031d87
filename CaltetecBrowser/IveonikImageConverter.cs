/*
 * Encodes a System.Drawing bitmap in the given format into memory and loads a copy of those bytes
 * as a WPF BitmapImage.
 */
using System.Linq;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Drawing.Imaging;
using System.Windows.Interop;

namespace Iveonik.Hubble
{
    public class IveonikImageConverter
    {
        public static BitmapImage ImageToBitmapImage(Bitmap dImg, ImageFormat format)
        {
            MemoryStream ms = new MemoryStream();
            dImg.Save(ms, format);
            BitmapImage bimg = new BitmapImage();
            bimg.BeginInit();
            bimg.StreamSource = new MemoryStream(ms.ToArray());
            bimg.EndInit();
            return bimg;
        }
    }
}
