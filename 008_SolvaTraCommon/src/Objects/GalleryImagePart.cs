using System.Drawing;

namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// One cell of a sprite image: the image and the rectangle of the cell in it.
    /// </summary>
    public struct GalleryImagePart
    {
        private readonly Image _image;
        private readonly Rectangle _offset;

        public GalleryImagePart(Image image, Rectangle offset)
        {
            _image = image;
            _offset = offset;
        }

        public Image Image
        {
            get { return _image; }
        }

        public Rectangle Offset
        {
            get { return _offset; }
        }

        public Size Size
        {
            get { return _offset.Size; }
        }

        public int Width
        {
            get { return _offset.Width; }
        }

        public int Height
        {
            get { return _offset.Height; }
        }
    }
}
