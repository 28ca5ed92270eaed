/*
 * Renders one jView item's body: either a Producteev-specific body or the item's HTML "body"
 * field, followed by an optional content image and a footer. SetJViewItem chooses which body is
 * visible and hands the item to the footer. It then loads the first content image, either from the
 * disk cache or by an async download whose callback sets the image and requests a new layout.
 * Layout stacks the visible parts and sets the height from the footer. PaintBackground draws
 * borders and the left panel using the same visibility flags. ClearJViewItem hides every part and
 * disposes the image.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using CommonUI;
using CommonUI.Files;
using CommonUI.JView;
using CommonUI.LightUi;
using CommonUI.Misc;
using SolvaTra.Common.Cache;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using EltaRel.Components.JView.JsonWrap;
using EltaRel.Properties;
using EltaRel.UI.JView.Producteev;

namespace EltaRel.UI.JView
{
    /// <summary>
    /// Displays information about the jView Item and has events that allow interacting with servers
    /// </summary>
    internal sealed class JViewBody : LightContainer
    {
        private readonly IJViewActions _jViewActions;

        private readonly HtmlLightControl _htmlControl;
        private readonly ProducteevBody _producteevBody;
        private readonly JViewBodyFooter _bodyFooter;
        private readonly LightImage _contentImage;

        /// <summary>
        /// The item currently shown, kept so an HTML link the control cannot handle falls back to
        /// the item's own link. It is null after ClearJViewItem.
        /// </summary>
        private IJViewJson _jViewItem;

        public JViewBody(ScrollableVerticalControl parent, IJViewActions jViewActions, Action<string> highlighComment)
            : base(parent, true, false)
        {
            ArgChecker.AssertArgNotNull(highlighComment, "highlighComment");

            _jViewActions = jViewActions;

            #region html body

            _htmlControl = new HtmlLightControl();
            _htmlControl.InvalidLinkClicked += OnHtmlInvalidLinkClicked;
            AddChildControl(_htmlControl);

            #endregion

            #region Producteev Body

            _producteevBody = new ProducteevBody(jViewActions.ProducteevHandler);
            AddChildControl(_producteevBody);

            #endregion

            #region Footer

            _bodyFooter = new JViewBodyFooter(jViewActions, highlighComment);
            AddChildControl(_bodyFooter);

            #endregion

            #region content image

            _contentImage = new LightImage(null, false) { SizeMode = LightImageSizeMode.ContentSize, Visible = false };
            AddChildControl(_contentImage);

            #endregion
        }

        #region Public Interface

        public void SetJViewItem(IJViewJson jViewItem, DiskImageCache imageCache)
        {
            _jViewItem = jViewItem;

            // Producteev items use the custom body, and the HTML control is cleared so no earlier
            // HTML remains. Other items show HTML only when the JSON has a non-empty "body".
            if (jViewItem is ProducteevJViewJson)
            {
                _htmlControl.Visible = false;
                _htmlControl.Clear();

                _producteevBody.SetJViewItem((ProducteevJViewJson)jViewItem);
                _producteevBody.Visible = true;
            }
            else
            {
                _producteevBody.Visible = false;

                string body = jViewItem.Json.TryGetString("body");

                if (!body.IsNullOrEmpty())
                {
                    _htmlControl.Visible = true;
                    _htmlControl.SetHtml(body, imageCache);
                }
                else
                {
                    _htmlControl.Visible = false;
                    _htmlControl.Clear();
                }
            }
			
            _bodyFooter.Visible = true;
            _bodyFooter.SetJViewItem(jViewItem);

            // This runs last. It first hides and clears the image, so a previous item's image does
            // not stay when the new item has none.
            SetContentImage(jViewItem.Json, imageCache);
        }

        public void ClearJViewItem()
        {
            _jViewItem = null;

            _producteevBody.Visible = false;
            _producteevBody.ClearJViewItem();

            _htmlControl.Visible = false;
            _htmlControl.Clear();

            _bodyFooter.Visible = false;
            _bodyFooter.ClearJViewItem();

            _contentImage.Visible = false;
            // The bitmap is disposed before the reference is dropped, which releases it now
            // instead of leaving it for the garbage collector.
            _contentImage.Image.SafeDispose();
            _contentImage.Image = null;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Raised when the HTML control reports a link it cannot open. The current item's link is
        /// opened through the actions object instead.
        /// </summary>
        private void OnHtmlInvalidLinkClicked(object sender, EventArgs e)
		{
			_jViewActions.OpenItemLink(_jViewItem, false);
		}

        #endregion

        private void SetContentImage(JsonObject jViewItem, DiskImageCache imageCache)
		{
			try
			{
				_contentImage.Visible = false;
				_contentImage.ClearImage(true);

				//load content image
				var contentImages = jViewItem.TryGetValue("contentImages");
				// Only the first entry of a non-empty "contentImages" array is used. A missing
				// value, a non-array or an empty array leaves the image hidden.
				if (contentImages != null && contentImages.IsArray && contentImages.Array.Length != 0)
				{
					string imageUrl = contentImages[0].TryGetString("fullImageUrl");

					if (!imageUrl.IsNullOrEmpty())
					{
						// The relative path loses its leading and trailing slashes and is appended
						// directly to the item's "ServerUri" string. For example, a ServerUri
						// ending in "/" plus "/img/a.png" gives ServerUri + "img/a.png".
						imageUrl = (string)jViewItem["ServerUri"] + imageUrl.Trim('/');

						var imageFilePath = imageCache.GetImageFromCache(imageUrl);
						if (imageFilePath != null)
						{
							_contentImage.Image = CommonUiUtils.LoadImageFromFile(imageFilePath);
						}
						else
						{
							// On a cache miss the image control is still made visible, with no
							// image, until OnCachedFileCallback loads the downloaded file.
							imageCache.DownloadImageToCacheAsync(imageUrl, OnCachedFileCallback);
						}

						_contentImage.Visible = true;
					}
				}
			}
			catch (Exception ex)
			{
				_log.Warn("Failed to set content image", ex);
				_contentImage.Visible = false;
			}
		}

		/// <summary>
		/// Only a null exception is checked. The downloaded file is loaded and layout is
		/// invalidated so the body grows to the image's size.
		/// </summary>
		private void OnCachedFileCallback(string filePath, Exception exception, bool canceled)
		{
			if (exception == null)
			{
				_contentImage.Image = CommonUiUtils.LoadImageFromFile(filePath);
				InvalidateLayout(true, false);
			}
		}

        protected override void PaintBackground(Graphics g, Rectangle clipRectangle)
        {
            if (_bodyFooter.Visible)
            {
                //draw line of jView item
                if (_htmlControl.Visible)
                {
                    // The blue strip at the right edge is drawn only when both the HTML body and
                    // the footer are shown.
                    g.FillRectangle(JViewUtils.BlueBrush, RightDeep - 5, TopDeepScroll, 4, Height - 1);
                    g.DrawLine(JViewUtils.LightBluePen, RightDeep - 2, TopDeepScroll, RightDeep - 2, BottomDeepScroll - 1);
                }

                //left panel
                int leftPanelWidth = _producteevBody.LeftPanelWidth;
                // A LeftPanelWidth of -1 means the Producteev body has no left panel, so nothing
                // is filled.
                if (_producteevBody.Visible && leftPanelWidth != -1)
                {
                    g.FillRectangle(JViewUtils.JViewBackground, LeftDeep, TopDeepScroll, leftPanelWidth, Height);
                    g.DrawLine(RenderUtils.BorderPen, LeftDeep + leftPanelWidth, TopDeepScroll,
                                    LeftDeep + leftPanelWidth, TopDeepScroll + Height);
                }

                //down line
                g.DrawRectangle(RenderUtils.BorderPen, LeftDeep, TopDeepScroll - 1, Width - 1, Height);
            }

			//draw content image
			if (_contentImage.Visible)
			{
				// The frame sits 5 px outside the image on each side, spanning from Left - 5 to
				// Left + Width + 4.
				g.DrawRectangle(RenderUtils.BorderPen, _contentImage.LeftDeep - 5, _contentImage.TopDeepScroll - 5, _contentImage.Width + 9, _contentImage.Height + 9);
			}
        }

        protected override void Layout()
        {
            //distance from left border
            int leftPanelWidth = 0;

            //layout html control
            if (_htmlControl.Visible)
            {
                _htmlControl.Location = new Point(10, 10);
                _htmlControl.MaxWidth = Width - _htmlControl.Left - 10;
                _htmlControl.PerformLayout();
            }

            //layout custom Producteev body
            if (_producteevBody.Visible)
            {
                _producteevBody.Location = new Point(0, 0);
                _producteevBody.MaxWidth = Width - _htmlControl.Left - 10;
                _producteevBody.PerformLayout();

                int producteevLeftPanelWidth = _producteevBody.LeftPanelWidth;
                if (producteevLeftPanelWidth != -1)
                {
                    leftPanelWidth = producteevLeftPanelWidth;
                }
            }

            //set top for footer
            int footerTop = Math.Max(_htmlControl.Visible ? _htmlControl.Bottom + 5 : 0,
                                _producteevBody.Visible ? _producteevBody.Bottom : 0);

			//layout content image
			if (_contentImage.Visible)
			{
				// The image sits 8 px right of the HTML control's left edge and 4 px below the
				// lower of the HTML bottom + 5 and the Producteev bottom. For example, an HTML
				// bottom of 200 gives footerTop 205, an image top of 209, and a footer starting 10
				// px under the image.
				_contentImage.Location = new System.Drawing.Point(_htmlControl.Left + 8, footerTop + 4);
				_contentImage.MaxWidth = Width - Left - 30;
				_contentImage.PerformLayout();

				footerTop = _contentImage.Bottom + 10;
			}

            //layout footer
            _bodyFooter.Location = new Point(leftPanelWidth, footerTop);
            // The footer starts right of the Producteev left panel (0 when there is none), so it
            // does not cover the area PaintBackground fills.
            _bodyFooter.Width = Width - leftPanelWidth;
            _bodyFooter.PerformLayout();

            // The footer is always laid out last and lowest, so the container's height is its
            // bottom plus 2 px.
            Height = _bodyFooter.Bottom + 2;
        }

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
