/*
 * Hosts one jView item in a vertically scrolling control: a header that stays put while scrolling,
 * with a body and a comments panel stacked beneath it. A message label and a raw HTML view are
 * shown when no item is. ShowJViewItem swaps in a fresh image cache, records where the reader was
 * scrolled, and hands the item to the header, body and comments. It then lays out and either
 * restores that scroll position or jumps to a highlighted comment. OnLayout positions the parts
 * and sets the scrollable height. HeaderBottom marks the top of the visible content for clipping
 * and for the scroll calculations.
 */
using System;
using System.Reflection;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CommonUI;
using CommonUI.JView;
using CommonUI.LightUi;
using CommonUI.Misc;
using SolvaTra.Common.Cache;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using EltaRel.Components.JView.JsonWrap;

namespace EltaRel.UI.JView
{
  public sealed class JViewControl : ScrollableVerticalControl
  {
    // -- Fields --
    private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private readonly LightLabel _messageLabel;
    private readonly HtmlLightControl _htmlControl;
    private readonly JViewBody _jViewBody;
    private readonly JViewHeader _jViewHeader;
    private readonly JViewCommentsPanel _jViewComments;
    /// <summary>
    /// Disposed and replaced on every ShowJViewItem, and disposed and set to null on clear, so at
    /// most one cache is held.
    /// </summary>
    private DiskImageCache _imageCache;
    /// <summary>
    /// Set by the last ShowMessage; picks the error or warning colors in OnPaintBackground.
    /// </summary>
    private bool _isErrorMessage;
    /// <summary>
    /// True between ShowJViewItem and ClearJViewItem; ShowRawHtml is refused while it is set.
    /// </summary>
    private bool _isJViewItemShown;
    
    // -- Constructors --
    public JViewControl(IJViewActions jViewActions)
    {
      ArgChecker.AssertArgNotNull(jViewActions, "jViewActions");

      using (var odc = new ODC("JViewControlCtor"))
      {
        BackColor = Color.White;
        DoubleBuffered = true;
        ScrollAlwaysVisible = true;
        
        MinimumSize = HiDpiUtils.ScaleValue(new Size(200, 50));

        _messageLabel = new LightLabel(this, null, RenderUtils.Segoe11, RenderUtils.BlackColor);
        _messageLabel.Format = TextFormatFlags.WordBreak;
        _messageLabel.Visible = false;

        _htmlControl = new HtmlLightControl(this);
        _htmlControl.Visible = false;

        _jViewHeader = new JViewHeader(this, jViewActions);
        // The header ignores scrolling, so it stays at the top and its bottom edge marks where
        // scrolled content becomes visible.
        _jViewHeader.IgnoreScroll = true;

        // The body reports comment highlight requests through OnHighlighComment, which scrolls the
        // comments panel.
        _jViewBody = new JViewBody(this, jViewActions, OnHighlighComment);

        _jViewComments = new JViewCommentsPanel(this, jViewActions);
        
        odc.Successful = true;
      }
    }
    /// <summary>
    /// Bottom edge of the fixed header in scroll coordinates; content scrolled above it is hidden
    /// behind the header.
    /// </summary>
    internal int HeaderBottom { get { return _jViewHeader.BottomDeepScroll; } }
      
    // -- Methods --
    public void ShowJViewItem(IJViewJson jViewItem, string itemId, bool highlightItem, bool showLoading, bool showViewAsEmail)
    {
      using (var odc = new ODC("ShowJView"))
      {
        _log.InfoFormat("Show jView item... [TaskId: {0}] [highlight: {1}] [ShowLoading: {2}] [ShowViewEmail: {3}]", itemId, highlightItem, showLoading, showViewAsEmail);
        _isJViewItemShown = true;
        _htmlControl.Clear();
        _htmlControl.Visible = false;
        _messageLabel.Visible = false;
        _jViewComments.Visible = true;
        _imageCache.SafeDispose(false);
        _imageCache = SolvaTraContext.Context.ImageCacheManager.GetCache();

        string scrollCommentId;
        // Must run before the new item is set and laid out, because it reads positions from the
        // old layout.
        var scrollSavedPos = SaveScrollPosition(highlightItem, out scrollCommentId);

        var existingComment = jViewItem.Comments.AsSafe().FirstOrDefault(c => c.Id == itemId);
        // The creation date of the comment whose id equals itemId, or DateTime.MaxValue when no
        // comment has that id, is passed to the comments panel as its current time.
        var commentCreationDate = existingComment != null ? existingComment.CreationDate : DateTime.MaxValue;

        _jViewHeader.SetJViewItem(jViewItem, _imageCache);
        _jViewBody.SetJViewItem(jViewItem, _imageCache);
        _jViewComments.SetJViewItem(jViewItem, _imageCache, commentCreationDate);
        _jViewHeader.ShowHeaderItems(showLoading, showViewAsEmail);

        // Layout must come before AdjustScroll, which reads the new positions.
        PerformLayout();

        AdjustScroll(itemId, highlightItem, scrollCommentId, scrollSavedPos);

        Invalidate();

        odc.Successful = true;
      }
    }

