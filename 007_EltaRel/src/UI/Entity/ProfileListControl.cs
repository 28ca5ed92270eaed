/*
 * A double-buffered white scrolling panel that hosts the list of profile rows built from a data
 * context. Once its handle exists it forwards the parent's mouse-wheel events to itself and draws
 * a dark gray border around itself on the parent's surface.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CommonUI.Misc;
using SolvaTra.Outlook.Common.Social;

namespace EltaRel.UI.Entity
{
    internal sealed class ProfileListControl : ScrollableVerticalControl
    {
        private readonly ProfileItemsList _profileItemsList;

        public ProfileListControl(SocialBarDataContext dataContext)
        {
            DoubleBuffered = true;
            BackColor = Color.White;

            // The list receives this control as its host and is placed inside the padding.
            _profileItemsList = new ProfileItemsList(this, dataContext);
            _profileItemsList.Location = new Point(Padding.Left, Padding.Top);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Parent must already be set when the handle is created; wheel events the parent
            // receives are replayed here so the list scrolls.
            Parent.MouseWheel += OnParentMouseWheel;
            Parent.Paint += OnParentPaint;
        }

        private void OnParentMouseWheel(object sender, MouseEventArgs args)
        {
            OnMouseWheel(args);
        }

        private void OnParentPaint(object sender, PaintEventArgs e)
        {
            // The rectangle extends one pixel past each side, so the border sits just outside this
            // control.
            ControlPaint.DrawBorder(e.Graphics, new Rectangle(Left - 1, Top - 1, Width + 2, Height + 2), Color.DarkGray, ButtonBorderStyle.Solid);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The list is disposed only on an explicit Dispose, not from a finalizer.
            if (disposing)
                _profileItemsList.Dispose();
        }
    }
}
