/*
 * Runs a search box inside a custom region of an Outlook explorer window. It hosts a borderless
 * text box, paints the border, the search/close button and a progress image in DrawBackground, and
 * talks to the rest of the program through context events that each carry the sending explorer's
 * window handle. Typing restarts a timer whose tick calls InnerSearch without force, while Return
 * or a button click calls it with force; InnerSearch then raises InvokeSearchEventArgs. Request,
 * finished and close events set _searchOn and _searchInProgress through SetSearchStuffOnOff, which
 * lays the box out again and repaints. The box stays disabled until the Outlook init action runs,
 * and disposing the region unsubscribes every context handler.
 */
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using CommonUI;

using CommonUI.GalleryImages;

using CommonUI.Misc;

using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.CustomRegions;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Events.Search;
using SolvaTra.Outlook.Common.Strings;

namespace EltaRel.Components.Search
{
	/// <summary>
	/// Not a control itself: it borrows the region's size, mouse and dispose events, and nothing
	/// here paints the border or buttons unless the owner calls DrawBackground with the region's
	/// Graphics.
	/// </summary>
	internal sealed class SearchBarControl
	{
		/// <summary>
		/// Region height above which the 2007 layout puts the folder name above the box instead of
		/// beside it.
		/// </summary>
		private static readonly int _showCaptionMinimumHeight;
		/// <summary>
		/// Fill shown behind the text box while it is disabled; white is used once it is enabled.
		/// </summary>
		private static readonly SolidBrush _brush;
		/// <summary>
		/// Assigned only on 2013 and above by SetColors, and DrawBackground reads it only in that
		/// same branch; each SetColors call creates a new Pen.
		/// </summary>
		private Pen _borderPen;
		private static readonly Font _folderNameFont;

		// Parent
		private readonly CustomRegionControlBase _region;

		// Images

		private readonly GalleryImagePart _searchImage;
		private readonly GalleryImagePart _closeImage;
		private readonly GalleryImagePart _progressImage;

		//Objects
		private readonly Timer _searchTimer;

		// Form controls

		private readonly TextBox _searchTextbox;

		// Variables
		private string _currentFolderName;

		/// <summary>
		/// Time of the last raised search; InnerSearch uses it to hold back a forced repeat of the
		/// same text within 5 seconds.
		/// </summary>
		private DateTime _lastSearch;

		/// <summary>
		/// Whitespace-collapsed text of the last raised search, reset to empty on close so the same
		/// term can be searched again.
		/// </summary>
		private string _lastSearchText;

		/// <summary>
		/// Set by an InvokeSearch event for this window and cleared by CloseSearch; it lets Return
		/// search with empty text and shortens the typing delay.
		/// </summary>
		private bool _searchOpen;
		/// <summary>
		/// Adds the progress image's width to the layout, which moves the button to the right and
		/// shrinks the text box.
		/// </summary>
		private bool _searchInProgress;
		/// <summary>
		/// Chooses the close image over the search image and makes a button click close the search
		/// instead of starting one.
		/// </summary>
		private bool _searchOn;