    public void ClearJViewItem(bool showViewAsEmail)
    {
      try
      {
        _log.Debug("Clear jView item...");
        _isJViewItemShown = false;
        _htmlControl.Clear();
        _htmlControl.Visible = false;
        _messageLabel.Visible = false;
        _jViewHeader.ClearJViewItem();
        _jViewBody.ClearJViewItem();
        _jViewHeader.ShowHeaderItems(true, showViewAsEmail);
        _jViewComments.ClearJViewItem();
        _jViewComments.Visible = false;

        _imageCache.SafeDispose(false);
        _imageCache = null;

        // Reset to the top so the next item does not open at the old offset.
        ScrollValue = 0;
        PerformLayout();
        Invalidate();
      }
      catch (Exception ex)
      {
        _log.Error("Failed to clear jView item", ex);
      }
    }

    public void ShowHeaderItems(bool showLoading, bool showViewAsEmail)
    {
      _jViewHeader.ShowHeaderItems(showLoading, showViewAsEmail);
    }

    public void ShowMessage(string message, bool error)
    {
      ArgChecker.AssertArgNotNullOrEmpty(message, "message");

      try
      {
        _log.InfoFormat("Show message in jView... [Error: {0}] [Message: {1}]", error, message);
        
        _isErrorMessage = error;
        _messageLabel.Visible = true;
        _messageLabel.Text = message;

        PerformLayout();
        Invalidate();
      }
      catch (Exception ex)
      {
        _log.Error("Failed to show message", ex);
      }
    }

    public void ShowMessagePopup(string message, int duration, int level)
    {
      ArgChecker.AssertArgNotNullOrEmpty(message, "message");
      // Shown only while the control is visible; the integer level is cast to MessageLevel without
      // a range check.
      if (Visible)
        JViewUtils.ShowMessagePopup(this, message, duration, (MessageLevel)level);
    }

    public void ShowRawHtml(string html)
    {
      ArgChecker.AssertArgNotNullOrEmpty(html, "html");

      using (var odc = new ODC("ShowRawHtml"))
      {
        try
        {
          // Raw HTML is shown only when no jView item is displayed. Otherwise the call is logged
          // with a stack trace and ignored.
          if (!_isJViewItemShown)
          {
            _log.Info("Show raw html in jView...");
            _htmlControl.SetHtml(html, null);
            _htmlControl.Visible = true;
            PerformLayout();
            Invalidate();
            odc.Successful = true;
          }
          else
            _log.WarnFormat("Attempt to show raw html white jView item is shown: {0}", new System.Diagnostics.StackTrace());
        }
        catch (Exception ex)
        {
          _log.Error("Failed to show raw html", ex);
        }
      }
    }

    public void HandleKeyDown(Keys keyCode)
    {
      // Feeds the key through this control's own OnKeyDown, so forwarded keys get the same
      // handling as keys typed into it.
      OnKeyDown(new KeyEventArgs(keyCode));
    }

    /// <summary>
    /// Records an anchor that keeps the view steady across a refresh, but only when scrolled and
    /// not highlighting. While the body's bottom is still below the header, the anchor is the
    /// body's bottom. Otherwise it is the bottom of the topmost visible comment, whose id is
    /// returned in scrollCommentId. A result of 0 means nothing to restore.
    /// </summary>
    private int SaveScrollPosition(bool highlightItem, out string scrollCommentId)
    {
      scrollCommentId = null;
      var res = 0;
      if (ScrollValue > 0 && !highlightItem)
      {
        res = _jViewBody.Bottom - ScrollValue > HeaderBottom ? _jViewBody.BottomDeepScroll : 0;
        if (res < 1)
        {
          scrollCommentId = _jViewComments.GetCommentIdOfTopScroll();
          res = _jViewComments.GetCommentBottomDeep(scrollCommentId);
        }
      }
      return res;
    }

