using System;
using System.Drawing;
using System.Windows.Forms;
using global::Office.Common;
using SolvaTra.Common.Win32;
using Xunit;

namespace SolvaTra.Tests.Office
{
    public class RegionWindowTests
    {
        private sealed class Pane : Panel, IWindowClassInfo
        {
            public Pane(string className, string title, int controlId)
            {
                ClassName = className;
                Text = title;
                ControlId = controlId;
            }

            public string ClassName { get; private set; }

            public int ControlId { get; private set; }
        }

        [Fact]
        public void ChildWindowsAreFoundByClassTitleIdAndPath()
        {
            using (var form = new Form())
            {
                var outer = new Pane("rctrl_renwnd32", "", 0);
                var inner = new Pane("AfxWndW", "", 0);
                var grid = new Pane("OutlookGrid", "", 0x1260) { Bounds = new Rectangle(5, 7, 30, 40) };
                form.Controls.Add(outer);
                outer.Controls.Add(inner);
                inner.Controls.Add(new Pane("OutlookGrid", "", 0));
                inner.Controls.Add(grid);

                Assert.Equal(inner.Handle, Win32Helper.FindChildWindowByPath(form.Handle, "rctrl_renwnd32\\AfxWndW"));
                Assert.Equal(IntPtr.Zero, Win32Helper.FindChildWindow(form.Handle, null, "OutlookGrid"));
                Assert.Equal(grid.Handle, Win32Helper.FindChildWindow(form.Handle, null, "OutlookGrid", 0x1260, false));
                Assert.Equal(grid.Handle, Win32Helper.FindChildWindow(form.Handle, null, "OutlookGrid", 0, false, 1));
                WindowPos pos = Win32Helper.GetWindowsPos(grid.Handle);
                Assert.Equal(new Rectangle(5, 7, 30, 40), new Rectangle(pos.x, pos.y, pos.cx, pos.cy));
            }
        }

        [Fact]
        public void SubclassedHostMakesRoomForTheRegionOnEveryMove()
        {
            using (var form = new Form { ClientSize = new Size(400, 300) })
            using (var subclasses = new SubclassManager())
            {
                var host = new Pane("AfxWndW", "", 0) { Bounds = new Rectangle(0, 0, 200, 300) };
                var region = new Panel { Height = 40 };
                form.Controls.Add(host);
                form.Show();
                Application.DoEvents();

                subclasses.AddSubclass(host.Handle, (IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, IntPtr refData, ref bool handled) =>
                {
                    if (msg == User32.WM_WINDOWPOSCHANGING)
                    {
                        WindowPos pos = Win32Helper.ReadWindowPosFromPtr(lParam);
                        if (pos.y < region.Height)
                        {
                            pos.y += region.Height;
                            pos.cy -= region.Height;
                            Win32Helper.WriteWindowsPosToPtr(pos, lParam);
                        }
                    }
                    else if (msg == User32.WM_WINDOWPOSCHANGED)
                    {
                        WindowPos pos = Win32Helper.ReadWindowPosFromPtr(lParam);
                        region.Bounds = new Rectangle(pos.x, pos.y - region.Height, pos.cx, region.Height);
                    }
                    return IntPtr.Zero;
                });
                User32.SetParent(region.Handle, form.Handle);

                WindowsPositionHelper.ForceRegionResize(host.Handle);
                Assert.Equal(new Rectangle(0, 40, 200, 260), host.Bounds);
                Assert.Equal(new Rectangle(0, 0, 200, 40), region.Bounds);

                host.Bounds = new Rectangle(0, 0, 250, 300);
                Application.DoEvents();
                Assert.Equal(new Rectangle(0, 40, 250, 260), host.Bounds);
                Assert.Equal(250, region.Width);

                subclasses.ReleaseSubclass(host.Handle);
                host.Bounds = new Rectangle(0, 0, 250, 300);
                Assert.Equal(new Rectangle(0, 0, 250, 300), host.Bounds);
            }
        }

        [Fact]
        public void PictureMaskIsBlackWhereTheImageIsOpaque()
        {
            var image = new Bitmap(2, 1);
            image.SetPixel(0, 0, Color.Red);
            image.SetPixel(1, 0, Color.Transparent);

            var mask = (PictureDisp)PictureDispUtils.GetPictureAndMask(image).Item2;

            Assert.Equal(Color.Black.ToArgb(), mask.Image.GetPixel(0, 0).ToArgb());
            Assert.Equal(Color.White.ToArgb(), mask.Image.GetPixel(1, 0).ToArgb());
            Assert.Null(PictureDispUtils.GetPictureAndMask(null).Item1);
        }
    }
}