		/// <summary>
		/// If a handler returns true, InnerSearch clears the text and raises nothing; with several
		/// handlers, only the last one's result counts.
		/// </summary>
		public event Func<bool> BeforeSearch;
		static SearchBarControl()
		{
			_brush = new SolidBrush(SystemColors.Control);
			_showCaptionMinimumHeight = HiDpiUtils.ScaleValue(30);
			_folderNameFont = new Font("Arial", 12, FontStyle.Bold);
		}
		public SearchBarControl(CustomRegionControlBase region)
		{
			ArgChecker.AssertArgNotNull(region, "region");

			_region = region;

			// Runs before the text box exists because it sets the region's back color and the
			// border pen that DrawBackground needs.
			SetColors();

			_region.SizeChanged += OnFormSizeChanged;
			_region.MouseMove += OnMouseMove;
			_region.MouseClick += OnMouseClick;
			_region.Disposed += OnRegionDisposed;

			// Get the images we need
			_searchImage = Common13Images.Search;
			_closeImage = Common13Images.Close;
			_progressImage = Common13Images.Wait;

			// Sets the form objects
			_searchTextbox = new ExtendedTextBox();
			_searchTextbox.BorderStyle = BorderStyle.None;
			_searchTextbox.Location = new Point(7, 7);
			_searchTextbox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			_searchTextbox.TextChanged += OnSearchTextChanged;
			_searchTextbox.KeyDown += OnSearchKeyDown;
			_region.Controls.Add(_searchTextbox);
			// Replaces the placeholder location above with the layout for this Office version.
			SetSearchBoxWSize();
			_searchTimer = new Timer();
			// Starting delay only; OnSearchTextChanged sets 500 or 1000 ms before each restart.
			_searchTimer.Interval = 500;
			_searchTimer.Tick += OnSearchTimerTick;

			OutlookContext.Context.GetEventHolder<SetSearchTextBoxFocusArgs>().Event += OnSetSearchTextBoxFocus;
			OutlookContext.Context.GetEventHolder<SearchRequestEventArgs>().Event += OnSearchRequestEvent;
			OutlookContext.Context.GetEventHolder<SearchMoreRequestEventArgs>().Event += OnSearchMoreRequestEvent;
			OutlookContext.Context.GetEventHolder<InvokeSearchEventArgs>().Event += OnInvokeSearch;
			OutlookContext.Context.GetEventHolder<CloseSearchEventArgs>().Event += OnCloseSearch;
			OutlookContext.Context.GetEventHolder<SearchFinishedEventArgs>().Event += OnSearchFinished;
			OutlookContext.Context.GetEventHolder<SuperSearchActiveChangedEventArgs>().Event += OnSwitchSearchProvider;
			OutlookContext.Context.GetEventHolder<BrandingChangedEventArgs>().Event += OnBrandingChangedEvent;
			// The folder name is read now only if the window handle already exists; otherwise it
			// stays empty until InitFolder or a folder change event.
			if (OutlookContext.Context.OfficeVersion == 12)
			{
				_currentFolderName = _region.WindowHandle != IntPtr.Zero ? OutlookContext.Context.GetExplorerContext(_region.WindowHandle).CurrentFolderName : string.Empty;
				OutlookContext.Context.GetEventHolder<ExplorerFolderChangedEventArgs>().Event += OnExplorerFolderChangedEvent;
			}

			if (OutlookContext.Context.OfficeVersion == 12)
			{
				// Applied after the layout above, so the next SetSearchBoxWSize call sets Top
				// again.
				_searchTextbox.Top += 1;
			}

			// Until we know that MINEVIO OUTLOOK is loaded, disable the search box
			_searchTextbox.Enabled = false;
			// Because the box is disabled, the TextChanged this causes is ignored by
			// OnSearchTextChanged and starts no timer.
			_searchTextbox.Text = OStrings.SearchBarControl_LoadingMinevio;

			// After everything is initializing,  enable the textbox again.
			OutlookInitializeExecuter.AddInitOnOutlookAction("SearchBarEnable", ()=>
																					  {
																								 // Clearing the text before enabling keeps this
																								 // change from starting a timed search as well.
																								 _searchTextbox.Text = string.Empty;
																								 _searchTextbox.Enabled = true;
																								 _region.Invalidate(true);
																					 });
		}

