/*
 * Hosts an AttachmentsList inside a vertically scrolling control and forwards SetAttachments and
 * CheckClose to it. On each layout, the list is pinned at the origin and given the available
 * width, and its bottom becomes the scrollable height. Mouse-wheel events from the parent are
 * routed here once the handle exists.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CommonUI.Misc;
using SolvaTra.Common.Utilities;

namespace EltaRel.UI.Attachments
{
    internal sealed class AttachmentsListControl : ScrollableVerticalControl
    {
        private readonly AttachmentsList _attachmentsList;

        public AttachmentsListControl()
        {
            DoubleBuffered = true;
            ScrollAlwaysVisible = true;
            BackColor = System.Drawing.Color.White;

            _attachmentsList = new AttachmentsList(this);
        }

        public void SetAttachments(List<Tuple<string, string>> attachments)
        {
            _attachmentsList.SetAttachments(attachments);
        }

        public bool CheckClose()
        {
            return _attachmentsList.CheckClose();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Parent must be set when the handle is created; wheel events over the parent then
            // scroll this control.
            Parent.MouseWheel += OnParentMouseWheel;
        }

        private void OnParentMouseWheel(object sender, MouseEventArgs args)
        {
            OnMouseWheel(args);
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            // Layout can be raised while the constructor is still setting properties, before the
            // list field is assigned.
            if (_attachmentsList != null)
            {
                _attachmentsList.Location = new System.Drawing.Point(0, 0);
                _attachmentsList.Width = GetWidth();
                _attachmentsList.PerformLayout();
                ScrollClientHeight = _attachmentsList.Bottom;
            }

            base.OnLayout(levent);
        }
    }
}
