/*
 * Shows contact details as label/value rows for title, phone, department and company, plus an
 * optional quoted status with a time line beneath it. UpdateData copies values from a
 * SocialBarDataContext and hides rows whose values are empty. Layout stacks the visible rows and
 * then the status block, and sizes the scroll area to fit. Paint draws a shaded band with border
 * lines behind the status. Clicking the time line opens the status URL when one was supplied.
 */
using System;
using System.Collections.Generic;
using CommonUI;
using CommonUI.LightUi;
using CommonUI.Misc;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common.Social;
using Strings = SolvaTra.Outlook.Common.Strings.OStrings;

namespace EltaRel.UI.Full
{
  internal sealed class InfoControl : DataControlBase
  {
    /// <summary>
    /// Static, so every instance shares one brush for the status band.
    /// </summary>
    private static readonly System.Drawing.Brush _statusBackground = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(250, 250, 250));
    private readonly LightLabel _statusLabel;
    private readonly LightLabel _statusTimeLabel;
    /// <summary>
    /// Updated only when a status is present; a null status leaves the previous value, but the time
    /// label is hidden then.
    /// </summary>
    private Uri _statusUrl;
    /// <summary>
    /// LayoutItems stacks rows in this dictionary's enumeration order; the keys are the fixed
    /// strings passed to CreateLabel.
    /// </summary>
    private readonly Dictionary<string, LightLabelDual> _infoLabels = new Dictionary<string, LightLabelDual>();

    public InfoControl(ScrollableVerticalControl parent) : base(parent, true)
    {
      CreateLabel(Strings.O_SocialBar_Full_TopPanel_InfoControl_Title_Label, "Title");
      CreateLabel(Strings.O_SocialBar_Full_TopPanel_InfoControl_Phone_Label, "Phone");
      CreateLabel(Strings.O_SocialBar_Full_TopPanel_InfoControl_Department_Label, "Department");
      CreateLabel(Strings.O_SocialBar_Full_TopPanel_InfoControl_Company_Label, "Company");

      _statusLabel = new LightLabel(null, RenderUtils.Segoe8, RenderUtils.BlackColor, false);
      _statusLabel.Format = System.Windows.Forms.TextFormatFlags.EndEllipsis | System.Windows.Forms.TextFormatFlags.TextBoxControl |
                            System.Windows.Forms.TextFormatFlags.WordBreak;
      // Together with the word-break and end-ellipsis flags, a long status wraps and is cut off
      // with an ellipsis once it reaches 300 px.
      _statusLabel.MaxHeight = 300;
      _statusLabel.Visible = false;

      _statusTimeLabel = new LightLabel(null, RenderUtils.Segoe6Half, System.Drawing.Color.Gray, false);
      _statusTimeLabel.Visible = false;
      _statusTimeLabel.Click += OnStatusTimeLabelClick;
      // The underline on hover makes the time line look like a link.
      _statusTimeLabel.HoverFont = RenderUtils.Segoe6HalfUnderline;

      AddChildControl(_statusLabel);
      AddChildControl(_statusTimeLabel);
    }

    /// <summary>
    /// Hides every row first, so values from a previous contact do not remain. Each row is shown
    /// again only when its value is non-empty.
    /// </summary>
    public override void UpdateData(SocialBarDataContext dataContext)
    {
      // Clear data
      foreach (KeyValuePair<string, LightLabelDual> pair in _infoLabels)
      {
        pair.Value.Visible = false;
      }

      // Hide controls if their data are missing. Otherwise, fill controls with data.

      LightLabelDual label = _infoLabels["Title"];
      if (!dataContext.ContactTitle.IsNullOrEmpty())
      {
        label.Text2 = dataContext.ContactTitle;
        label.Visible = true;
      }

      label = _infoLabels["Phone"];
      if (!dataContext.ContactPhone.IsNullOrEmpty())
      {
        label.Text2 = dataContext.ContactPhone;
        label.Visible = true;
      }

      label = _infoLabels["Department"];
      if (!dataContext.ContactDepartment.IsNullOrEmpty())
      {
        label.Text2 = dataContext.ContactDepartment;
        label.Visible = true;
      }

      label = _infoLabels["Company"];
      if (!dataContext.ContactCompany.IsNullOrEmpty())
      {
        label.Text2 = dataContext.ContactCompany;
        label.Visible = true;
      }

      if (dataContext.ContactStatus != null)
      {
        _statusLabel.Visible = true;
        // A lone & is taken as a mnemonic prefix by WinForms text drawing, so &amp; becomes && to
        // show one ampersand, and &nbsp; becomes a space before the HTML is stripped. For example,
        // Tom &amp; Jerry is displayed as "Tom & Jerry" inside quotes.
        _statusLabel.Text = $"\"{CommonUtils.StripHtml(dataContext.ContactStatus.Text.Replace("&amp;", "&&").Replace("&nbsp;", " "), false)}\"";

        _statusTimeLabel.Visible = true;
        _statusTimeLabel.Text = dataContext.ContactStatus.Time.ToNiceDateString(true);
        // The short relative text is shown, and the full date/time pattern "F" goes into the
        // tooltip.
        _statusTimeLabel.TooltipText = dataContext.ContactStatus.Time.ToString("F");
        if (!dataContext.ContactStatus.ProviderName.IsNullOrEmpty())
        {
          _statusTimeLabel.Text += " - " + dataContext.ContactStatus.ProviderName;
        }

        if (dataContext.ContactStatus.StatusUri != null)
        {
          _statusUrl = dataContext.ContactStatus.StatusUri;
          // HandleMouse gates clicks, so the time line reacts only when a status URL exists.
          _statusTimeLabel.HandleMouse = true;
        }
        else
        {
          _statusUrl = null;
          _statusTimeLabel.HandleMouse = false;
        }
      }
      else
      {
        _statusLabel.Visible = false;
        _statusTimeLabel.Visible = false;
      }
    }

