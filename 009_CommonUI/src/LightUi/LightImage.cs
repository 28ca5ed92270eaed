/*
 * Holds an image, or a rectangular part of one, and turns SizeMode into the destination and source
 * rectangles that Paint hands to Graphics.DrawImage. Layout sizes the element from SourceSize only
 * in AutoSize mode or while it has no size yet, and shrinks it to MaxWidth/MaxHeight less Padding.
 * GetDrawRectangles is the one place where SizeMode is interpreted, so Paint and any outside
 * caller get the same geometry. The image and _sourceOffset are shared state: setting Image or
 * calling ClearImage resets the offset, and ImagePart sets both at once. Paint locks the image
 * while drawing, which is the same lock a subclass takes when it changes frames.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using SolvaTra.Common.Objects;

namespace CommonUI.LightUi
{
    /// <summary>
    /// An image element: a whole image, a sprite cell (ImagePart) or the SourceOffset part of Image,
    /// drawn inside Padding according to SizeMode. With SizeMode AutoSize it takes the image size,
    /// kept within MaxSize with its aspect ratio.
    /// </summary>
    public class LightImage : LightComponent
    {
        private Image _image;
        /// <summary>
        /// Only the Location of this rectangle feeds the source rectangle; its size matters only
        /// through SourceSize when nothing else is set.
        /// </summary>
        private Rectangle _sourceOffset;
        /// <summary>
        /// An explicit drawn size that takes priority over the offset and the image. Setting Image
        /// does not reset it, so once set it keeps applying to later images.
        /// </summary>
        private Size _sourceSize;

        public LightImage()
            : this(null, (Image)null, false)
        {
        }

        public LightImage(Image image)
            : this(null, image, false)
        {
        }

        public LightImage(Image image, bool handleMouse)
            : this(null, image, handleMouse)
        {
        }

        public LightImage(GalleryImagePart imagePart)
            : this(null, imagePart, false)
        {
        }

        public LightImage(GalleryImagePart imagePart, bool handleMouse)
            : this(null, imagePart, handleMouse)
        {
        }

        /// <summary>
        /// Constructors that take a parent handle the mouse by default; the parentless ones pass
        /// false.
        /// </summary>
        public LightImage(Control parent, Image image)
            : this(parent, image, true)
        {
        }

        public LightImage(Control parent, Image image, bool handleMouse)
            : base(parent, handleMouse)
        {
            // Assigns the field rather than the virtual Image property, so no subclass override
            // runs before the subclass constructor has run.
            _image = image;
            // AutoSize is set before PerformLayout so the first layout takes the element size from
            // the image.
            SizeMode = LightImageSizeMode.AutoSize;
            PerformLayout();
        }

        public LightImage(Control parent, GalleryImagePart imagePart)
            : this(parent, imagePart, true)
        {
        }

        public LightImage(Control parent, GalleryImagePart imagePart, bool handleMouse)
            : base(parent, handleMouse)
        {
            // SizeMode is set before ImagePart and PerformLayout so the first layout sizes the
            // element from the sprite cell, not the whole sheet.
            SizeMode = LightImageSizeMode.AutoSize;
            ImagePart = imagePart;
            PerformLayout();
        }

        public virtual Image Image
        {
            get { return _image; }
            set
            {
                _image = value;
                _sourceOffset = Rectangle.Empty;
            }
        }

        public GalleryImagePart ImagePart
        {
            // Builds a new part from the current fields on every read, so changing the returned
            // value does not change this element.
            get { return new GalleryImagePart(_image, _sourceOffset); }
            set
            {
                _image = value.Image;
                // Image and offset are always replaced together, so the offset never refers to a
                // different image.
                _sourceOffset = value.Offset;
            }
        }

        public LightImageSizeMode SizeMode { get; set; }

        /// <summary>
        /// The part of Image that is drawn; empty means the whole image.
        /// </summary>
        public Rectangle SourceOffset
        {
            get { return _sourceOffset; }
            set { _sourceOffset = value; }
        }

        /// <summary>
        /// The size of what is drawn from the image: set, or else that of SourceOffset (or the image).
        /// </summary>
        public Size SourceSize
        {
            get
            {
                // Priority: explicit size, then offset size, then image size. Example: a 32x32
                // cell of a 128x128 sheet with no explicit size gives 32x32.
                if (!_sourceSize.IsEmpty)
                {
                    return _sourceSize;
                }
                if (_image == null)
                {
                    return Size.Empty;
                }
                return _sourceOffset != Rectangle.Empty ? _sourceOffset.Size : _image.Size;
            }
            set { _sourceSize = value; }
        }

        public string TooltipDisabledText { get; set; }

        public void ClearImage(bool dispose)
        {
            // The reference is taken first so the field is already null when Dispose runs. Without
            // dispose, the caller keeps ownership of the image.
            var image = _image;
            _image = null;
            _sourceOffset = Rectangle.Empty;
            if (dispose && image != null)
            {
                image.Dispose();
            }
        }

        protected override string GetTooltipText()
        {
            // The disabled text is used only while disabled and only if it is non-empty; otherwise
            // the normal tooltip is used.
            return !Enabled && !string.IsNullOrEmpty(TooltipDisabledText) ? TooltipDisabledText : TooltipText;
        }

        protected override void Layout()
        {
            if (SizeMode == LightImageSizeMode.AutoSize || Size.IsEmpty)
            {
                // Padding is taken off the limits before fitting and added back afterwards.
                // Example: a 400x200 source with MaxWidth 210 and Padding.Horizontal 10 fits into
                // 200, scales by 0.5 to 200x100, and the element becomes 210 wide.
                var size = FitInto(SourceSize, MaxWidth > 0 ? MaxWidth - Padding.Horizontal : 0, MaxHeight > 0 ? MaxHeight - Padding.Vertical : 0);
                Size = new Size(size.Width + Padding.Horizontal, size.Height + Padding.Vertical);
            }
        }

        private static Size FitInto(Size size, int maxWidth, int maxHeight)
        {
            // Empty or negative sizes pass through unscaled, so a missing image gives an element
            // that is only as large as its Padding.
            if (size.Width <= 0 || size.Height <= 0)
            {
                return size;
            }
            // The scale starts at 1, so FitInto only shrinks. A limit of 0 or less places no limit
            // on that side.
            double scale = 1;
            if (maxWidth > 0 && size.Width > maxWidth)
            {
                scale = Math.Min(scale, (double)maxWidth / size.Width);
            }
            if (maxHeight > 0 && size.Height > maxHeight)
            {
                // The smaller of the two factors wins. Example: 400x200 into 100x100 gives 0.25
                // and 0.5, so the result is 100x50.
                scale = Math.Min(scale, (double)maxHeight / size.Height);
            }
            return new Size((int)Math.Round(size.Width * scale), (int)Math.Round(size.Height * scale));
        }

        /// <summary>
        /// Where the image goes (host coordinates) and which part of it, by SizeMode.
        /// </summary>
        public void GetDrawRectangles(out Rectangle destination, out Rectangle source)
        {
            // The content rectangle is Padding-inset and offset by the deep-scroll values. Its
            // width and height are clamped so they are never negative.
            var content = new Rectangle(LeftDeepScroll + Padding.Left, TopDeepScroll + Padding.Top,
                Math.Max(0, Width - Padding.Horizontal), Math.Max(0, Height - Padding.Vertical));
            var sourceSize = SourceSize;
            // The source starts at the offset's location, which is 0,0 when there is no offset,
            // and has SourceSize.
            source = new Rectangle(_sourceOffset.Location, sourceSize);
            switch (SizeMode)
            {
                case LightImageSizeMode.Stretch:
                    destination = content;
                    break;
                case LightImageSizeMode.Zoom:
                case LightImageSizeMode.ZoomEach:
                    // FitScale fits the whole source inside and may enlarge it. Example: 100x50
                    // into a 200x200 content area becomes 200x100, centered 50 pixels down.
                    destination = Center(FitScale(sourceSize, content.Size, false), content);
                    break;
                case LightImageSizeMode.ShrinkToFit:
                    // Unlike Zoom, this mode never enlarges, so a small image stays at its natural
                    // size, centered.
                    destination = Center(FitInto(sourceSize, content.Width, content.Height), content);
                    break;
                case LightImageSizeMode.AspectFill:
                case LightImageSizeMode.AutoCropImage:
                    destination = content;
                    // The destination fills the content area, and the source is cut to the
                    // content's aspect ratio instead.
                    source = CropToAspect(source, content.Size);
                    break;
                case LightImageSizeMode.CenterImage:
                case LightImageSizeMode.AlignCenter:
                    // The image is drawn at its natural size. An image larger than the content
                    // area gets negative offsets and extends past it on both sides.
                    destination = Center(sourceSize, content);
                    break;
                case LightImageSizeMode.AlignLeft:
                    // Left-aligned and vertically centered at natural size.
                    destination = new Rectangle(content.X, content.Y + (content.Height - sourceSize.Height) / 2, sourceSize.Width, sourceSize.Height);
                    break;
                default:
                    // AutoSize and ContentSize come here: top-left placement, shrunk only when the
                    // image is larger than the content area.
                    destination = new Rectangle(content.Location, FitInto(sourceSize, content.Width, content.Height));
                    break;
            }
        }

        private static Size FitScale(Size size, Size box, bool fill)
        {
            if (size.Width <= 0 || size.Height <= 0)
            {
                // An empty result makes Paint skip drawing, because the destination then has no
                // area.
                return Size.Empty;
            }
            var scaleX = (double)box.Width / size.Width;
            var scaleY = (double)box.Height / size.Height;
            var scale = fill ? Math.Max(scaleX, scaleY) : Math.Min(scaleX, scaleY);
            return new Size((int)Math.Round(size.Width * scale), (int)Math.Round(size.Height * scale));
        }

        private static Rectangle Center(Size size, Rectangle box)
        {
            // Integer halves, so an odd leftover pixel goes to the right or bottom side.
            return new Rectangle(box.X + (box.Width - size.Width) / 2, box.Y + (box.Height - size.Height) / 2, size.Width, size.Height);
        }

        private static Rectangle CropToAspect(Rectangle source, Size box)
        {
            if (box.Width <= 0 || box.Height <= 0 || source.Width <= 0 || source.Height <= 0)
            {
                return source;
            }
            var boxAspect = (double)box.Width / box.Height;
            var sourceAspect = (double)source.Width / source.Height;
            // When the source is wider than the box, the sides are cut off. Example: a 400x200
            // source into a 100x100 box keeps 200x200 starting at x + 100.
            if (sourceAspect > boxAspect)
            {
                var width = (int)Math.Round(source.Height * boxAspect);
                return new Rectangle(source.X + (source.Width - width) / 2, source.Y, width, source.Height);
            }
            // Otherwise the top and bottom are cut equally, keeping the full width.
            var height = (int)Math.Round(source.Width / boxAspect);
            return new Rectangle(source.X, source.Y + (source.Height - height) / 2, source.Width, height);
        }

        protected override void Paint(Graphics g, Rectangle clipRectangle)
        {
            var image = GetImageToPaint();
            if (image == null)
            {
                return;
            }
            Rectangle destination, source;
            GetDrawRectangles(out destination, out source);
            // Nothing is drawn when the size mode produced an empty destination, for example with
            // no image size or a zero-sized element.
            if (destination.Width <= 0 || destination.Height <= 0)
            {
                return;
            }
            var oldMode = g.InterpolationMode;
            // Nearest-neighbor gives an exact pixel copy at 1:1, and bicubic is used only when the
            // image is scaled.
            g.InterpolationMode = destination.Size == source.Size ? InterpolationMode.NearestNeighbor : InterpolationMode.HighQualityBicubic;
            // The lock serialises drawing with code that advances frames of the same Image object,
            // such as LightImageAnimated.
            lock (image)
            {
                g.DrawImage(image, destination, source, GraphicsUnit.Pixel);
            }
            // The previous mode is restored because the Graphics is shared with other elements
            // painted after this one.
            g.InterpolationMode = oldMode;
        }

        /// <summary>
        /// The hook subclasses override to supply or prepare the image just before it is drawn.
        /// </summary>
        protected virtual Image GetImageToPaint()
        {
            return _image;
        }
    }
}
