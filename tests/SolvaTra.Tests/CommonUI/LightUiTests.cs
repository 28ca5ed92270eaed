using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CommonUI.LightUi;
using CommonUI.Misc;
using Xunit;

namespace SolvaTra.Tests.CommonUI
{
    public class LightUiTests
    {
        private sealed class Host : ScrollableVerticalControl
        {
            public void MoveMouse(int x, int y)
            {
                OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, x, y, 0));
            }

            public void ClickAt(int x, int y)
            {
                OnMouseClick(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
            }

            public void PaintAll()
            {
                using (var bitmap = new Bitmap(Width, Height))
                using (var g = Graphics.FromImage(bitmap))
                {
                    OnPaint(new PaintEventArgs(g, ClientRectangle));
                }
            }
        }

        private sealed class Box : LightContainer
        {
            private readonly string _name;
            private readonly List<string> _log;

            public Box(string name, List<string> log, Control host = null)
                : base(host)
            {
                _name = name;
                _log = log;
            }

            public int Layouts { get; private set; }

            protected override void Layout()
            {
                Layouts++;
                base.Layout();
            }

            protected override void PaintBackground(Graphics g, Rectangle clipRectangle)
            {
                _log.Add(_name + ".bg");
            }

            protected override void Paint(Graphics g, Rectangle clipRectangle)
            {
                _log.Add(_name);
                base.Paint(g, clipRectangle);
            }
        }

        [Fact]
        public void ParentPaintsBeforeItsVisibleChildrenInOrderAndClipsThem()
        {
            var log = new List<string>();
            using (var host = new Host { Size = new Size(200, 200) })
            {
                var root = new Box("root", log, host) { Size = new Size(200, 100) };
                root.AddChildControl(new Box("a", log) { Location = new Point(0, 0), Size = new Size(50, 20) });
                root.AddChildControl(new Box("hidden", log) { Visible = false });
                root.AddChildControl(new Box("outside", log) { Location = new Point(0, 150), Size = new Size(50, 20) });
                root.AddChildControl(new Box("b", log) { Location = new Point(0, 50), Size = new Size(50, 20) });

                host.PaintAll();

                Assert.Equal(new[] { "root.bg", "root", "a.bg", "a", "b.bg", "b" }, log);
            }
        }

        [Fact]
        public void HostLayoutLaysOutChildrenTheContainerDidNotLayOut()
        {
            using (var host = new Host { Size = new Size(200, 200) })
            {
                var root = new Box("root", new List<string>(), host);
                var child = new Box("child", new List<string>());
                root.AddChildControl(child);

                host.PerformLayout();

                Assert.Equal(1, root.Layouts);
                Assert.Equal(1, child.Layouts);
            }
        }

        [Fact]
        public void HitTestingAndHoverFollowTheScrolledPosition()
        {
            using (var host = new Host { Size = new Size(200, 100) })
            {
                var root = new Box("root", new List<string>(), host) { Size = new Size(200, 500) };
                var label = new LightLabel("Open", SystemFonts.DefaultFont, Color.Black, true) { Location = new Point(10, 300) };
                label.Click += (c, e) => { };
                root.AddChildControl(label);
                host.ScrollClientHeight = 500;
                host.ScrollValue = 250;

                Assert.Equal(50, label.TopDeepScroll);
                Assert.True(label.IsMouseInControl(new Point(12, 52)));
                Assert.False(label.IsMouseInControl(new Point(12, 302)));

                host.MoveMouse(12, 52);
                Assert.True(label.IsHovered);
                Assert.Equal(Cursors.Hand, host.Cursor);

                host.MoveMouse(150, 95);
                Assert.False(label.IsHovered);
                Assert.Equal(Cursors.Default, host.Cursor);
            }
        }

