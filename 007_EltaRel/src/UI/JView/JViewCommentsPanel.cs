/*
 * Shows the comment thread under a jView item: a count label, one JViewComment child per comment,
 * and an add-comment link. SetJViewItem rebuilds the children from the item's comments. It first
 * orders them with ArrangeComments, which threads replies by parentId and then shortens reply
 * chains with FlattenCommentsTails. Layout stacks the children vertically with a per-level indent,
 * and PaintBackground draws the frame and the indent guide lines from the same Indent values. The
 * owning JViewControl calls ScrollToComment, GetCommentIdOfTopScroll and GetCommentBottomDeep to
 * keep or move its scroll position around the comments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using SolvaTra.Common.Cache;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using EltaRel.Components.JView.JsonWrap;
using CommonUI.LightUi;
using CommonUI.Misc;
using CommonUI;

namespace EltaRel.UI.JView
{
  internal sealed class JViewCommentsPanel : LightContainer
  {
    // -- Fields --
    private static readonly int _indent = HiDpiUtils.ScaleValue(8);

    private readonly LightLabel _commentsCountLabel;
    private readonly LightImage _addCommentImage;
    private readonly LightLabel _addCommentLabel;
    private readonly JViewControl _jViewControl;
    private readonly IJViewActions _jViewActions;

    private IJViewJson _jViewItem;

    /// <summary>
    /// Children created by SetJViewItem. The panel owns them and disposes them before each rebuild
    /// and on clear.
    /// </summary>
    private readonly List<JViewComment> _comments = new List<JViewComment>();

    // -- Constructors --

    public JViewCommentsPanel(JViewControl parent, IJViewActions jViewActions) : base(parent, true, false)
    {
      _jViewControl = parent;
      _jViewActions = jViewActions;

      _commentsCountLabel = new LightLabel(null, RenderUtils.Segoe11, RenderUtils.BlackColor);
      AddChildControl(_commentsCountLabel);

      _addCommentImage = new LightImage(CommonUI.GalleryImages.JViewImages.Comment);
      AddChildControl(_addCommentImage);

      _addCommentLabel = new LightLabel(GStrings.O_JView_Reply_Button, RenderUtils.Segoe9, RenderUtils.LinkBlueColor, true);
      _addCommentLabel.HoverFont = RenderUtils.Segoe9Underline;
      _addCommentLabel.Click += OnAddCommentClick;
      AddChildControl(_addCommentLabel);
    }

    // -- Methods --

    public void SetJViewItem(IJViewJson jViewItem, DiskImageCache imageCache, DateTime currentTime)
    {
      _jViewItem = jViewItem;

      var comments = jViewItem.Comments;
      // A null Comments array counts as zero comments, which hides the count label.
      var cnt = comments != null ? comments.Length : 0;

      _commentsCountLabel.Visible = cnt > 0;
      var singleCommentStr = jViewItem is ProducteevJViewJson ? SolvaTra.Outlook.Common.Strings.OStrings.O_ProducteevView_SingleComment : GStrings.O_JView_SingleComment;
      var countCommentsStr = jViewItem is ProducteevJViewJson ? SolvaTra.Outlook.Common.Strings.OStrings.O_ProducteevView_CommentsCount : GStrings.O_JView_CommentsCount;
      // Two or more comments format the count into the plural string, so 3 comments fill the count
      // string with 3. Exactly one comment uses the single-comment string, which zero also gets
      // while the label is hidden.
      _commentsCountLabel.Text = cnt > 1 ? string.Format(countCommentsStr, cnt) : singleCommentStr;

      // Old children are disposed before new ones are added, so repeated calls do not pile up
      // comment controls.
      DisposeAllJViewComments();

      if (comments != null)
        foreach (var aNode in ArrangeComments(jViewItem, comments))
        {
          var comment = new JViewComment(_jViewActions, ScrollToComment);
          comment.SetJViewItem(jViewItem, aNode.JViewComment, imageCache, currentTime, aNode.Indent);
          _comments.Add(comment);
          AddChildControl(comment);
        }

      // Adding comments is offered unless the item is a Producteev item or its JSON sets
      // commentNotAllowed to true. A missing flag counts as false.
      _addCommentLabel.Visible = _addCommentImage.Visible = !(jViewItem is ProducteevJViewJson) && !jViewItem.Json.TryGetBoolean("commentNotAllowed", false);
    }

    /// <summary>
    /// Orders comments into a depth-first thread. Only Minevio items are threaded through parentId;
    /// for any other item every comment is appended flat at indent 0.
    /// </summary>
    private static List<CommentNode> ArrangeComments(IJViewJson jViewItem, IEnumerable<ICommentJson> jViewComments)
    {
      var res = new List<CommentNode>();
      foreach (var aComment in jViewComments)
      {
        var indent = 0;
        var pos = 0;
        // When parentId is 0 or matches no comment, the lookup yields null and the comment is
        // appended at the end at indent 0.
        var parent = jViewItem is MinevioJViewJson ? JViewUtils.GetCommentById(jViewItem.Json, aComment.Json.TryGetLong("parentId", 0)) : null;
        if (parent != null)
        {
          // Finds the parent's node, which relies on the parent having been inserted earlier, so
          // each parent has to come before its replies in the input.
          for (; pos < res.Count && res[pos].JViewComment.Json != parent; pos++) { }
          indent = res[pos].Indent + 1;
          pos++;
          if (pos < res.Count)
          {
            // Skips past the parent's deeper descendants and any earlier-dated siblings, so
            // replies sit in createDate order, each after its older siblings' subtrees. With [A at
            // 0, B at 1] where B replies to A, a later reply C to A gives [A0, B1, C1], and an
            // earlier C gives [A0, C1, B1].
            while (pos < res.Count &&
                  (res[pos].Indent > indent || (res[pos].Indent == indent && res[pos].JViewComment.Json.TryGetLong("createDate") < aComment.Json.TryGetLong("createDate"))))
              pos++;
          }
        }
        else { pos = res.Count; }
        res.Insert(pos, new CommentNode(indent, aComment));
      }

      FlattenCommentsTails(res);

      return res;
    }

    /// <summary>
    /// Flattens the ends of reply chains. Wherever the indent drops by more than one level between
    /// neighbours, with the end of the list counting as indent 0, it walks back up the run of nodes
    /// whose indents step down by one each. It then gives that run the indent of its first reply.
    /// For example, indents [0,1,2,3,0] become [0,1,1,1,0]: at i=4 the drop is 3, the walk reaches
    /// index 1, and indices 2 and 3 take indent 1.
    /// </summary>
    private static void FlattenCommentsTails(List<CommentNode> list)
    {
      if (list.Count > 0)
      {
        CommentNode prev = list[0];
        // Runs up to list.Count inclusive so the last node is compared with an implied indent of
        // 0.
        for (int i = 1; i <= list.Count; i++)
        {
          if (prev != null)
          {
            int diff = prev.Indent - (i < list.Count ? list[i].Indent : 0);
            if (diff > 1)
            {
              int reachIndex = i - 1;
              for (int j = 1; j <= diff; j++)
              {
                // Stops at the first node that is not exactly one level above the node after it,
                // so only a straight chain is flattened.
                if (list[i - j - 1].Indent != list[i - 1].Indent - j) break;
                reachIndex = i - j;
              }
              for (int p = reachIndex + 1; p < i; p++)
                list[p].Indent = list[reachIndex].Indent;
            }
          }
          prev = i < list.Count ? list[i] : null;
        }
      }
    }

    /// <summary>
    /// Drops the item and disposes the comment controls. The count label and add link keep their
    /// last visibility.
    /// </summary>
    public void ClearJViewItem()
    {
      _jViewItem = null;
      DisposeAllJViewComments();
    }

    /// <summary>
    /// Scrolls the parent so the first comment with this id sits 10 pixels below the header bottom,
    /// then highlights it. An unknown id changes nothing. The cast requires the parent to be a
    /// ScrollableVerticalControl.
    /// </summary>
    public void ScrollToComment(string id, bool longHighlight)
    {
      foreach (var comment in _comments)
      {
        if (comment.Id == id)
        {
          ((ScrollableVerticalControl)GetParentControl()).ScrollValue = comment.TopDeep - _jViewControl.HeaderBottom - 10;
          comment.Hightlight(longHighlight);
          InvalidateUi(true);
          break;
        }
      }
    }

    /// <summary>
    /// Returns the id of the first comment, in display order, whose bottom is below the header,
    /// meaning the topmost comment still at least partly visible. Returns null when there is none.
    /// </summary>
    public string GetCommentIdOfTopScroll()
    {
      if (_comments != null)
        foreach (var comment in _comments)
        {
          if (comment.BottomDeepScroll > _jViewControl.HeaderBottom)
            return comment.Id;
        }
      return null;
    }

    /// <summary>
    /// Returns the scrolled bottom of the comment with this id, or 0 when none matches; callers
    /// treat 0 as no saved position.
    /// </summary>
    public int GetCommentBottomDeep(string id)
    {
      if (_comments != null)
        foreach (var comment in _comments)
        {
          if (comment.Id == id)
            return comment.BottomDeepScroll;
        }
      return 0;
    }

    // -- Event Handlers --

    private void OnAddCommentClick(LightComponent control, LightMouseEventArgs e)
    {
      _jViewActions.AddComment(_jViewItem, null);
    }

    // -- Inherited methods --

    protected override void PaintBackground(Graphics g, Rectangle clipRectangle)
    {
      // The frame starts 8 pixels below the count label when it is shown, otherwise 8 pixels above
      // the add-comment image.
      var top = _commentsCountLabel.Visible
        ? _commentsCountLabel.BottomDeepScroll + HiDpiUtils.ScaleValue(8)
        : _addCommentImage.TopDeepScroll - HiDpiUtils.ScaleValue(8);
      // Height is reduced by the count label's area so the frame ends at the panel bottom.
      var height = Height - (_commentsCountLabel.Visible ? _commentsCountLabel.Bottom + HiDpiUtils.ScaleValue(8) : 0);
      g.FillRectangle(JViewUtils.JViewBackground, LeftDeep, top, Width - 1, height - 1);
      g.DrawRectangle(RenderUtils.BorderPen, LeftDeep, top, Width - 1, height - 1);

      for (int i = 0; i < _comments.Count; i++)
        if (_comments[i].Indent > 0 && IsComponentVisible(_comments[i]))
        {
          // Highlight indents
          var comment = _comments[i];
          var prevAbove = i > 0 ? _comments[i - 1] : comment;
          var x = comment.LeftDeep - HiDpiUtils.ScaleValue(10);
          var y = comment.TopDeepScroll;
          var yEnd = comment.BottomDeepScroll - HiDpiUtils.ScaleValue(5);
          // Each visible reply gets a short horizontal tick 16 pixels below its top, starting 10
          // pixels left of the comment.
          g.DrawLine(JViewUtils.IndentPen, x, y + HiDpiUtils.ScaleValue(16), x + HiDpiUtils.ScaleValue(6), y + HiDpiUtils.ScaleValue(16));
          // Draws one vertical line per indent level, stepping left by _indent. Outer levels
          // extend 20 pixels upward to join the lines of the comment above. So does the innermost
          // level when the comment above is at the same or a deeper level.
          for (var j = 0; j < comment.Indent; j++)
            g.DrawLine(JViewUtils.IndentPen, x - _indent * j, y - ((j > 0 || (prevAbove != comment && prevAbove.Indent >= comment.Indent)) ? HiDpiUtils.ScaleValue(20) : 0), x - _indent * j, yEnd);
        }


    }

    protected override void Layout()
    {
      int cur = HiDpiUtils.ScaleValue(8);
      int left = HiDpiUtils.ScaleValue(10);
      // Stacks from the top: the count label, then the visible comments shifted right by Indent
      // times _indent, then the add-comment image with its label beside it.
      if (_commentsCountLabel.Visible)
      {
        _commentsCountLabel.Location = new Point(left, cur);
        _commentsCountLabel.PerformLayout();
        cur = _commentsCountLabel.Bottom + HiDpiUtils.ScaleValue(18);
      }

      foreach (var comment in _comments)
        if (comment.Visible)
        {
          int commentLeft = comment.Indent * _indent;
          comment.Location = new Point(left + commentLeft, cur);
          // Leaves room for the indent and a 6 pixel right margin.
          comment.Width = Width - left - commentLeft - 6;
          comment.PerformLayout();
          cur = comment.Bottom + HiDpiUtils.ScaleValue(15);
        }

      _addCommentImage.Location = new Point(left, cur);
      _addCommentLabel.Location = new Point(_addCommentImage.Right + 1, _addCommentImage.Top + 1);

      // Ends 8 pixels below the add-comment image when it is shown. Otherwise the height is the
      // stacked height, or 0 when nothing was laid out and cur is still 8, so the panel takes no
      // space.
      Height = _addCommentImage.Visible ? _addCommentImage.Bottom + HiDpiUtils.ScaleValue(8) : cur > HiDpiUtils.ScaleValue(8) ? cur : 0;
    }

    private void DisposeAllJViewComments()
    {
      foreach (var comment in _comments)
        comment.Dispose();
      _comments.Clear();
    }

    private sealed class CommentNode
    {
      /// <summary>
      /// Settable because FlattenCommentsTails rewrites it after insertion.
      /// </summary>
      public int Indent { get; set; }
      public ICommentJson JViewComment { get; private set; }

      public CommentNode(int indent, ICommentJson jViewComment)
      {
        Indent = indent;
        JViewComment = jViewComment;
      }

      public override string ToString()
      {
        return string.Format("Indent: {0}, Comment: {1}", Indent, JViewComment.Json);
      }
    }
  }
}