    private void OnStatusTimeLabelClick(LightComponent lightControl, LightMouseEventArgs lightMouseEventArgs)
    {
      // Only the left button opens the URL.
      if (lightMouseEventArgs.Button == System.Windows.Forms.MouseButtons.Left)
      {
        CommonUtils.OpenUrlSafe(_statusUrl);
      }
    }

    /// <summary>
    /// Draws the band from 5 scaled pixels above the status to just below the time label, between x
    /// = 1 and width − 2. It is painted before base.Paint so the labels draw on top of it.
    /// </summary>
    protected override void Paint(System.Drawing.Graphics g, System.Drawing.Rectangle clipRectangle)
    {
      if (_statusLabel.Visible)
      {
        g.FillRectangle(_statusBackground, 1, _statusLabel.TopDeepScroll - HiDpiUtils.ScaleValue(5), GetWidth() - 2,
                        _statusTimeLabel.Bottom - _statusLabel.Top + 2 * HiDpiUtils.ScaleValue(5));
        g.DrawLine(RenderUtils.BorderPen, 1, _statusLabel.TopDeepScroll - HiDpiUtils.ScaleValue(5), GetWidth() - 2,
                   _statusLabel.TopDeepScroll - HiDpiUtils.ScaleValue(5));
        g.DrawLine(RenderUtils.BorderPen, 1, _statusTimeLabel.BottomDeepScroll + HiDpiUtils.ScaleValue(4), GetWidth() - 2,
                   _statusTimeLabel.BottomDeepScroll + HiDpiUtils.ScaleValue(4));
      }

      base.Paint(g, clipRectangle);
    }

    /// <summary>
    /// Lays out first with the scrollbar hidden. If SetScrollClientHeight reports that the
    /// scrollbar has just appeared, the usable width has shrunk, so wrapped rows and the status are
    /// laid out again to get the new height.
    /// </summary>
    protected override void Layout()
    {
      if (Visible)
      {
        Size = _parent.Size;
        Scrollable.ScrollVisible = false;
        var scrollLayoutHeight = LayoutItems();
        if (SetScrollClientHeight(scrollLayoutHeight))
        {
          // Scrollbar has been shown
          scrollLayoutHeight = LayoutItems();
          SetScrollClientHeight(scrollLayoutHeight);
        }
      }
    }

    /// <summary>
    /// Returns the content height. The first visible row sits at y = 6 and each following row 3
    /// below the previous one's bottom. With no rows and no status, the result is 10 scaled pixels.
    /// With a status, it is the time label's bottom plus 8 unscaled pixels.
    /// </summary>
    private int LayoutItems()
    {
      LightLabelDual lastInfoLabel = null;
      foreach (KeyValuePair<string, LightLabelDual> pair in _infoLabels)
      {
        if (pair.Value.Visible)
        {
          pair.Value.Location = new System.Drawing.Point(HiDpiUtils.ScaleValue(3),
                                                         lastInfoLabel != null ? lastInfoLabel.Bottom + HiDpiUtils.ScaleValue(3) : HiDpiUtils.ScaleValue(6));

          pair.Value.Size = new System.Drawing.Size(GetWidth() - HiDpiUtils.ScaleValue(6), pair.Value.Height);
          pair.Value.PerformLayout();
          lastInfoLabel = pair.Value;
        }
      }

      var lastYpos = lastInfoLabel != null ? lastInfoLabel.Bottom + HiDpiUtils.ScaleValue(15) : HiDpiUtils.ScaleValue(10);

      if (_statusLabel.Visible)
      {
        _statusLabel.Location = new System.Drawing.Point(HiDpiUtils.ScaleValue(3), lastYpos);
        _statusLabel.MaxWidth = GetWidth() - 2;
        _statusLabel.PerformLayout();

        _statusTimeLabel.Location = new System.Drawing.Point(HiDpiUtils.ScaleValue(5), _statusLabel.Bottom + HiDpiUtils.ScaleValue(3));
        _statusTimeLabel.MaxWidth = GetWidth() - 2;
        _statusTimeLabel.PerformLayout();
        return _statusTimeLabel.Bottom + 8;
      }

      return lastYpos;
    }

    /// <summary>
    /// The title column is fixed at 80 scaled pixels and the value stays null until UpdateData
    /// fills it. Each dicKey must be unique, because Dictionary.Add throws on a duplicate key.
    /// </summary>
    private void CreateLabel(string title, string dicKey)
    {
      LightLabelDual label = new LightLabelDual(title, null, RenderUtils.Segoe8Bold, RenderUtils.Segoe8, RenderUtils.LightBlackColor,
                                                RenderUtils.BlackColor);
      label.Text1Width = HiDpiUtils.ScaleValue(80);
      label.Text1Margin = HiDpiUtils.ScaleValue(5);
      label.IgnoreImplicitClipBounds = true;
      _infoLabels.Add(dicKey, label);

      AddChildControl(label);
    }
  }
}
