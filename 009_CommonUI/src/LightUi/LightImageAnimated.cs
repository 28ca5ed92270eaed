/*
 * Adds GIF playback to LightImage. The first paint of an animatable image registers it with
 * ImageAnimator, each paint moves the image to its current frame, and every frame change asks the
 * host control to repaint. Animation stops when a frame change finds the element hidden, or when
 * the element is disposed; the next paint registers it again.
 */
using System;
using System.Drawing;

namespace CommonUI.LightUi
{
    /// <summary>
    /// An animated (GIF) image: frames advance while it is shown on a host.
    /// </summary>
    public class LightImageAnimated : LightImage
    {
        /// <summary>
        /// Ensures Animate is called only once per run, and StopAnimate only after a matching
        /// Animate.
        /// </summary>
        private bool _animating;

        public LightImageAnimated(Image animatedGif)
            : this(animatedGif, false)
        {
        }

        public LightImageAnimated(Image animatedGif, bool handleMouse)
            : base(animatedGif, handleMouse)
        {
        }

        protected override Image GetImageToPaint()
        {
            var image = Image;
            // Still images are drawn as they are, without registering with ImageAnimator.
            if (image == null || !ImageAnimator.CanAnimate(image))
            {
                return image;
            }
            if (!_animating)
            {
                _animating = true;
                ImageAnimator.Animate(image, OnFrameChanged);
            }
            lock (image)
            {
                // This runs under the same lock that LightImage.Paint holds, so the frame cannot
                // switch in the middle of a draw.
                ImageAnimator.UpdateFrames(image);
            }
            return image;
        }

        private void OnFrameChanged(object sender, EventArgs e)
        {
            // ImageAnimator calls back on its own thread, so the host is checked for a live handle
            // before anything is posted to it.
            var host = GetParentControl();
            if (host == null || host.IsDisposed || !host.IsHandleCreated || IsDisposed)
            {
                return;
            }
            if (!Visible)
            {
                StopAnimation();
                return;
            }
            try
            {
                // The repaint is posted to the UI thread instead of being done here.
                host.BeginInvoke(new Action(() => InvalidateUi()));
            }
            catch (InvalidOperationException)
            {
            }
        }

        private void StopAnimation()
        {
            if (_animating && Image != null)
            {
                _animating = false;
                ImageAnimator.StopAnimate(Image, OnFrameChanged);
            }
        }

        protected override void Disposed()
        {
            // Unregisters from ImageAnimator before the base cleanup, so no further frame
            // callbacks reach this element.
            StopAnimation();
            base.Disposed();
        }
    }
}