		/// <summary>
		/// This method draws our search control
		/// </summary>
		/// <param name="g"></param>
		public void DrawBackground(Graphics g)
		{
			// On 2013 and above the border uses the branding color, falling back to black when
			// that color is near white.
			if (SolvaTraContext.Is2013OrAbove())
			{
				// DrawBackground exclusive border
				g.DrawRectangle(_borderPen.Color.IsColorExceedsWhiteThreshold() ? Pens.Black : _borderPen, _searchTextbox.Left - 4, _searchTextbox.Top - 4, _searchTextbox.Width + _searchImage.Size.Width.ScaleValue() + GetProgressImageWidth() + 7, _searchTextbox.Height + 7);
			}
			else if (_region.BackColor.IsColorExceedsWhiteThreshold())
			{
				// DrawBackground exclusive border
				g.DrawRectangle(Pens.Black, _searchTextbox.Left - 4, _searchTextbox.Top - 4, _searchTextbox.Width + _searchImage.Size.Width.ScaleValue() + GetProgressImageWidth() + 7, _searchTextbox.Height + 7);
			}

			// DrawBackground the inclusive border
			Brush brush = _searchTextbox.Enabled ? Brushes.White : _brush;
			// The fill covers the text box, the progress slot and the button; for example a
			// 200-wide box with a 16-wide scaled image and no progress gets a 222-wide fill
			// starting 3 pixels left of the box.
			g.FillRectangle(brush, _searchTextbox.Left - 3, _searchTextbox.Top - 3, _searchTextbox.Width + _searchImage.Size.Width.ScaleValue() + GetProgressImageWidth() + 6, _searchTextbox.Height + 6);

			GalleryImagePart image = _searchOn ? _closeImage : _searchImage;
			// The button sits after the progress slot, and the progress image sits directly at the
			// box's right edge.
			g.DrawImage(image.Image, _searchTextbox.Left + _searchTextbox.Width + GetProgressImageWidth(), _searchTextbox.Top, image.Offset, GraphicsUnit.Pixel);

			// Draw the in progress indicator if we are doing an search
			if (_searchInProgress)
			{
				g.DrawImage(_progressImage.Image, _searchTextbox.Left + _searchTextbox.Width, _searchTextbox.Top, _progressImage.Offset, GraphicsUnit.Pixel);
			}

			if (OutlookContext.Context.OfficeVersion == 12 && _currentFolderName != null)
			{
				// In the short layout the name is clipped to 150 pixels, matching the box's left
				// position of 155 in SetSearchBoxWSize.
				int labelWidth = _region.Height > _showCaptionMinimumHeight ? _region.Width - 10 : 150;
				g.DrawString(_currentFolderName, _folderNameFont, Brushes.Bisque, new RectangleF(2, 3, labelWidth, _folderNameFont.Height));
			}
		}

		/// <summary>
		/// Under Outlook 2007 the current folder name is read from the explorer of this region,
		/// so the initial timing is under our control.
		/// </summary>
		public void InitFolder()
		{
			if (OutlookContext.Context.OfficeVersion == 12)
			{
				// Unlike the constructor, this reads the explorer context without checking that
				// the window handle is set.
				_currentFolderName = OutlookContext.Context.GetExplorerContext(_region.WindowHandle).CurrentFolderName;
			}
		}

		/// <summary>
		///     Occurs when the branding changes
		/// </summary>
		private void OnBrandingChangedEvent(object sender, BrandingChangedEventArgs args)
		{
			SetColors();
			_region.Invalidate(true);
		}

		/// <summary>
		/// When the branding changes, we need to update the back and border colors
		/// </summary>
		private void SetColors()
		{
			Color color = SolvaTraContext.Context.BrandingManager.BackColor;
			_region.BackColor = SolvaTraContext.Is2013OrAbove() ? Color.White : color;
			if (SolvaTraContext.Is2013OrAbove())
			{
				// A white branding color would disappear on the white back color, so dark gray is
				// used for the border instead.
				_borderPen = new Pen(color == Color.White ? Color.DarkGray : color);
			}
		}

		/// <summary>
		///     Sets the search for the active search box
		/// </summary>
		/// <param name="searchText">The search text.</param>
		private void SetSearch(string searchText)
		{
			_searchTextbox.Text = searchText;
			// Places the caret after the new text so further typing appends to it.
			_searchTextbox.SelectionStart = searchText.Length;
		}

