/*
 * Abstract base for feed rows. It is a LightContainer that subclasses fill through SetData and
 * arrange in Layout, with virtual no-op hooks for clearing, selection and input; FeedEmailItem
 * overrides all of these hooks. Paint draws a separator line under each row not flagged IsLast.
 */
using System;
using System.Drawing;
using CommonUI;
using CommonUI.LightUi;
using SolvaTra.Common.Objects.SearchResults;
using SolvaTra.Common.Win32;

namespace EltaRel.UI.SearchFeeds
{
    internal abstract class FeedItemBase : LightContainer
    {
        private IntPtr _explorerHandle;
        protected bool _isLast;

        protected FeedItemBase()
            : base(false, false)
        {
        }

        public abstract void SetData(SearchResultItem feedItem);

        public bool IsLast
        {
            get { return _isLast; }
            set { _isLast = value; }
        }

        public virtual void ClearData()
        {
        }

        public virtual void ClearSelectedItem()
        {
        }

        /// <summary>
        /// The default input hooks report that the row did not handle the input.
        /// </summary>
        public virtual bool HandleMouseClick(LightMouseEventArgs e, bool isSearch, IntPtr explorerHandle)
        {
            return false;
        }

        public virtual bool HandleKeyDown(VirtualKeys keyCode, IntPtr explorerHandle)
        {
            return false;
        }

        protected override void Paint(Graphics g, Rectangle clipRectangle)
        {
            if (!_isLast)
            {
                // The separator runs along BottomDeepScroll from Left + 2 to Right - 5.
                g.DrawLine(RenderUtils.BorderPen, Left + 2, BottomDeepScroll, Right - 5, BottomDeepScroll);
            }

            base.Paint(g, clipRectangle);
        }
    }
}
