/*
 * Builds a Producteev task pane: a filter dropdown with a glyph icon, a close image, a create-task
 * panel, three dropdowns (alias, sort, sort order) with their labels, and below them either a task
 * list or a message. Every dropdown click opens a popup kept in the single `_popup` field,
 * disposing the previous one first. A selection writes the choice into the shared handler,
 * refreshes the dropdown texts and layout, and calls `RefreshTasks`. `ShowTasksList` and
 * `ShowMessage` swap visibility between the list and the message. `Layout` places children
 * top-down and wraps the sort controls when they would cross the right edge, and `PaintBackground`
 * draws separators from the positions `Layout` produced.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using CommonUI;
using CommonUI.GalleryImages;
using CommonUI.LightUi;
using CommonUI.Misc;
using CommonUI.Properties;
using SolvaTra.Common.Cache;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects.Producteev;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Strings;
using EltaRel.Components.Producteev;

namespace EltaRel.UI.Producteev.View
{
  /// <summary>
  /// The producteev gallery task pane view control.
  /// </summary>
  sealed class ProducteevViewControl : LightContainer
  {
    /// <summary>
    /// Holds the state every dropdown reads and writes: `FilterObject`, `Alias`, `Sort`,
    /// `SortOrder` and `Provider`. The constructor rejects a null handler.
    /// </summary>
    private readonly ProducteevViewHandler _handler;
    private readonly LightLabel _message;

    private readonly LightLabel _filterIcon;
    private readonly LightLabelWithImage _filterDropdown;
    private readonly LightImage _closeImage;
    private readonly ProducteevViewCreateTaskPanel _createTaskPanel;
    private readonly LightLabelWithImage _aliasDropdown;
    private readonly LightLabel _sortByLabel;
    private readonly LightLabelWithImage _sortDropdown;
    private readonly LightLabel _orderByLabel;
    private readonly LightLabelWithImage _sortOrderDropdown;
    private readonly ProducteevViewListControl _tasksList;

    /// <summary>
    /// Null until the first `ShowTasksList`. Each call to that method replaces it, and `Clear`
    /// disposes it and sets it back to null.
    /// </summary>
    private DiskImageCache _imageCache;
    /// <summary>
    /// Set to true when the filter popup opens and back to false when it raises `ItemsSelected`.
    /// While true, `ShowTasksList` does not move focus to the list.
    /// </summary>
    private bool _dropdownOpen;

    private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// At most one popup is tracked. Each dropdown handler disposes a still-live popup before
    /// assigning a new one, and `Clear` disposes it and nulls it.
    /// </summary>
    private PopupForm _popup;

    /// <summary>
    /// Initializes a new instance of the <see cref="ProducteevViewControl"/> class.
    /// </summary>
    /// <param name="region">The region.</param>
    /// <param name="handler">The handler.</param>
    public ProducteevViewControl(Control region, ProducteevViewHandler handler) : base(region, true)
    {
      ArgChecker.AssertArgNotNull(handler, "handler");
      _handler = handler;
      // The region must implement `IProducteevViewRegion`, or this cast throws
      // `InvalidCastException`.
      bool calendarView = ((IProducteevViewRegion)region).IsCalendarView;

      // Starts with no text and hidden content. `WordBreak` makes long messages wrap within the
      // `MaxWidth` that `Layout` sets.
      _message = new LightLabel(null, RenderUtils.Segoe10, RenderUtils.BlackColor, false)
      {
        Format = TextFormatFlags.WordBreak
      };
      AddChildControl(_message);

      _filterIcon = new LightLabel((char)ProducteevFontCharacters.Network, RenderUtils.ProducteevFont10, RenderUtils.LightBlackColor, false);
      AddChildControl(_filterIcon);

      // A negative `LabelImageMargin` pulls the down arrow 2 px closer to the text. The alias and
      // sort dropdowns below use the same setting.
      _filterDropdown = new LightLabelWithImage(null, RenderUtils.Segoe10Bold, RenderUtils.LinkBlueColor, CachedResources.ArrowDown)
      {
        HoverFont = RenderUtils.Segoe10BoldUnderline,
        ImageOnRight = true,
        LabelImageMargin = -2
      };
      _filterDropdown.Click += OnFilterDropdownClick;
      AddChildControl(_filterDropdown);

      _closeImage = new LightImage(Common13Images.Close, true);
      _closeImage.Click += OnCloseImageClick;
      AddChildControl(_closeImage);

      _createTaskPanel = new ProducteevViewCreateTaskPanel(this, _handler);
      AddChildControl(_createTaskPanel);

      _aliasDropdown = new LightLabelWithImage(null, RenderUtils.Segoe10, RenderUtils.LinkBlueColor, CachedResources.ArrowDown)
      {
        HoverFont = RenderUtils.Segoe10Underline,
        ImageOnRight = true,
        LabelImageMargin = -2
      };
      _aliasDropdown.Click += OnAliasDropdownClick;
      AddChildControl(_aliasDropdown);

      _sortDropdown = new LightLabelWithImage(null, RenderUtils.Segoe10, RenderUtils.LinkBlueColor, CachedResources.ArrowDown)
      {
        HoverFont = RenderUtils.Segoe10Underline,
        ImageOnRight = true,
        LabelImageMargin = -2
      };
      _sortDropdown.Click += OnSortDropdownClick;
      AddChildControl(_sortDropdown);

      _sortOrderDropdown = new LightLabelWithImage(null, RenderUtils.Segoe10, RenderUtils.LinkBlueColor, CachedResources.ArrowDown)
      {
        HoverFont = RenderUtils.Segoe10Underline,
        ImageOnRight = true,
        LabelImageMargin = -2
      };
      _sortOrderDropdown.Click += OnSortOrderDropdownClick;
      AddChildControl(_sortOrderDropdown);

      _sortByLabel = new LightLabel(OStrings.O_ProducteevView_SortedBy, RenderUtils.Segoe10, RenderUtils.BlackColor, false);
      AddChildControl(_sortByLabel);
      _orderByLabel = new LightLabel(OStrings.O_ProducteevView_orderedBy, RenderUtils.Segoe10, RenderUtils.BlackColor, false);
      AddChildControl(_orderByLabel);

      // The list is a real WinForms control added to `_parent.Controls`, not a light child. That
      // is why it has a `KeyDown` hook, a `Focus` call and its own `PerformLayout` in `Layout`.
      _tasksList = new ProducteevViewListControl(handler, calendarView);
      _tasksList.KeyDown += OnTasksListKeyDown;
      _parent.Controls.Add(_tasksList);
    }

    /// <summary>
    /// Updates the view filter.
    /// </summary>
    public void UpdateViewFilter(bool invalidate = true)
    {
      // A null `FilterObject` means the whole network, so the title uses the provider name. An
      // object that is none of project, label or contact leaves the title and icon text unchanged.
      if (_handler.FilterObject == null)
      {
        _filterDropdown.Text = string.Format(OStrings.O_ProducteevView_NetworkTitle, _handler.Provider.ProviderName);
      }
      else if (_handler.FilterObject.IsProject)
      {
        _filterDropdown.Text = string.Format(OStrings.O_ProducteevView_ProjectTitle, _handler.FilterObject.Name);
      }
      else if (_handler.FilterObject.IsLabel)
      {
        _filterDropdown.Text = string.Format(OStrings.O_ProducteevView_LabelTitle, _handler.FilterObject.Name);
      }
      else if (_handler.FilterObject.IsContact)
      {
        _filterDropdown.Text = string.Format(OStrings.O_ProducteevView_ContactTitle, _handler.FilterObject.Name);
      }

      // The icon is a single character in the Producteev glyph font, converted invariantly so
      // culture cannot change it.
      if (_handler.FilterObject == null)
      {
        _filterIcon.Text = ((char)ProducteevFontCharacters.Network).ToString(CultureInfo.InvariantCulture);
      }
      else if (_handler.FilterObject.IsProject)
      {
        _filterIcon.Text = ((char)ProducteevFontCharacters.Project).ToString(CultureInfo.InvariantCulture);
      }
      else if (_handler.FilterObject.IsLabel)
      {
        _filterIcon.Text = ((char)ProducteevFontCharacters.Label).ToString(CultureInfo.InvariantCulture);
      }
      else if (_handler.FilterObject.IsContact)
      {
        _filterIcon.Text = ((char)ProducteevFontCharacters.Contact).ToString(CultureInfo.InvariantCulture);
      }

      // Dropdown texts are re-read from the handler. The create panel is reset with `false`,
      // unlike the `true` that `Clear` can pass.
      UpdateTasksControlDropdowns();
      _createTaskPanel.Clear(false);

      // Callers pass `false` to skip relayout when they will invalidate themselves; the
      // constructor-free default is `true`.
      if (invalidate)
      {
        InvalidateLayout();
      }
    }

    /// <summary>
    /// Displays a message instead of the tasks list.
    /// </summary>
    /// <param name="text">The text.</param>
    public void ShowMessage(string text)
    {
      // Null or empty text is rejected. The list is cleared as well as hidden, so stale tasks are
      // not kept behind the message.
      ArgChecker.AssertArgNotNullOrEmpty(text, "text");
      _tasksList.Clear();
      _tasksList.Visible = false;
      _message.Visible = true;
      _message.Text = text;
      InvalidateLayout();
    }

    /// <summary>
    /// `level` 0 gives a green popup, 1 gives yellow, and any other value gives red. The top margin
    /// is the create panel's bottom minus 1, so the popup appears just below that panel.
    /// </summary>
    public void ShowMessagePopup(string message, int duration, int level)
    {
      SolvaTraContext context = OutlookContext.Context;
      context.InvokeForm(() =>
        new PopupMessageForm(message, duration)
          {
            Font = RenderUtils.Segoe11,
            ForeColor = RenderUtils.BlackColor,
            BackColor =
              level == 0 ? RenderUtils.LightGreenColor :
              level == 1 ? RenderUtils.LightYellowColor :
              RenderUtils.LightRedColor,
            Alignment = ContentAlignment.TopCenter,
            Margin = HiDpiUtils.ScaleValue(new Padding(10, _createTaskPanel.BottomDeep - 1, 18, 0)),
            Padding = HiDpiUtils.ScaleValue(new Padding(5))
          }.ShowPopup(GetParentControl(), 0, 0));
    }

    /// <summary>
    /// Shows the tasks list.
    /// </summary>
    /// <param name="tasksItems">The tasks items.</param>
    public void ShowTasksList(List<JsonObject> tasksItems, bool hasMore, bool handleFocus, int adjustSelection)
    {
      // The previous cache is disposed before a new one is fetched from the context's cache
      // manager. The list then draws with the new cache.
      _imageCache.SafeDispose();
      _imageCache = SolvaTraContext.Context.ImageCacheManager.GetCache();
      _tasksList.ShowTasksList(tasksItems, _imageCache, hasMore, adjustSelection);
      _tasksList.Visible = true;
      _message.Visible = false;
      // Focus moves only when the caller asks for it, no filter popup is open, and the create
      // panel does not hold focus, so typing in the panel is not interrupted.
      if (handleFocus && !_dropdownOpen && !_createTaskPanel.Focused)
      {
        _tasksList.Focus();
      }
      InvalidateLayout(true, true);
    }

    /// <summary>
    /// Sets the focus on tasks list.
    /// </summary>
    public void SetFocusOnTasksList()
    {
      _tasksList.Focus();
    }

    /// <summary>
    /// Clears this instance & resets it to it's initial status.
    /// </summary>
    public void Clear(bool clearCreateTextbox)
    {
      // `clearCreateTextbox` decides whether the create panel is also reset. The list, message,
      // image cache and any open popup are reset every time.
      if (clearCreateTextbox)
      {
        _createTaskPanel.Clear(true);
      }
      _tasksList.Clear();
      _message.Visible = false;
      _imageCache.SafeDispose();
      _imageCache = null;
      // Close the popup if it is open.
      if ((_popup != null) && !_popup.IsDisposed)
      {
        _popup.SafeDispose();
        _popup = null;
      }
    }

    #region Private methods

    /// <summary>
    /// Opens a search popup over networks, projects, people and labels.
    /// </summary>
    private void OnFilterDropdownClick(LightComponent component, LightMouseEventArgs e)
    {
      _log.Debug("Show producteev filter popup...");
      _dropdownOpen = true;
      // Close the popup if it is open.
      if ((_popup != null) && !_popup.IsDisposed)
      {
        _popup.SafeDispose();
      }
      var parent = GetParentControl();
      // `ItemsToFilter` receives the current filter, or a network object built from the provider
      // id and name when no filter is set.
      _popup = new ProducteevAutoCompletePopup(parent.Handle, _handler.Provider, ProducteevSearchType.NetworkProjectsPeopleAndLabels)
      {
        ItemsToFilter = new ProducteevObjectBase[] { _handler.FilterObject ?? new ProducteevNetwork(_handler.Provider.ProviderId, _handler.Provider.ProviderName) }
      };
      ((ProducteevAutoCompletePopup)_popup).ItemsSelected += (filterObject) =>
      {
        _dropdownOpen = false;
        if (filterObject != null)
        {
          _handler.FilterObject = filterObject.IsNetwork ? null : filterObject;
          UpdateViewFilter(true);
          _handler.RefreshTasks();
        }
      };
      // The popup is anchored under the filter dropdown, 2 px below its bottom edge.
      _popup.ShowPopup(parent, _filterDropdown.LeftDeep, _filterDropdown.BottomDeep + 2);
    }

    private void OnCloseImageClick(LightComponent component, LightMouseEventArgs e)
    {
      _handler.CloseView();
    }

    private void OnAliasDropdownClick(LightComponent component, LightMouseEventArgs e)
    {
      _log.Debug("Show Alias popup...");
      // Close the popup if it is open.
      if ((_popup != null) && !_popup.IsDisposed)
      {
        _popup.SafeDispose();
      }

      // The callback runs its work through `InvokeFormAsync`. `Alias` is set before
      // `UpdateTasksControlDropdowns`, because that method reads the text back from the handler.
      var aliasDropDownList = new PopupListDropDown<ProducteevViewAlias>((int index, ProducteevViewAlias filter) =>
      {
        var context = SolvaTraContext.Context;
        context.InvokeFormAsync(() =>
        {
          _handler.Alias = filter;
          UpdateTasksControlDropdowns();
          InvalidateLayout();
          _handler.RefreshTasks();
        });
      });

      var items = new List<ListItem<ProducteevViewAlias>>();
      // One option per enum value. `Enum.GetValues` returns them ordered by underlying value, and
      // each label comes from `GetFilterText`, the same function used for the dropdown caption.
      foreach (ProducteevViewAlias alias in Enum.GetValues(typeof(ProducteevViewAlias)))
      {
        items.Add(new ListItem<ProducteevViewAlias>(ProducteevUiUtils.GetFilterText(alias), alias));
      }
      aliasDropDownList.SetOptions(items);

      _popup = aliasDropDownList;
      // The popup is placed 3 px under the dropdown, using the scroll-adjusted bottom.
      _popup.ShowPopup(GetParentControl(), _aliasDropdown.LeftDeep, _aliasDropdown.BottomDeepScroll + 3);

    }

    /// <summary>
    /// Follows the same steps as the alias dropdown, but for `_handler.Sort`, with labels from
    /// `GetSortText`.
    /// </summary>
    private void OnSortDropdownClick(LightComponent component, LightMouseEventArgs e)
    {
      _log.Debug("Show sort popup...");
      // Close the popup if it is open.
      if ((_popup != null) && !_popup.IsDisposed)
      {
        _popup.SafeDispose();
      }

      var sortDropDownList = new PopupListDropDown<ProducteevViewSort>((int index, ProducteevViewSort sort) =>
      {
        var context = SolvaTraContext.Context;
        context.InvokeFormAsync(() =>
        {
          _handler.Sort = sort;
          UpdateTasksControlDropdowns();
          InvalidateLayout();
          _handler.RefreshTasks();
        });
      });

      var items = new List<ListItem<ProducteevViewSort>>();
      foreach (ProducteevViewSort sort in Enum.GetValues(typeof(ProducteevViewSort)))
      {
        items.Add(new ListItem<ProducteevViewSort>(ProducteevUiUtils.GetSortText(sort), sort));
      }
      sortDropDownList.SetOptions(items);

      _popup = sortDropDownList;
      _popup.ShowPopup(GetParentControl(), _sortDropdown.LeftDeep, _sortDropdown.BottomDeepScroll + 3);
    }

    /// <summary>
    /// Follows the same steps as the alias dropdown, but for `_handler.SortOrder`, with labels from
    /// `GetSortOrderText`.
    /// </summary>
    private void OnSortOrderDropdownClick(LightComponent component, LightMouseEventArgs e)
    {
      _log.Debug("Show sort order popup...");
      // Close the popup if it is open.
      if ((_popup != null) && !_popup.IsDisposed)
      {
        _popup.SafeDispose();
      }

      var sortOrderDropDownList = new PopupListDropDown<ProducteevViewSortOrder>((int index, ProducteevViewSortOrder sortOrder) =>
      {
        var context = SolvaTraContext.Context;
        context.InvokeFormAsync(() =>
        {
          _handler.SortOrder = sortOrder;
          UpdateTasksControlDropdowns();
          InvalidateLayout();
          _handler.RefreshTasks();
        });
      });

      var items = new List<ListItem<ProducteevViewSortOrder>>();
      foreach (ProducteevViewSortOrder sortOrder in Enum.GetValues(typeof(ProducteevViewSortOrder)))
      {
        items.Add(new ListItem<ProducteevViewSortOrder>(ProducteevUiUtils.GetSortOrderText(sortOrder), sortOrder));
      }
      sortOrderDropDownList.SetOptions(items);

      _popup = sortOrderDropDownList;
      _popup.ShowPopup(GetParentControl(), _sortOrderDropdown.LeftDeep, _sortOrderDropdown.BottomDeepScroll + 3);
    }

    /// <summary>
    /// Captions come only from handler state. Callers must change the handler first, then call this
    /// method, then invalidate the layout so new text widths are measured.
    /// </summary>
    private void UpdateTasksControlDropdowns()
    {
      _aliasDropdown.Text = ProducteevUiUtils.GetFilterText(_handler.Alias);
      _sortDropdown.Text = ProducteevUiUtils.GetSortText(_handler.Sort);
      _sortOrderDropdown.Text = ProducteevUiUtils.GetSortOrderText(_handler.SortOrder);
    }

    /// <summary>
    /// Shift+Tab inside the task list sends focus back to the create-task panel.
    /// </summary>
    private void OnTasksListKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Shift &&
        (e.KeyCode == Keys.Tab))
      {
        _createTaskPanel.Focus();
      }
    }

    /// <summary>
    /// Called to fill the background.
    /// </summary>
    /// <param name="g">The graphics.</param>
    /// <param name="clipRectangle">The clip rect.</param>
    protected override void PaintBackground(Graphics g, Rectangle clipRectangle)
    {
      g.DrawLine(RenderUtils.BorderPen, 0, _createTaskPanel.TopDeep - 7, Width, _createTaskPanel.TopDeep - 7);
      g.FillRectangle(Brushes.WhiteSmoke, 0, _createTaskPanel.TopDeep - 6, Width, _createTaskPanel.Height + 11);
      g.DrawLine(RenderUtils.BorderPen, 0, _tasksList.Top - 1, Width, _tasksList.Top - 1);

      // On Outlook 2007 only, a theme border is drawn around the whole control. `Layout` insets
      // content by 1 px to leave room for it.
      if (((SolvaTraContext)OutlookContext.Context).OfficeVersion == Office.Common.OfficeVersion.Outlook2007)
      {
        g.DrawRectangle(Office.Common.ThemeHelper.GetBorderPen2007(), LeftDeep, TopDeepScroll, Width - 1, Height);
      }
    }

    /// <summary>
    /// Performs the control layout of the attached child controls.
    /// </summary>
    protected override void Layout()
    {
      // Layout is skipped while the parent is hidden. Otherwise the control is sized to fill the
      // parent.
      if (!_parent.Visible) { return; }
      Size = _parent.Size;

      // `adjustLeft2007` is 1 on Outlook 2007 and 0 elsewhere. It shifts content away from the
      // extra border.
      var adjustLeft2007 = ((SolvaTraContext)OutlookContext.Context).OfficeVersion == Office.Common.OfficeVersion.Outlook2007 ? 1 : 0;
      var scaledSix2010 = HiDpiUtils.ScaleValue(6);
      _filterIcon.Left = HiDpiUtils.ScaleValue(6) + adjustLeft2007;
      _filterDropdown.Location = new Point(_filterIcon.Right, HiDpiUtils.ScaleValue(6) + adjustLeft2007 + 1);
      // Centers the icon vertically on the dropdown, plus 1 px. With a dropdown height of 20 and
      // an icon height of 14, the icon top is the dropdown top + 3 + 1.
      _filterIcon.Top = _filterDropdown.Top + (_filterDropdown.Height - _filterIcon.Height) / 2 + 1;
      _closeImage.Top = _filterDropdown.Top + (_filterDropdown.Height - _closeImage.Height) / 2 + 2;
      _closeImage.Left = Width - _closeImage.Width - scaledSix2010 - adjustLeft2007;
      // Limits the filter title so it ends 2 px before the close image, which is right-aligned.
      _filterDropdown.MaxWidth = _closeImage.Left - _filterDropdown.Left - 2;
      _filterDropdown.PerformLayout();

      _aliasDropdown.Location = new Point(_filterIcon.Left, _filterDropdown.Bottom + HiDpiUtils.ScaleValue(10));
      _aliasDropdown.MaxWidth = Width - _aliasDropdown.Left - scaledSix2010;
      _aliasDropdown.PerformLayout();

      // Each label and dropdown is first placed after the previous one. If its right edge passes
      // `Width - scaledSix2010`, it moves to a new line at the alias dropdown's left. For example,
      // with `Width` 300 the limit is 294, so a label ending at 310 wraps 3 px below the alias
      // dropdown.
      _sortByLabel.Location = new Point(_aliasDropdown.Right + 1, _aliasDropdown.Top);
      _sortByLabel.PerformLayout();
      if (_sortByLabel.Right > (Width - scaledSix2010))
      {
        _sortByLabel.Location = new Point(_aliasDropdown.Left, _aliasDropdown.Bottom + 3);
      }

      // The -2 offset tucks the dropdown against the label. `MaxWidth = Width` lets it measure its
      // natural width before the overflow check.
      _sortDropdown.Location = new Point(_sortByLabel.Right - 2, _sortByLabel.Top);
      _sortDropdown.MaxWidth = Width;
      _sortDropdown.PerformLayout();
      if (_sortDropdown.Right > (Width - scaledSix2010))
      {
        _sortDropdown.Location = new Point(_aliasDropdown.Left, _sortByLabel.Bottom + 3);
        // After wrapping, the width is capped to the space left on the new line and the control is
        // measured again.
        _sortDropdown.MaxWidth = Width - _aliasDropdown.Left - scaledSix2010;
        _sortDropdown.PerformLayout();
      }

      _orderByLabel.Location = new Point(_sortDropdown.Right + 1, _sortDropdown.Top);
      _orderByLabel.PerformLayout();
      if (_orderByLabel.Right > (Width - scaledSix2010))
      {
        _orderByLabel.Location = new Point(_aliasDropdown.Left, _sortDropdown.Bottom + 3);
      }

      _sortOrderDropdown.Location = new Point(_orderByLabel.Right - 2, _orderByLabel.Top);
      _sortOrderDropdown.MaxWidth = Width;
      _sortOrderDropdown.PerformLayout();
      if (_sortOrderDropdown.Right > (Width - scaledSix2010))
      {
        _sortOrderDropdown.Location = new Point(_aliasDropdown.Left, _orderByLabel.Bottom + 3);
        // By this point `Left` already equals the alias dropdown's left, so the cap matches the
        // one used for `_sortDropdown`.
        _sortOrderDropdown.MaxWidth = Width - _sortOrderDropdown.Left - scaledSix2010;
        _sortOrderDropdown.PerformLayout();
      }

      // The panel starts 4 px left of the icon, and its width adds back those 4 px so its right
      // inset still matches `scaledSix2010`.
      _createTaskPanel.Location = new Point(_filterIcon.Left - 4, _sortOrderDropdown.Bottom + HiDpiUtils.ScaleValue(15));
      _createTaskPanel.Width = Width - _createTaskPanel.Left - scaledSix2010 + 4;
      _createTaskPanel.PerformLayout();

      _tasksList.Location = new Point(adjustLeft2007, _createTaskPanel.Bottom + HiDpiUtils.ScaleValue(6));
      // The list fills all remaining height and loses 1 px on each side only on Outlook 2007.
      _tasksList.Size = new Size(Width - 2 * adjustLeft2007, Height - _tasksList.Top);

      // When visible, the message is wrapped to the control width minus a scaled 4 px, then
      // centered horizontally with a 3 px shift. The list is laid out only when the message is
      // hidden.
      if (_message.Visible)
      {
        _message.MaxWidth = Width - HiDpiUtils.ScaleValue(4);
        _message.PerformLayout();
        _message.Top = _createTaskPanel.Bottom + HiDpiUtils.ScaleValue(20);
        _message.Left = (Width - _message.Width) / 2 + 3;
      }
      else
      {
        _tasksList.PerformLayout();
      }
    }
    #endregion
  }
}