		private void OnInvokeSearch(object sender, InvokeSearchEventArgs args)
		{
			// Every explorer has its own bar, so events are acted on only when their handle
			// matches this region's window.
			if (_region.WindowHandle == args.SenderExplorerId)
			{
				_searchOpen = true;
				// When the search came from elsewhere, the term is copied into the box and the
				// pending timer is stopped so the copied text does not start a second search.
				if (sender != this)
				{
					SetSearch(args.Term);
					_searchTimer.Stop();
				}

				// An empty term opens the search without showing progress.
				SetSearchStuffOnOff(true, !string.IsNullOrEmpty(args.Term));
			}
		}

		private void OnCloseSearch(object sender, CloseSearchEventArgs e)
		{
			// A zero handle closes the search in every bar.
			if (_region.WindowHandle == e.SenderExplorerId || e.SenderExplorerId == IntPtr.Zero)
			{
				_searchOpen = false;
				_searchTextbox.Clear();
				_lastSearchText = string.Empty;
				SetSearchStuffOnOff(false, false);
			}
		}

		private void SetSearchStuffOnOff(bool searchOn, bool inProgress)
		{
			_searchOn = searchOn;
			_searchInProgress = inProgress;
			// Resize the search box so that the progress indicator and the button stay visible
			SetSearchBoxWSize();

			// Repaints the region itself but not its child controls, unlike the Invalidate(true)
			// calls elsewhere.
			_region.Invalidate();
		}

		private void OnSearchRequestEvent(object sender, SearchRequestEventArgs e)
		{
			if (_region.WindowHandle == e.SenderExplorerId)
			{
				SetSearchStuffOnOff(true, true);
			}
		}

		private void OnSearchMoreRequestEvent(object sender, SearchMoreRequestEventArgs e)
		{
			if (_region.WindowHandle == e.SenderExplorerId)
			{
				SetSearchStuffOnOff(true, true);
			}
		}

		private void OnSearchFinished(object sender, SearchFinishedEventArgs e)
		{
			if (_region.WindowHandle == e.SenderExplorerId)
			{
				SetSearchStuffOnOff(true, false);
			}
		}

		private void OnSearchKeyDown(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Return:

					// The Ding doesn't happen
					e.SuppressKeyPress = true;

					// If this is a search box that isn't open, we should not search unless there is something to search for

					if (_searchOpen || !string.IsNullOrEmpty(_searchTextbox.Text))
					{
						InnerSearch(true);
						e.Handled = true;
					}

					break;

				case Keys.Escape:

					// The Ding doesn't happen
					e.SuppressKeyPress = true;

					// Closes the search for this window; OnCloseSearch then clears the text and
					// state.
					OutlookContext.Context.InvokeAsync(this, new CloseSearchEventArgs(_region.WindowHandle, true));

					e.Handled = true;
					break;

				case Keys.Z:
					// Ctrl+Z undoes the last text change; plain Z is still marked handled.
					if (e.Control)
					{
						// Undo last change if all else fails.
						_searchTextbox.Undo();
					}
					e.Handled = true;
					break;
				case Keys.Down:
					// Down arrow asks, for this window, that focus move away from the box.
					OutlookContext.Context.InvokeAsync(this, new SetSearchFocusEventArgs(_region.WindowHandle));
					e.Handled = true;
					break;
			}
		}

		private void OnSearchTextChanged(object sender, EventArgs e)
		{
			if (_searchTextbox.Enabled)
			{
				// Restart the timer
				_searchTimer.Stop();
				// Debounce delay: 500 ms while a search is open, 1000 ms otherwise, restarted on
				// each keystroke.
				_searchTimer.Interval = _searchOpen ? 500 : 1000;
				_searchTimer.Start();

				// Keeps the search open state but drops the progress image while the user is still
				// typing.
				SetSearchStuffOnOff(_searchOn, false);
			}
		}

