/*
 * Shows a bordered panel with a clip image and a list of attachments, each drawn as an icon beside
 * a link-styled name label. SetJViewItem creates one icon/label pair per attachment and keeps the
 * pairs in _attachments. Layout then stacks the pairs top to bottom and sizes the container to fit
 * them. A click on a name opens the URL held in that label's Tag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CommonUI;
using CommonUI.LightUi;
using SolvaTra.Common.Utilities;
using EltaRel.Components.JView.JsonWrap;
using EltaRel.Properties;

namespace EltaRel.UI.JView
{
	/// <summary>
	/// Represents attachments list for a given task or comment
	/// </summary>
	internal sealed class JViewAttachments : LightContainer
	{
		private readonly LightImage _clipImage;
		/// <summary>
		/// Item1 is the attachment's icon and Item2 its name label, kept together so Layout can
		/// place each label to the right of its own icon.
		/// </summary>
		private readonly List<Tuple<LightImage, LightLabel>> _attachments;

		public JViewAttachments() : base(false, false)
		{
			_attachments = new List<Tuple<LightImage, LightLabel>>();

			//init children controls 
			_clipImage = new LightImage(CachedResources.Clip, false) { Top = 3 };
			AddChildControl(_clipImage);
		}

		/// <summary>
		/// Each new pair is added to the ones already held. The attachment's Url goes into the
		/// label's Tag so the shared static click handler can read it back.
		/// </summary>
		public void SetJViewItem(IAttachmentJson[] attachmentsData)
		{
			foreach (var attach in attachmentsData)
			{
				var attachImage = new LightImage(attach.Icon, false);
				AddChildControl(attachImage);

				var attachName = new LightLabel(attach.Name, RenderUtils.Segoe8, RenderUtils.LinkBlueColor, true)
				{
					Format = TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl,
					HoverFont = RenderUtils.Segoe8Underline,
					Tag = attach.Url
				};
				attachName.Click += OnAttachmentClick;
				AddChildControl(attachName);

				_attachments.Add(Tuple.Create(attachImage, attachName));
			}
		}

		private static void OnAttachmentClick(LightComponent control, LightMouseEventArgs e)
		{
			CommonUtils.OpenUrlSafe(control.Tag as string);
		}

		#region Overrides

		protected override void PaintBackground(Graphics g, Rectangle clipRectangle)
		{
			g.FillRectangle(JViewUtils.LightBackground, LeftDeep + 3, TopDeepScroll, Width - 4, Height - 1);
			g.DrawRectangle(RenderUtils.BorderPen, LeftDeep + 3, TopDeepScroll, Width - 4, Height - 1);
		}

		/// <summary>
		/// Rows start at y = 10 with icons at x = 25. Each next row starts 5 px below the taller of
		/// icon and label, so an icon bottom of 26 and a label bottom of 40 put the next row at 45.
		/// With no attachments the size becomes 0 × 15.
		/// </summary>
		protected override void Layout()
		{
			int top = 10;

			//maximum right border area
			int right = 0;

			//layout attachments
			foreach (var attach in _attachments)
			{
				attach.Item1.Location = new Point(25, top);
				attach.Item2.Location = new Point(attach.Item1.Right + 3, top);
				// The label's MaxWidth is the space right of its left edge minus 5 px, so
				// PerformLayout wraps a long name before Bottom is read.
				attach.Item2.MaxWidth = MaxWidth - attach.Item2.Left - 5;
				attach.Item2.PerformLayout();

				right = Math.Max(right, attach.Item2.Right + 10);
				top = Math.Max(attach.Item1.Bottom, attach.Item2.Bottom) + 5;
			}

			//update size
			Width = right;
			Height = top + 5;
		}

		#endregion
	}
}
