using System;
using System.Drawing;
using Office.Common.Interop;

namespace Office.Common
{
    /// <summary>
    /// Turns images into command bar button pictures.
    /// </summary>
    public static class PictureDispUtils
    {
        public static IPictureDisp GetPicture(this Bitmap bitmap)
        {
            return bitmap != null ? new PictureDisp(bitmap) : null;
        }

        /// <summary>
        /// The picture and its mask (black where the image is opaque, white where it is
        /// transparent); both null for no image.
        /// </summary>
        public static Tuple<IPictureDisp, IPictureDisp> GetPictureAndMask(this Image image)
        {
            if (image == null)
            {
                return Tuple.Create<IPictureDisp, IPictureDisp>(null, null);
            }

            var picture = new Bitmap(image);
            var mask = new Bitmap(picture.Width, picture.Height);
            for (int x = 0; x < picture.Width; x++)
            {
                for (int y = 0; y < picture.Height; y++)
                {
                    mask.SetPixel(x, y, picture.GetPixel(x, y).A < 128 ? Color.White : Color.Black);
                }
            }
            return Tuple.Create(GetPicture(picture), GetPicture(mask));
        }
    }
}