		/// <summary>
		/// Timer ticks pass force false, so identical text is never raised again; Return and clicks
		/// pass force true, so identical text is raised only after 5 seconds, e.g. Return on "abc"
		/// at 0 s searches, at 3 s does nothing, at 6 s searches again.
		/// </summary>
		private void InnerSearch(bool force)
		{
			_searchTimer.Stop();

			string searchText = _searchTextbox.Text.Trim();

			// If we have nothing to search, we're off
			if (!_searchOn && searchText.IsNullOrEmpty())
			{
				return;
			}

			if (BeforeSearch != null)
			{
				if (BeforeSearch())
				{
					_searchTextbox.Text = string.Empty;
					return;
				}
			}

			// Double spaces tends to cause nasty search results
			searchText = Regex.Replace(searchText, @"\s{2,}", " ");

			bool invoke = true;
			if (searchText == _lastSearchText)
			{
				if (!force || (DateTime.UtcNow - _lastSearch) < TimeSpan.FromSeconds(5))
				{
					invoke = false;
				}
			}

			if (invoke)
			{
				_lastSearchText = searchText;

				// We don't want to set the searching float before a real search request
				if (!string.IsNullOrEmpty(searchText))
				{
					SetSearchStuffOnOff(true, true);
				}

				_lastSearch = DateTime.UtcNow;

				// Passes this as sender, which OnInvokeSearch uses to leave the box text
				// untouched.
				OutlookContext.Context.Invoke(this, new InvokeSearchEventArgs(_region.WindowHandle, searchText));
			}
		}

		// Receive switch search provider event
		private void OnSwitchSearchProvider(object sender, SuperSearchActiveChangedEventArgs e)
		{
			if (_region.WindowHandle == e.SenderExplorerId || e.SenderExplorerId == IntPtr.Zero)
			{
				if (e.SuperSearchActive)
				{
					// Focus is set through the form invoker rather than directly inside the event
					// handler.
					OutlookContext.Context.InvokeFormAsync(() => _searchTextbox.Focus());
				}
			}
		}

		private void OnSearchTimerTick(object sender, EventArgs e)
		{
			// Stopping here makes each burst of typing produce one tick.
			_searchTimer.Stop();
			InnerSearch(false);
		}

		private void OnExplorerFolderChangedEvent(object sender, ExplorerFolderChangedEventArgs e)
		{
			// Sync Issues folders keep the previous name on display. The
			// layout is refreshed either way.
			if (_region.WindowHandle == e.SenderExplorerId && e.FolderIdentity != OutlookFolderIdentity.SyncIssues)
			{
				_currentFolderName = e.FolderName;
			}

			// Passes nulls because OnFormSizeChanged ignores its arguments; it re-lays out the box
			// even when the name was kept.
			OnFormSizeChanged(null, null);
			_region.Invalidate();
		}

		private void OnFormSizeChanged(object sender, EventArgs e)
		{
			SetSearchBoxWSize();
		}

		private void SetSearchBoxWSize()
		{
			// Outlook 2007
			if (OutlookContext.Context.OfficeVersion == 12)
			{
				// Got portrait or large enough to show the folder name over the search box
				if (_region.Height > _showCaptionMinimumHeight)
				{
					// Tall layout: the box goes below the folder name, whose font height sets the
					// offset.
					_searchTextbox.Top = 10.ScaleValue() + _folderNameFont.Height;
					_searchTextbox.Left = 7;
					_searchTextbox.Width = _region.Width - _searchImage.Width.ScaleValue() - GetProgressImageWidth() - 14;
				}
				else // Got landscape
				{
					_searchTextbox.Top = 7.ScaleValue();
					_searchTextbox.Left = 155; // x-position where the folder name ends
					_searchTextbox.Width = _region.Width - _searchImage.Width.ScaleValue() - GetProgressImageWidth() - 14 - 150; // 150 is the width of the folder name
				}
			}
			else if (OutlookContext.Context.OfficeVersion == 15)
			{
				// Office version 15 uses its own top and left offsets; the width formula matches
				// the other layouts.
				_searchTextbox.Top = 11.ScaleValue();
				_searchTextbox.Left = 8;
				_searchTextbox.Width = _region.Width - _searchImage.Width.ScaleValue() - GetProgressImageWidth() - 14;

			}
			// Office10+
			else
			{
				_searchTextbox.Top = 7.ScaleValue();
				_searchTextbox.Left = 7;
				// Width leaves room for the scaled button, the progress slot when shown and 14
				// pixels of margin.
				_searchTextbox.Width = _region.Width - _searchImage.Width.ScaleValue() - GetProgressImageWidth() - 14;
			}
		}

