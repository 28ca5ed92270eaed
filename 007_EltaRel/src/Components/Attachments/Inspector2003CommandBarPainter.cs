/*
 * Draws an extra clickable button, with an optional icon, a caption and a splitter line, straight
 * onto the command bar area of Outlook inspector windows, by painting over native window handles
 * rather than adding a real control. The outer class keeps one SinglePainter per inspector window
 * handle under a lock and owns the shared caption, icon, pens and brushes. Each SinglePainter
 * polls on a 50 ms timer: it re-checks its window, finds the dock, envelope, dialog and command
 * bar child windows, paints, and follows the mouse to detect a click. On a click it passes its
 * inspector handle to the owner's callback.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using CommonUI;
using SolvaTra.Common;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Win32;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Interop;
using Win32Helper = SolvaTra.Common.Win32.Win32Helper;
using Timer = System.Windows.Forms.Timer;
using Control = System.Windows.Forms.Control;
using MouseButtons = System.Windows.Forms.MouseButtons;
using ILog = SolvaTra.Common.Logging.ILog;
using Exception = System.Exception;

namespace EltaRel.Components.Attachments
{
	internal sealed class Inspector2003CommandBarPainter : IDisposable
	{
		#region Private member

		private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Keyed by inspector window handle and guarded by locking on the dictionary itself;
		/// AddInspector replaces any painter already stored under the same handle.
		/// </summary>
		private readonly Dictionary<IntPtr, SinglePainter> _painters = new Dictionary<IntPtr, SinglePainter>();

		private readonly string _caption;
		private readonly Image _icon;
		private readonly Action<IntPtr> _onClickCallback;
		private readonly Pen _borderPen;
		private readonly Pen _splitterFirstPen;
		private readonly Pen _splitterSecondPen;
		/// <summary>
		/// Assigned by SinglePainter.InitButtonPosition rather than the constructor, so these stay
		/// null until some painter has drawn for the first time.
		/// </summary>
		private Brush _fillBrush;
		private Brush _mouseDownBrush;

		#endregion

		#region Inner types

		private sealed class SinglePainter : IDisposable
		{
			#region Private member

			private static readonly int _margin = HiDpiUtils.ScaleValue(3);
			private static readonly int _iconSize = HiDpiUtils.ScaleValue(16);

			/// <summary>
			/// Not readonly because a hidden inspector window can be replaced by a new handle taken
			/// from the inspector object.
			/// </summary>
			private IntPtr _inspectorHandle;
			private readonly IInspector _inspector;
			private readonly Inspector2003CommandBarPainter _parent;
			private readonly Timer _timer;

			private IntPtr _dialogBoxHandle;
			private IntPtr _commandBarHandle;
			private Graphics _graphics;
			/// <summary>
			/// Width of the inspector window last recorded by InvalidateGraphics; a different width
			/// triggers recreating the Graphics.
			/// </summary>
			private int _prevWidth;

			private bool _isHover;
			private bool _isMouseDown;
			/// <summary>
			/// Button rectangle relative to the command bar's top-left corner, computed once on the
			/// first drawing tick and reused afterwards.
			/// </summary>
			private Rectangle _buttonPos;
			/// <summary>
			/// Zero means not measured yet; measuring needs a live Graphics, so it happens on the
			/// first drawing tick.
			/// </summary>
			private int _totalWidth;
			private bool _isDisposed;

			#endregion

			public SinglePainter(IntPtr inspectorHandle, IInspector inspector, Inspector2003CommandBarPainter parent)
			{
				ArgChecker.AssertArgNotNull(inspectorHandle, "inspectorHandle");
				ArgChecker.AssertArgNotNull(inspector, "inspector");
				// Balanced by ComReleaser.Release in Dispose.
				ComReleaser.Increment(inspector);

				_inspectorHandle = inspectorHandle;
				_inspector = inspector;
				_parent = parent;
				_timer = new Timer { Interval = 50 };
				_timer.Tick += OnTimerTick;
				_timer.Start();
			}

			public void Dispose()
			{
				_log.InfoFormat("Dispose painter for inspector 0x{0}...", _inspectorHandle.ToString("x"));

				// Set first so a tick that is already queued returns at the first check in
				// OnTimerTick.
				_isDisposed = true;

				// Stop and clean timer.
				_timer.Stop();
				_timer.Tick -= OnTimerTick;
				_timer.SafeDispose(true);

				ComReleaser.Release(_inspector);

				// Clean graphics.
				if (_graphics != null)
				{
					_graphics.SafeDispose(true);
					_graphics = null;
				}
			}

			/// <summary>
			/// Runs every 50 ms. Painting is repeated on every tick rather than in response to
			/// paint messages, so the button reappears soon after the window redraws over it.
			/// Clicks are detected by sampling the mouse state on each tick.
			/// </summary>
			private void OnTimerTick(object sender, EventArgs eventArgs)
			{
				try
				{
					// Handle external conditions.
					if (_isDisposed || !_timer.Enabled)
					{
						_log.Debug("Timer was stopped. ignoring...");
						return;
					}

					if (!User32.IsWindow(_inspectorHandle))
					{
						_log.ErrorFormat("Inspector does not exist anymore. Removing painter... [Inspector: 0x{0}]", _inspectorHandle.ToString("x"));
						_timer.Stop();
						// Removal is queued through the context instead of run inside this tick,
						// so the painter is not disposed and removed from the dictionary while its
						// own handler is still running.
						SolvaTraContext.Context.InvokeFormAsync(() => _parent.RemoveInspector(this));
						return;
					}

					if (!User32.IsWindowVisible(_inspectorHandle))
					{
						_log.ErrorFormat("Inspector handle is hidden. Getting new inspector handle...");

						IntPtr inspectorHandle = _inspector.GetWindowHandleId();

						if (inspectorHandle != IntPtr.Zero)
						{
							// Prepare for change.
							_log.InfoFormat("Replacing inspector handle 0x{0} with x0{1}", _inspectorHandle.ToString("x"), inspectorHandle.ToString("x"));
							// Clearing the child handles and the Graphics makes the next tick find
							// them again under the new window, so nothing is drawn on this tick.
							_inspectorHandle = inspectorHandle;
							_dialogBoxHandle = IntPtr.Zero;
							_commandBarHandle = IntPtr.Zero;

							// Clean graphics if needed.
							if (_graphics != null)
							{
								_graphics.Dispose();
								_graphics = null;
							}
						}
						else
						{
							_log.InfoFormat("Didn't find new inspector handle. Will try again in {0}ms [old inspector 0x{1}", _timer.Interval, _inspectorHandle.ToString("x"));
						}
						return;
					}

					// Find other handles if needed.
					if (_dialogBoxHandle == IntPtr.Zero || (_commandBarHandle == IntPtr.Zero))
					{
						FindHandles();
					}

					// Draw button if task pane handles were found.
					if ((_dialogBoxHandle != IntPtr.Zero) && (_commandBarHandle != IntPtr.Zero))
					{
						Rect commandBarRect = _commandBarHandle.GetWindowRect();
						var inspectorRect = (Rectangle)_inspectorHandle.GetWindowRect();

						InvalidateGraphics(inspectorRect);

						// Init button width.
						if (_totalWidth == 0)
						{
							InitTotalWidth();
						}

						// The splitter sits 2 scaled pixels to the right of the command bar's
						// width.
						DrawSplitter(commandBarRect.Right - commandBarRect.Left + HiDpiUtils.ScaleValue(2));

						// Screen rectangle for the button: 8 scaled pixels right of the command
						// bar, 1 down from its top, and 3 shorter than its height.
						var newRect = new Rectangle(
							commandBarRect.Right + HiDpiUtils.ScaleValue(8),
							commandBarRect.Top + HiDpiUtils.ScaleValue(1),
							_totalWidth,
							commandBarRect.Bottom - commandBarRect.Top - HiDpiUtils.ScaleValue(3));

						if (_buttonPos == Rectangle.Empty)
						{
							InitButtonPosition((Rectangle)commandBarRect, newRect);
						}

						// Handle mouse hover and get inspector activation conditions.
						bool isClicked = HandleMouseHover(inspectorRect, newRect);

						DrawButtonBackground();

						DrawIconAndCaption();

						// Invoked after painting so the button is drawn in its released state
						// before the callback runs.
						if (isClicked)
							_parent._onClickCallback(_inspectorHandle);
					}
				}
				catch (Exception ex)
				{
					_log.ErrorFormatEx("Exception in comand bar painter for inspector 0x{0}", ex, _inspectorHandle.ToString("x"));

					// Dropping the Graphics makes the next tick create a fresh one from the dialog
					// box handle.
					if (_graphics != null)
					{
						_graphics.SafeDispose(true);
						_graphics = null;
					}
				}
			}

			/// <summary>
			/// Returns true only for a full press and release: one tick sees the left button down
			/// while hovering, and a later tick sees no buttons down while the inspector is the
			/// foreground window. Because &amp;&amp; binds tighter than ||, a new hover starts only
			/// when no mouse button is pressed, so a drag that enters the button does not highlight
			/// it.
			/// </summary>
			private bool HandleMouseHover(Rectangle inspectorRect, Rectangle buttonRect)
			{
				bool clicked = false;

				if (GetActiveMouseHoverRect(inspectorRect, buttonRect).Contains(System.Windows.Forms.Cursor.Position))
				{
					if (!_isHover && Control.MouseButtons == 0 || (_isMouseDown || _isHover))
					{
						_isHover = true;
						IntPtr hActiveWindow = User32.GetForegroundWindow();

						// Mouse down flag indicated that this is the second round of mouse down and up.
						clicked = Control.MouseButtons == 0 && _isMouseDown && hActiveWindow == _inspectorHandle;

						// Update mouse down only on negative match since we don't want to support mouse down and move of inspector to colud link
						_isMouseDown = Control.MouseButtons == MouseButtons.Left;
					}
				}
				else if (_isHover)
				{
					// Invalidating the dialog box lets it repaint itself, which erases the hover
					// highlight.
					Win32Helper.Invalidate(_dialogBoxHandle, false);
					_isHover = false;
				}

				// Clean mouse down flag if needed.
				if (Control.MouseButtons == 0)
				{
					// Any tick with every button up clears the pressed state, including ticks
					// where the cursor is outside the button.
					_isMouseDown = false;
				}
				return clicked;
			}

			private void InvalidateGraphics(Rectangle inspectorRect)
			{
				// Dispose graphics if inspector was resized.
				if (_graphics != null && (inspectorRect.Width != _prevWidth))
				{
					_log.InfoFormat("Dispoing graphics since size has changed from {0} to {1} (dialogBox 0x{2} inspector 0x{3})", _prevWidth, inspectorRect.Width, _dialogBoxHandle.ToString("x"), _inspectorHandle.ToString("x"));
					_prevWidth = inspectorRect.Width;
					_graphics.Dispose();
					_graphics = null;
				}

				// Create the graphics since it doesn't exist.
				if (_graphics == null)
				{
					_log.InfoFormat("Creating graphics for handle 0x{0} (inspector 0x{1})", _dialogBoxHandle.ToString("x"), _inspectorHandle.ToString("x"));
					// Drawing is done on the dialog box window that contains the command bar, not
					// on the command bar itself.
					_graphics = Graphics.FromHwnd(_dialogBoxHandle);
				}
			}

			private void DrawIconAndCaption()
			{
				var textPos = _buttonPos.Location;
				textPos.Offset(_margin, HiDpiUtils.ScaleValue(2));

				// Draw icon.
				if (_parent._icon != null)
				{
					_graphics.DrawImage(_parent._icon, textPos.X, textPos.Y, _iconSize, _iconSize);
					textPos.X += (_iconSize + _margin);
				}

				// Move the caption a little down in Windows XP.
				textPos.Y += HiDpiUtils.ScaleValue(2);

				// Draw caption.
				_graphics.DrawString(_parent._caption, SystemFonts.MenuFont, Brushes.Black, textPos);
			}

			private void DrawButtonBackground()
			{
				// No need to really draw if no hover.
				if (!_isHover)
					return;

				// Draw rect
				_graphics.DrawRectangle(_parent._borderPen, _buttonPos);

				// Draw button
				Brush fillBrush = _isMouseDown ? _parent._mouseDownBrush : _parent._fillBrush;
				// The fill is inset by one pixel at the top and left so it does not cover the
				// border drawn just above.
				_graphics.FillRectangle(fillBrush, new Rectangle(_buttonPos.X + 1, _buttonPos.Y + 1, _buttonPos.Width - 1, _buttonPos.Height - 1));
			}

			private static Rectangle GetActiveMouseHoverRect(Rectangle inspectorRect, Rectangle buttonRect)
			{
				// Make the window a bit smaller since we need slack when moving the mouse to command bar.
				inspectorRect.Offset(HiDpiUtils.ScaleValue(-4), HiDpiUtils.ScaleValue(-4));

				// Both rectangles are in screen coordinates, matching Cursor.Position. The
				// inspector rectangle is moved up and left by 4 scaled pixels, which pulls its
				// right and bottom edges inward, so the part of the button near those edges does
				// not count as hovered.
				buttonRect.Intersect(inspectorRect);

				return buttonRect;
			}

			private void InitButtonPosition(Rectangle commandBarRect, Rectangle activeScreenArea)
			{
				// Top left should be relative to the command bar.
				_buttonPos = activeScreenArea;
				_buttonPos.Offset(-commandBarRect.Left, -commandBarRect.Top);

				// Convert the command bar rectangle so that it's relative to itself.
				commandBarRect.Offset(-commandBarRect.Left, -commandBarRect.Top);

				// Create fill brushes.
				_parent._fillBrush = new LinearGradientBrush(_buttonPos, Color.FromArgb(255, 248, 211), Color.FromArgb(255, 206, 142), 90.0f);
				// The 90 degree angle makes both gradients run vertically over the button's
				// height.
				_parent._mouseDownBrush = new LinearGradientBrush(_buttonPos, Color.FromArgb(254, 138, 72), Color.FromArgb(255, 215, 146), 90.0f);
			}

			private void DrawSplitter(int xPos)
			{
				int firstHeight = HiDpiUtils.ScaleValue(15);
				int x = xPos;
				int y = HiDpiUtils.ScaleValue(4);

				// Two one-pixel lines, the second one pixel right and one pixel down from the
				// first, give the separator its etched look.
				_graphics.DrawLine(_parent._splitterFirstPen, x, y, x, y + firstHeight);

				x++;
				y++;
				_graphics.DrawLine(_parent._splitterSecondPen, x, y, x, y + firstHeight);
			}

			private void InitTotalWidth()
			{
				SizeF strSize = _graphics.MeasureString(_parent._caption, SystemFonts.MenuFont);

				// Example: with a 3 px margin and a 16 px icon, a caption measuring 60.4 gives 60
				// + 3 = 63, and with an icon 63 + 16 + 3 = 82. DrawIconAndCaption lays out the
				// icon and caption within this width.
				_totalWidth = (int)(strSize.Width) + _margin;
				if (_parent._icon != null)
				{
					_totalWidth += _iconSize + _margin;
				}
			}

			/// <summary>
			/// Walks MsoDockTop, then Envelope, then the #32770 dialog, then MsoCommandBar. If any
			/// step finds nothing, the remaining handles stay zero and the next tick searches
			/// again.
			/// </summary>
			private void FindHandles()
			{
				IntPtr dockHandle = Win32Helper.FindChildWindow(_inspectorHandle, @"MsoDockTop", null, 0, false, 0);
				if (dockHandle != IntPtr.Zero)
				{
					IntPtr envHandle = Win32Helper.FindChildWindow(dockHandle, @"Envelope", null, 0, false, 0);
					if (envHandle != IntPtr.Zero)
					{
						_dialogBoxHandle = Win32Helper.FindChildWindow(envHandle, null, @"#32770", 0, false, 0);
						_log.DebugFormat("Dialog box handle [#32770] 0x{0} in inspector 0x{1}", _dialogBoxHandle.ToString("x"), _inspectorHandle.ToString("x"));
						if (_dialogBoxHandle != IntPtr.Zero)
						{
							_commandBarHandle = Win32Helper.FindChildWindow(_dialogBoxHandle, null, @"MsoCommandBar", 0, false, 0);
							_log.DebugFormat("MsoCommandBar box handle 0x{0} in inspector 0x{1}", _commandBarHandle.ToString("x"), _inspectorHandle.ToString("x"));
						}
					}
				}
			}
		}
		#endregion

		public Inspector2003CommandBarPainter(string caption, Image icon, Action<IntPtr> onClickCallback)
		{
			ArgChecker.AssertArgNotNullOrEmpty(caption, "caption");
			ArgChecker.AssertArgNotNull(onClickCallback, "onClickCallback");

			_caption = caption;
			_icon = icon;
			_onClickCallback = onClickCallback;

			_borderPen = new Pen(Color.FromArgb(0, 0, 128));

			_splitterFirstPen = new Pen(Color.FromArgb(106, 150, 203));
			_splitterSecondPen = new Pen(Color.FromArgb(241, 249, 255));
		}

		#region IDisposable

		public void Dispose()
		{
			_log.Info("Dispose...");

			lock (_painters)
			{
				foreach (var painter in _painters.Values)
				{
					// Each painter stops its timer and releases its COM reference while it is
					// disposed.
					painter.SafeDispose(true);
				}
				_painters.Clear();

				// The icon passed to the constructor is treated as owned by this object and
				// disposed with it.
				_icon.SafeDispose();
			}

			_borderPen.SafeDispose();
			_fillBrush.SafeDispose();
			_mouseDownBrush.SafeDispose();
			_splitterFirstPen.SafeDispose();
			_splitterSecondPen.SafeDispose();
		}

		#endregion

		public void AddInspector(IntPtr inspectorHandle, IInspector inspector)
		{
			ArgChecker.AssertArgNotNull(inspectorHandle, "inspectorHandle");

			lock (_painters)
			{
				// Check if the inspector painter is already exist since we need to remove it before proceeding.
				if (_painters.ContainsKey(inspectorHandle))
				{
					_log.Warn("Found existing inspector command bar painter, remove it before adding...");
					RemoveInspector(inspectorHandle);
				}

				// Add the inspector painter.
				_log.DebugFormat("Add inspector command bar painter... [0x{0}]", inspectorHandle.ToString("x"));
				_painters.Add(inspectorHandle, new SinglePainter(inspectorHandle, inspector, this));
			}
		}

		public void RemoveInspector(IntPtr inspectorHandle)
		{
			ArgChecker.AssertArgNotNull(inspectorHandle, "inspectorHandle");

			lock (_painters)
			{
				SinglePainter painter;

				if (_painters.TryGetValue(inspectorHandle, out painter))
				{
					_painters.Remove(inspectorHandle);
					if (painter != null)
					{
						_log.DebugFormat("Release inspector command bar painter... [0x{0}]", inspectorHandle.ToString("x"));
						painter.SafeDispose(true);
					}
				}
			}
		}

		private void RemoveInspector(SinglePainter painter)
		{
			lock (_painters)
			{
				// Reverse lookup by value. IntPtr.Zero means the painter is no longer stored, for
				// example after Dispose has cleared the dictionary.
				IntPtr inspectorHandle = _painters.Where(p => p.Value == painter).Select(p => p.Key).FirstOrDefault();

				// Avoid from the painter to call this method while the whole collection is disposing.
				if (inspectorHandle == IntPtr.Zero)
				{
					_log.InfoFormat("Didn't find the painter in the collection. Just disposing it...");
					painter.Dispose();
					return;
				}

				RemoveInspector(inspectorHandle);
			}
		}
	}
}