    private void AdjustScroll(string itemId, bool highlightItem, string scrollCommentId, int scrollSavedPos)
    {
      // A highlight request for a named item jumps to that comment and takes priority over
      // restoring the old position.
      if (!itemId.IsNullOrEmpty() & highlightItem)
        _jViewComments.ScrollToComment(itemId, true);
      else if (scrollSavedPos > 0)
      {
        var bottomDeep = _jViewBody.BottomDeepScroll;
        if (!scrollCommentId.IsNullOrEmpty())
          bottomDeep = _jViewComments.GetCommentBottomDeep(scrollCommentId);
        // Shifts the scroll by how far the anchor moved. If the anchor was saved at 300 and sits
        // at 340 after relayout, because content above grew by 40, ScrollValue grows by 40 and the
        // anchor stays at the same screen height.
        ScrollValue = bottomDeep - scrollSavedPos + ScrollValue;
      }
    }

    private void OnHighlighComment(string commentId)
    {
      _jViewComments.ScrollToComment(commentId, false);
    }

    protected override void OnMouseClick(MouseEventArgs e)
    {
      // Taking focus on click lets later key presses reach this control.
      Focus();
      base.OnMouseClick(e);
    }

    // -- Inherited methods --
    protected override void OnPaintBackground(PaintEventArgs e)
    {
      base.OnPaintBackground(e);

      try
      {
        // Draw message background
        if (_messageLabel.Visible)
        {
          Brush background = _isErrorMessage ? JViewUtils.ErrorBackground : JViewUtils.WarnBackground;
          Pen border = _isErrorMessage ? JViewUtils.ErrorBorder : JViewUtils.WarnBorder;

          // The box reaches 20 pixels past the label on each side and 10 pixels above and below
          // it.
          e.Graphics.FillRectangle(background, _messageLabel.LeftDeep - 20, _messageLabel.TopDeepScroll - 10, _messageLabel.Width + 40, _messageLabel.Height + 20);
          e.Graphics.DrawRectangle(border, _messageLabel.LeftDeep - 20, _messageLabel.TopDeepScroll - 10, _messageLabel.Width + 40, _messageLabel.Height + 20);
        }
      }
      catch (Exception ex)
      {
        _log.Error("Exception in jView paint", ex);
      }
    }

    protected override void OnLayout(LayoutEventArgs levent)
    {
      try
      {
        // Layout can be requested before the constructor has created the children; this check
        // skips it then.
        if (_jViewBody != null)
        {
          _jViewHeader.Location = new Point(Padding.Left + 3, Padding.Top + 8);
          _jViewHeader.Width = GetWidth() - _jViewHeader.Left - 10;
          _jViewHeader.PerformLayout();

          _jViewBody.Location = new Point(_jViewHeader.Left, _jViewHeader.Bottom);
          _jViewBody.Width = _jViewHeader.Width;
          // The clip starts at the header's bottom so scrolled body content is not painted over
          // the header.
          _jViewBody.ClipBounds = new Rectangle(0, _jViewHeader.BottomDeep, GetWidth(), int.MaxValue);
          _jViewBody.PerformLayout();

          if (_jViewComments.Visible)
          {
            _jViewComments.Location = new Point(_jViewHeader.Left, _jViewBody.Bottom + 5);
            _jViewComments.Width = _jViewHeader.Width;
            _jViewComments.ClipBounds = new Rectangle(0, HeaderBottom, Width, int.MaxValue);
            _jViewComments.PerformLayout();
          }

          if (_messageLabel.Visible)
          {
            // Keeps the message 70 pixels clear of the header's view-as-email item.
            _messageLabel.MaxWidth = _jViewHeader.ViewAsEmailLeft - 70;
            _messageLabel.PerformLayout();

            _messageLabel.Location = new Point(40, 30);
          }

          if (_htmlControl.Visible)
          {
            // Raw HTML goes 30 pixels below the message when one is shown, else 15 pixels from the
            // top.
            _htmlControl.Location = new Point(Padding.Left + 9, _messageLabel.Visible ? _messageLabel.Bottom + 30 : 15);
            _htmlControl.MaxWidth = Width - _htmlControl.Left - 30;
            _htmlControl.PerformLayout();
          }

          // The scrollable height is the bottom of the lowest shown part plus 15 pixels of
          // padding. HTML is checked first, then comments, then body.
          var height = (_htmlControl.Visible ? _htmlControl.BottomDeep :
                        _jViewComments.Visible ? _jViewComments.BottomDeep : _jViewBody.BottomDeep) + 15;

          ScrollClientHeight = height;
        }
      }
      catch (Exception ex)
      {
        _log.Error("Exception in jView layout", ex);
      }

      // Outside the try so the scrollbar is updated even when positioning failed.
      PerformScrollerLayout();
    }
  }
}
