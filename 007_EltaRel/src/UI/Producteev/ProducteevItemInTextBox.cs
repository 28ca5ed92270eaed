/*
 * Shows a chosen Producteev item inline as a row of an optional icon label, the item's name and a
 * change link. Layout sizes the row around these labels, and clicks on the link are re-raised as
 * ChangeClicked with this control as sender.
 */
using System;
using System.Drawing;
using System.Globalization;
using CommonUI;
using CommonUI.LightUi;
using SolvaTra.Common.Objects.Producteev;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;

namespace EltaRel.UI.Producteev
{
	internal sealed class ProducteevItemInTextBox : LightContainer
	{
		private readonly ProducteevObjectBase _item;
		private readonly LightLabel _placeIcon;
		private readonly LightLabel _captionLabel;
		private readonly LightLabel _changeLink;

		public event Action<object, LightMouseEventArgs> ChangeClicked;

		public ProducteevItemInTextBox(ProducteevObjectBase item)
            : base(true, false)
		{
			_item = item;

			// An Icon of 0 means no icon label is created, and Layout then uses a 3 px scaled
			// margin in its place.
			if (item.Icon != 0)
			{
				_placeIcon = new LightLabel(item.Icon.ToString(CultureInfo.InvariantCulture), RenderUtils.ProducteevFont13, item.IconColor, false);
				AddChildControl(_placeIcon);
			}

			_captionLabel = new LightLabel(item.Name, RenderUtils.Segoe8, Color.Empty, false);
			// Shows a tooltip when Layout's MaxWidth trims the name.
			_captionLabel.ShowTooltipOnTrimmedText = true;
			AddChildControl(_captionLabel);

			_changeLink = new LightLabel(GStrings.G_ChangeContainer, RenderUtils.Segoe8, Color.Empty, true);
			_changeLink.HoverFont = RenderUtils.Segoe8Underline;
			_changeLink.Color = RenderUtils.LinkBlueColor;
			AddChildControl(_changeLink);
			_changeLink.PerformLayout();
			_changeLink.Click += OnChangeClicked;
		}

		protected override void Disposed()
		{
			base.Disposed();
			// Clears subscribers so the disposed control keeps no references to their handlers.
			ChangeClicked = null;
		}

		public ProducteevObjectBase ProducteevItem
		{
			get { return _item; }
		}

		protected override void Layout()
		{
			int height = Math.Max(_captionLabel.Font.Height, (_placeIcon != null) ? _placeIcon.Height : 0);
			// Rounds the height up to an even number, so 13 becomes 14 and the children centre on
			// whole pixels.
			height += height%2;
			Height = height;

			var addWidth = _changeLink.Width + ((_placeIcon != null) ? _placeIcon.Width : HiDpiUtils.ScaleValue(3));

			if (_placeIcon != null)
			{
				_placeIcon.Top = ((Height - _placeIcon.Height)/2);
				_placeIcon.Left = HiDpiUtils.ScaleValue(3);
			}

			_captionLabel.Left = ((_placeIcon != null) ? _placeIcon.Right : HiDpiUtils.ScaleValue(3));
			// The name gets whatever width is left after the link and the icon or margin, so the
			// link always fits inside MaxWidth.
			_captionLabel.MaxWidth = MaxWidth - addWidth;
			_captionLabel.PerformLayout();
			_captionLabel.Top = ((Height - _captionLabel.Height)/2);

			_changeLink.Left = _captionLabel.Right;
			_changeLink.Top = ((Height - _changeLink.Height)/2);

			// The row is exactly as wide as the name plus the link and the icon or margin.
			Width = _captionLabel.Width + addWidth;
		}

		private void OnChangeClicked(LightComponent lightControl, LightMouseEventArgs e)
		{
			if (ChangeClicked != null)
			{
				ChangeClicked(this, e);
			}
		}
	}
}
