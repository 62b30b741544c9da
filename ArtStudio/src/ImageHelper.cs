/*
 * Writes an image to disk, passing a quality setting to the JPEG encoder when the format is JPEG,
 * and draws one image over another at a chosen opacity. When no installed encoder matches JPEG,
 * SaveImage returns without writing a file.
 */
using System;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;

namespace ArtStudio
{
    class ImageHelper
    {
        public static void SaveImage(System.Drawing.Image Image, string FileName, System.Drawing.Imaging.ImageFormat imageFormat, long Quality)
        {
            // Only the JPEG path uses Quality; every other format is saved with its default
            // encoder settings.
            if (System.Drawing.Imaging.ImageFormat.Jpeg == imageFormat)
            {
                ImageCodecInfo ici = null;
                System.Drawing.Imaging.EncoderParameters ep;
                ImageCodecInfo[] codecs;
                codecs = ImageCodecInfo.GetImageEncoders();
                // Looks through the installed encoders for the one whose FormatID equals the
                // format's Guid; the first match is used.
                for (int i = 0; i < codecs.Length; i++)
                {
                    if (codecs[i].FormatID == imageFormat.Guid)
                    {
                        ici = codecs[i];
                        break;
                    }
                }
                if (null != ici)
                {
                    ep = new System.Drawing.Imaging.EncoderParameters(1);
                    // The JPEG encoder reads quality on a 0 to 100 scale, so 90 keeps more detail
                    // than 50.
                    ep.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, Quality);
                    Image.Save(FileName, ici, ep);
                }
            }
            else
            {
                Image.Save(FileName, imageFormat);
            }
        }

        public static void BlendImages(System.Drawing.Image  Image,  Image BlendWith, double Alpha)
        {
            Graphics g;

            ColorMatrix cm = new ColorMatrix();
            // Starting from the identity matrix, this scales only the alpha channel, so Alpha 0.5
            // draws BlendWith at half opacity.
            cm.Matrix33 = (float)Alpha;

            g = Graphics.FromImage(Image);

            ImageAttributes ia = new ImageAttributes();

            // set the opacity
            ia.SetColorMatrix(cm, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

            // create a Rectangle equal in dimension to our image
            Rectangle rec = new Rectangle(0, 0, Image.Width, Image.Height);

            // draw the semi transparent image over the original one
            try
            {
                // BlendWith's full area is stretched to fill Image's bounds, so images of
                // different sizes are scaled, and Image is changed in place.
                g.DrawImage(BlendWith, rec, 0, 0, BlendWith.Width, BlendWith.Height, GraphicsUnit.Pixel, ia);
            }
            finally
            {
                ia.Dispose();
                if (g != null)
                {
                    g.Dispose();
                }
            }
        }

        public static double DefaultBlendInterval = 1;
    }
}
