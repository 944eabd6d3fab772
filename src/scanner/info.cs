using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace galvevik.device.reg.aadhaar.scanner
{
    /// <summary>
    /// The image figures that FingerData holds, and the two strings that describe the scanner's
    /// output.
    /// </summary>
    static class info
    {
        public static int getBpp(PixelFormat pixelFormat)
        {
            return Image.GetPixelFormatSize(pixelFormat);
        }

        /// <summary>
        /// The number of grey levels, 256 for 8 bits per pixel.
        /// </summary>
        public static int getGrayScale(int bpp)
        {
            return 1 << bpp;
        }

        public static double getIntch(int pixels, float dpi)
        {
            return dpi > 0 ? pixels / (double)dpi : 0;
        }

        public static double getArea(double inWidth, double inHeight)
        {
            return inWidth * inHeight;
        }

        public static double getResolution(Bitmap image)
        {
            return image == null ? 0 : image.HorizontalResolution;
        }

        public static string GetWSQEncodingInfo()
        {
            return "WSQ (FBI IAFIS) 500 dpi, 8 bpp, compression ratio 1.00";
        }

        public static string getCertification()
        {
            return "ISO/IEC 19794-2:2005 (FMR), ISO/IEC 19794-4:2005 (FIR), 500 dpi";
        }
    }
}
