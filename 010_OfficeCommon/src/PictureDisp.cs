/*
 * Wraps a Bitmap as an IPictureDisp so it can be given to a command bar button. Every value is
 * read from the bitmap each time it is asked for.
 */
using System.Drawing;
using Office.Common.Interop;

namespace Office.Common
{
    /// <summary>
    /// A picture for a command bar button, holding its bitmap.
    /// </summary>
    public class PictureDisp : IPictureDisp
    {
        private const short PICTYPE_BITMAP = 1;

        public PictureDisp(Bitmap bitmap)
        {
            Image = bitmap;
        }

        public Bitmap Image { get; private set; }

        public int Handle
        {
            // Each read creates a new GDI bitmap from Image through GetHbitmap and returns its
            // handle as an int.
            get { return Image.GetHbitmap().ToInt32(); }
        }

        public int hPal
        {
            // Always 0: no palette is supplied.
            get { return 0; }
        }

        public short Type
        {
            get { return PICTYPE_BITMAP; }
        }

        public int Width
        {
            get { return Image.Width; }
        }

        public int Height
        {
            get { return Image.Height; }
        }
    }
}