		private void OnRegionDisposed(object sender, EventArgs e)
		{
			// Removes the same handlers the constructor added; the folder event is removed even
			// where it was only added for version 12.
			OutlookContext.Context.GetEventHolder<SetSearchTextBoxFocusArgs>().Event -= OnSetSearchTextBoxFocus;
			OutlookContext.Context.GetEventHolder<SearchRequestEventArgs>().Event -= OnSearchRequestEvent;
			OutlookContext.Context.GetEventHolder<SearchMoreRequestEventArgs>().Event -= OnSearchMoreRequestEvent;
			OutlookContext.Context.GetEventHolder<InvokeSearchEventArgs>().Event -= OnInvokeSearch;
			OutlookContext.Context.GetEventHolder<CloseSearchEventArgs>().Event -= OnCloseSearch;
			OutlookContext.Context.GetEventHolder<SearchFinishedEventArgs>().Event -= OnSearchFinished;
			OutlookContext.Context.GetEventHolder<SuperSearchActiveChangedEventArgs>().Event -= OnSwitchSearchProvider;
			OutlookContext.Context.GetEventHolder<BrandingChangedEventArgs>().Event -= OnBrandingChangedEvent;
			OutlookContext.Context.GetEventHolder<ExplorerFolderChangedEventArgs>().Event -= OnExplorerFolderChangedEvent;
		}

		private void OnSetSearchTextBoxFocus(object sender, SetSearchTextBoxFocusArgs args)
		{
			// Put focus here
			if (args.SenderExplorerId == _region.WindowHandle)
			{
				_searchTextbox.Focus();
			}
		}

		#region Mouse handling

		private void OnMouseMove(object sender, EventArgs e)
		{
			// Hand cursor only while the pointer is over the button area found by
			// IsMouseOnButtonImage.
			_region.Cursor = IsMouseOnButtonImage() ? Cursors.Hand : Cursors.Default;
		}

		private void OnMouseClick(object sender, MouseEventArgs e)
		{
			if (IsMouseOnButtonImage())
			{
				// The same button closes an active search, and otherwise forces a search only when
				// the box has text.
				if (_searchOn)
				{
					OutlookContext.Context.InvokeAsync(this, new CloseSearchEventArgs(_region.WindowHandle, true));
				}
				else
				{
					if (!_searchTextbox.Text.IsNullOrEmpty())
					{
						InnerSearch(true);
					}
				}
			}
		}

		private bool IsMouseOnButtonImage()
		{
			// The hit box starts one pixel left of and above the button image and spans its scaled
			// width plus 2 and its height plus 2; e.g. Left 7, Width 200 and no progress put its
			// left edge at x 206.
			Point point = _region.PointToClient(Control.MousePosition);

			int buttonY1 = _searchTextbox.Top - 1;
			int buttonX1 = _searchTextbox.Left + _searchTextbox.Width + GetProgressImageWidth() - 1;
			int buttonY2 = buttonY1 + (_searchImage.Height) + 2;
			int buttonX2 = buttonX1 + _searchImage.Width.ScaleValue() + 2;

			return point.X >= buttonX1 && point.X <= buttonX2
					  && point.Y >= buttonY1 && point.Y <= buttonY2;
		}

		#endregion

		private int GetProgressImageWidth()
		{
			// While in progress the slot is the progress image width plus a 5-pixel gap, scaled
			// together; otherwise it takes no room.
			return _searchInProgress ? (_progressImage.Width + 5).ScaleValue() : 0.ScaleValue();
		}
	}
}