        [Fact]
        public void ClickReachesTheChildUnderTheMouseAndHandledStopsTheContainer()
        {
            using (var host = new Host { Size = new Size(200, 200) })
            {
                var clicks = new List<string>();
                var root = new LightContainer(host) { Size = new Size(200, 200), HandleMouse = true };
                root.Click += (c, e) => clicks.Add("root");
                var first = new LightLabel("first", SystemFonts.DefaultFont, Color.Black, true) { Location = new Point(0, 0) };
                first.Click += (c, e) => clicks.Add("first");
                var second = new LightLabel("second", SystemFonts.DefaultFont, Color.Black, true) { Location = new Point(0, 100) };
                second.Click += (c, e) =>
                {
                    clicks.Add("second");
                    e.Handled = true;
                };
                root.AddChildControl(first);
                root.AddChildControl(second);

                host.ClickAt(2, 2);
                host.ClickAt(2, 102);

                Assert.Equal(new[] { "first", "root", "second" }, clicks);
            }
        }

        [Fact]
        public void ScrollerShowsForTallContentAndClampsTheValue()
        {
            using (var host = new Host { Size = new Size(200, 100) })
            {
                host.ScrollClientHeight = 80;
                Assert.False(host.ScrollVisible);
                Assert.Equal(200, host.GetWidth());

                host.ScrollClientHeight = 300;
                host.ScrollValue = 1000;

                Assert.True(host.ScrollVisible);
                Assert.Equal(200 - SystemInformation.VerticalScrollBarWidth, host.GetWidth());
                Assert.Equal(200, host.ScrollValue);

                host.ScrollClientHeight = 150;
                Assert.Equal(50, host.ScrollValue);
            }
        }

        [Fact]
        public void LabelTrimsSingleLineTextAtMaxWidthAndShowsItAsTooltip()
        {
            var text = "A rather long line of text that cannot fit";
            var label = new LightLabel(text, SystemFonts.DefaultFont, Color.Black, false) { MaxWidth = 60, ShowTooltipOnTrimmedText = true };
            label.PerformLayout();

            Assert.True(label.Width <= 60);
            Assert.True(label.IsTextTrimmed);

            var wrapped = new LightLabel(text, SystemFonts.DefaultFont, Color.Black, false) { MaxWidth = 60, Format = TextFormatFlags.WordBreak };
            wrapped.PerformLayout();
            Assert.True(wrapped.Width <= 60);
            Assert.True(wrapped.Height >= 2 * SystemFonts.DefaultFont.Height);
            Assert.False(wrapped.IsTextTrimmed);
        }

        [Fact]
        public void LinkLabelReportsTheIndexOfTheClickedLink()
        {
            using (var host = new Host { Size = new Size(400, 100) })
            {
                var font = SystemFonts.DefaultFont;
                var label = new LightLabelLinkLabel(host, font, Color.Black, font, Color.Blue);
                label.SetText("{0} wrote to {1}", "Ann", "Bob");
                label.PerformLayout();
                var clicked = new List<int>();
                label.Click += (l, index, e) => clicked.Add(index);

                var bobLeft = TextRenderer.MeasureText("Ann wrote to ", font, new Size(1000, 100), TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix).Width;
                host.ClickAt(2, 3);
                host.ClickAt(bobLeft + 3, 3);

                Assert.Equal("Ann wrote to Bob", label.Text);
                Assert.Equal(new[] { 0, 1 }, clicked);
            }
        }

        [Fact]
        public void LayoutPanelWrapsItemsIntoLinesAtItsWidth()
        {
            var panel = new LightLayoutPanel { Width = 100 };
            for (var i = 0; i < 3; i++)
            {
                panel.Add(new LightImage(new Bitmap(40, 10)));
            }

            panel.PerformLayout();

            Assert.Equal(panel.Controls[0].Top, panel.Controls[1].Top);
            Assert.True(panel.Controls[2].Top > panel.Controls[0].Top);
            Assert.Equal(0, panel.Controls[2].Left);
            Assert.Equal(panel.Controls[2].Bottom, panel.Height);
        }
    }
}
