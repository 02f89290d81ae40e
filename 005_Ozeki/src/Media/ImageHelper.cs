using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace Ozeki.Media
{
    /// <summary>
    /// Turns System.Drawing images into BGR24 pixel data ordered top row first.
    /// </summary>
    public class ImageHelper
    {

        // Returns the image's flipped BGR24 pixel data as a base64 string
        public string GetBytes(System.Drawing.Image image)
        {
            try
            {
                byte[] flipeddata;
                using (MemoryStream stream = new MemoryStream())
                {
                    // The image is saved as BMP so that the pixel rows sit at the end of the file,
                    // bottom row first.
                    image.Save(stream, ImageFormat.Bmp);
                    byte[] bmpdata = stream.ToArray();

                    // Three bytes per pixel, e.g. 640x480 gives 921600 bytes taken from the end of
                    // the BMP data.
                    int datalength = image.Width * image.Height * 3;
                    byte[] data = new byte[datalength];
                    int offset = bmpdata.Length - datalength;

                    Array.Copy(bmpdata, offset, data, 0, data.Length);
                    flipeddata = FlipData(data, image.Width, image.Height);
                }
                // On any exception an empty string is returned instead.
                return Convert.ToBase64String(flipeddata);

            }
            catch(Exception)
            {

            }
            return String.Empty;
        }

        /// <summary>
        /// This function flips a bitmap data from BGR24 type to upside-down for video encoding
        /// </summary>
        /// <param name="data">BGR24 bitmap</param>
        /// <param name="width">Must be the width of the bitmap</param>
        /// <param name="height">Must be the height of the bitmap</param>
        /// <returns>Flipped data</returns>
        public byte[] FlipData(byte[] data, int width, int height)
        {
            try
            {
               
                int stride = width * 3;
                byte[] objectCopy = new byte[data.Length];
                for (int i = 0; i < height; i++)
                {
                    Array.Copy(data, data.Length - stride * i - stride, objectCopy, i * stride, stride);
                    
                }

                return objectCopy;
            }
            catch (Exception)
            {
                // Returns null if data is shorter than width*3*height.
                return null;
            }
        }
    }
}
