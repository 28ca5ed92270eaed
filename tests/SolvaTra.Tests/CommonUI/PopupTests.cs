using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CommonUI.Misc;
using Xunit;

namespace SolvaTra.Tests.CommonUI
{
    public class PopupTests
    {
        private sealed class KeyPopup : PopupForm
        {
            public void Press(Keys key)
            {
                OnKeyDown(new KeyEventArgs(key));
            }
        }

        [Fact]
        public void PopupOpensAtOwnerPointAndClosesOnCloseKeyOnly()
        {
            using (var owner = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(100, 100), Size = new Size(300, 300) })
            {
                owner.Show();
                var popup = new KeyPopup { Size = new Size(50, 50) };
                popup.ShowPopup(owner, 10, 20);

                Assert.True(popup.Visible);
                Assert.Equal(owner.PointToScreen(new Point(10, 20)), popup.Location);

                popup.Press(Keys.A);
                Assert.False(popup.IsDisposed);

                popup.Press(Keys.Escape);
                Assert.True(popup.IsDisposed);
            }
        }

        [Fact]
        public void ClickOutsideClosesThePopupAndClickInsideDoesNot()
        {
            using (var owner = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(100, 100), Size = new Size(300, 300) })
            {
                owner.Show();
                var popup = new KeyPopup { Size = new Size(60, 60) };
                popup.ShowPopup(owner, 50, 50);
                var click = Message.Create(owner.Handle, 0x0201, System.IntPtr.Zero, System.IntPtr.Zero);

                Cursor.Position = new Point(popup.Left + 5, popup.Top + 5);
                ((IMessageFilter)popup).PreFilterMessage(ref click);
                Assert.False(popup.IsDisposed);

                Cursor.Position = new Point(popup.Right + 40, popup.Bottom + 40);
                ((IMessageFilter)popup).PreFilterMessage(ref click);
                Assert.True(popup.IsDisposed);
            }
        }

        [Fact]
        public void ListDropDownReportsThePickedOptionAndCloses()
        {
            var picked = new List<string>();
            var dropDown = new PopupListDropDown<int>((index, value) => picked.Add(index + ":" + value));
            dropDown.SetOptions(new List<ListItem<int>> { new ListItem<int>("one", 1), new ListItem<int>("two", 2) });
            dropDown.ShowPopup(null, 0, 0);

            dropDown.SelectOption(1);

            Assert.Equal(new[] { "1:2" }, picked);
            Assert.True(dropDown.IsDisposed);
        }
    }
}
