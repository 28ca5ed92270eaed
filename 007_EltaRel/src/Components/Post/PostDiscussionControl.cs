/*
 * Provides the panel where a user composes a discussion post: the service provider, the
 * destination (a place, specific people or the entire community), the title, categories, tags, a
 * question flag and, when an email is being converted, a link back to that email and a notify
 * option. The constructor builds the controls, fills the provider list and the destination
 * options, and sets up the destination row. LoadDataFromPostItem restores earlier choices from the
 * post item's user properties and only afterwards hooks the provider, recipient, question and
 * title handlers. Those handlers then write each change back into user properties as it happens.
 * UpdatePostItemBeforeSend validates the form and writes the final values. OnLayout stacks the
 * rows and sets the panel's own Height, and OnPaintBackground draws frames at the positions that
 * layout computed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using CommonUI;
using CommonUI.AutoComplete;
using CommonUI.Files;
using CommonUI.LightUi;
using CommonUI.Misc;

using SolvaTra.Common;
using SolvaTra.Common.Config;
using SolvaTra.Common.Context;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Outlook.Common.Strings;
using SolvaTra.Providers.Minevio;
using SolvaTra.Providers.Minevio.Services;

using EltaRel.Components.Post.Panels;
using EltaRel.Properties;

using MessageBox = CommonUI.MessageBox;

namespace EltaRel.Components.Post
{
    /// <summary>
    /// Panel hosted by a discussion inspector; the base class supplies the ServiceProvider property
    /// and the ServiceProviderChanging and ServiceProviderChanged events that this control hooks in
    /// its constructor.
    /// </summary>
    internal sealed class PostDiscussionControl : DiscussionInspectorPanelBase
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly LightLabel _providersLabel;
        private readonly ComboBox _providersComboBox;

        private readonly LightLabel _postToLabel;
        private readonly ComboBox _postOptionsComboBox;
        private readonly PeoplePlacesTextBox _postToTextBox;

        private readonly LightLabel _titleLabel;
        private readonly ExtendedTextBox _titleTextBox;

        private readonly CheckBox _markAsQuestionCheckBox;
        private readonly LightLabel _markAsQuestionInfo;

        private readonly LightLabel _convertLabel;
        private readonly LightLabel _convertedItemLabel;
        private readonly LightImage _convertedItemImage;

        private readonly CheckBox _notifyToExternalCheckBox;

        /// <summary>
        /// The item whose user properties every handler writes to, so that choices survive until
        /// the post is sent.
        /// </summary>
        private readonly IPostItem _postItem;
        /// <summary>
        /// When true, the convert row and the notify checkbox are shown, and the destination
        /// options, tags and categories are limited to what the server supports for conversions.
        /// </summary>
        private readonly Boolean _isConvertToDiscussion;
        /// <summary>
        /// Used directly as a destination combo index, both when options are first built and when
        /// the combo has no selection.
        /// </summary>
        private readonly DiscussionVisibilityTypes _defaultVisibility;

        /// <summary>
        /// Lets the provider handler ignore events that don't change the index, and gives the index
        /// to return to when a provider switch is refused.
        /// </summary>
        private Int32 _lastSelectedProviderIndex;
        /// <summary>
        /// Starts at 0, so selecting index 0 during construction is ignored by OnPostOptionChanged;
        /// the constructor therefore calls ChangeUIPostOption itself.
        /// </summary>
        private Int32 _lastSelectedPostOptionIndex;

        /// <summary>
        /// Set once the user picks a question value that differs from the server default; after
        /// that, provider switches keep the user's choice instead of applying the new server's
        /// default.
        /// </summary>
        private Boolean _markAsQuestionChangedByUser;

        /// <summary>
        /// Container picked in the post-to box; sending with the place option requires it, and a
        /// named one blocks a provider switch.
        /// </summary>
        private MinevioContainer _selectedFolder;

        /// <summary>
        /// Last title written to the item's subject; the lost-focus handler compares against it so
        /// it only writes when the text really changed.
        /// </summary>
        private String _titleBeforeChange = String.Empty;

        /// <summary>
        /// Height of the post-to box at the last relayout; the resize handler relayouts only when
        /// the height differs from this.
        /// </summary>
        private Int32 _oldPostToHeight;

        /// <summary>
        /// Entry id of the source email, read from user properties; clicking the converted-item
        /// label opens that email only when the id is non-empty.
        /// </summary>
        private String _convertedEmailEntryId;

        private readonly LightLabel _categoriesLabel;
        private readonly CategoriesPanel _categoriesPanel;

        private readonly LightLabel _tagsLabel;
        private readonly TagsTextBox _tagsTextBox;

        public PostDiscussionControl(IPostItem postItem, Boolean isConvertToDiscussion,
            DiscussionVisibilityTypes defaultVisibility)
        {
            // The fields must be set before the Init calls below, because InitPostOptions and
            // ShowHideCategories read the convert flag and the default visibility.
            _postItem = postItem;
            _isConvertToDiscussion = isConvertToDiscussion;
            _defaultVisibility = defaultVisibility;

            // Layout is suspended while the children are added, so OnLayout runs once at the end
            // instead of after every addition.
            this.SuspendLayout();

            // Light labels and the image are created with the panel as their owner and are
            // positioned in OnLayout; only real WinForms controls go through Controls.Add.
            _providersLabel = new LightLabel(this, OStrings.O_Post_NewDiscussionPanel_PostBy_Label, RenderUtils.Segoe8, Color.Black);
            _providersComboBox = new ComboBox();
            _providersComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            _providersComboBox.FlatStyle = FlatStyle.Flat;
            _providersComboBox.Padding = new Padding(0, 0, 0, 0);
            Controls.Add(_providersComboBox);

            _postToLabel = new LightLabel(this, OStrings.O_Post_NewPublicDiscussionPanel_PostTo_Label, RenderUtils.Segoe8, Color.Black);
            _postOptionsComboBox = new ComboBox();
            _postOptionsComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            _postOptionsComboBox.FlatStyle = FlatStyle.Flat;
            // Hooked before InitPostOptions selects an index, but the handler returns early for
            // index 0 because _lastSelectedPostOptionIndex also starts at 0.
            _postOptionsComboBox.SelectedIndexChanged += OnPostOptionChanged;
            Controls.Add(_postOptionsComboBox);

            _postToTextBox = new PeoplePlacesTextBox();
            Controls.Add(_postToTextBox);

            _titleLabel = new LightLabel(this, OStrings.O_Post_NewDiscussionPanel_Title_Label, RenderUtils.Segoe8, Color.Black);
            _titleTextBox = new ExtendedTextBox();
            _titleTextBox.BorderStyle = BorderStyle.None;
            _titleTextBox.ForeColor = Color.Black;
            Controls.Add(_titleTextBox);

            _categoriesLabel = new LightLabel(this, GStrings.PublishForm_DocumentCategoriesLabel, RenderUtils.Segoe8);
            _categoriesPanel = new CategoriesPanel();
            _categoriesPanel.BackColor = Color.White;
            _categoriesPanel.MaxLinesCount = 2;
            Controls.Add(_categoriesPanel);

            _tagsLabel = new LightLabel(this, GStrings.PublishForm_DocumentTagsLabel, RenderUtils.Segoe8);
            _tagsTextBox = new TagsTextBox();
            _tagsTextBox.Font = RenderUtils.Segoe8;
            _tagsTextBox.MaxLinesCount = 3;
            _tagsTextBox.InfoText = GStrings.G_TagsTextBoxInfo;
            Controls.Add(_tagsTextBox);

            _convertLabel = new LightLabel(this, OStrings.CTDP_ConvertLabel, RenderUtils.Segoe8, Color.Black);
            _convertedItemImage = new LightImage(this, CachedResources.EmailIcon);
            // Starts without text; FillConvertData later sets it to the title.
            _convertedItemLabel = new LightLabel(this, null, RenderUtils.Segoe8, Color.Black, true);
            _convertedItemLabel.HoverFont = RenderUtils.Segoe8Underline;
            _convertedItemLabel.Click += OnConvertedMsgClicked;
            _notifyToExternalCheckBox = new CheckBox();
            _notifyToExternalCheckBox.Font = RenderUtils.Segoe9Bold;
            _notifyToExternalCheckBox.Text = OStrings.CTDP_NotifyCheckBox;
            _notifyToExternalCheckBox.AutoEllipsis = true;
            Controls.Add(_notifyToExternalCheckBox);
            // The convert row and the notify checkbox share the convert flag, so outside convert
            // mode OnLayout and OnPaintBackground skip them.
            _convertLabel.Visible = _convertedItemImage.Visible = _convertedItemLabel.Visible =
                _notifyToExternalCheckBox.Visible = _isConvertToDiscussion;
            // When mentions are disabled the notify checkbox stays hidden even in convert mode,
            // yet UpdatePostItemBeforeSend still writes its Checked value.
            if (ConfigManager.IsSettingTrue(MachineSetting.MentionsDisabled))
            {
                _notifyToExternalCheckBox.Visible = false;
            }

            _markAsQuestionCheckBox = new CheckBox();
            _markAsQuestionCheckBox.Font = RenderUtils.Segoe9Bold;
            _markAsQuestionCheckBox.Text = OStrings.O_Post_NewDiscussionPanel_Question_ChkBox;
            _markAsQuestionCheckBox.AutoEllipsis = true;
            Controls.Add(_markAsQuestionCheckBox);

            _markAsQuestionInfo = new LightLabel(this, OStrings.O_Post_NewDiscussionPanel_QuestionInfo_Label,
                RenderUtils.Segoe7, Color.Gray);

            DoubleBuffered = true;
            Font = RenderUtils.Segoe8;

            ServiceProviderChanging += OnProviderChanging;
            ServiceProviderChanged += OnProviderChanged;
            _postToTextBox.Resize += OnPostToTextBoxResize;

            // Order matters: InitPostOptions and ShowHideCategories get the provider from the
            // provider combo, which InitServiceProviders has to fill and select first.
            InitServiceProviders();
            InitPostOptions();
            // ChangeUIPostOption below sets category visibility again for each of the three
            // destination options.
            ShowHideCategories(true);
            // Falls back to the default visibility when no option is selected, which happens when
            // no provider was available to build the options.
            ChangeUIPostOption(_postOptionsComboBox.SelectedIndex < 0 ? (Int32)_defaultVisibility : _postOptionsComboBox.SelectedIndex);

            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Throws PostDiscussionException carrying a user-facing message when the form is
        /// incomplete and otherwise returns true. With index 0 (place) a container is required and
        /// with index 1 (people) at least one recipient; any other index needs no destination. In
        /// every case the title must contain a non-whitespace character.
        /// </summary>
        public override Boolean UpdatePostItemBeforeSend(IPostItem postItem)
        {
            if (_postOptionsComboBox.SelectedIndex == 0 /* New topic in container */)
            {
                if (_selectedFolder == null)
                {
                    throw new PostDiscussionException(OStrings.Post_ChooseContainerMessage);
                }
            }
            else if (_postOptionsComboBox.SelectedIndex == 1 /* New private message */ &&
                     !_postToTextBox.Items.Any())
            {
                throw new PostDiscussionException(OStrings.Post_ChoosePeopleMessage);
            }

            if (_titleTextBox.Text.Trim().IsNullOrEmpty())
            {
                throw new PostDiscussionException(OStrings.Post_EnterTitleMessage);
            }

            // The subject receives the untrimmed text and is also recorded as the last written
            // title, so a later lost-focus event won't write it again.
            _titleBeforeChange = postItem.Subject = _titleTextBox.Text;

            // User properties go to the item given to the constructor, while the subject above
            // goes to the argument.
            UserPropertiesHelper.SetUserPropertyValue(_postItem, PostPropertyNames.MarkAsQuestion,
                _markAsQuestionCheckBox.Checked.ToString());
            UserPropertiesHelper.SetUserPropertyValue(_postItem, PostPropertyNames.NotifyRecipients,
                _notifyToExternalCheckBox.Checked.ToString());

            // Categories are stored as "id^name" pairs joined by ";". For example, categories 7
            // "Sales" and 9 "HR" give "7^Sales;9^HR", and no categories gives an empty string.
            MinevioCategory[] categories = _categoriesPanel.Categories;
            if (categories.Any())
            {
                String val;
                val = String.Join(";", categories.Select(c => String.Format("{0}^{1}", c.Id, c.Name)).ToArray());

                UserPropertiesHelper.SetUserPropertyValue(_postItem, PostPropertyNames.PlaceCategories, val);
            }
            else
            {
                UserPropertiesHelper.SetUserPropertyValue(_postItem, PostPropertyNames.PlaceCategories, String.Empty);
            }

            // Tags are stored by name, joined by ";", so tags "a" and "b" give "a;b". A null array
            // writes an empty string, and an empty array yields an empty string through Join as
            // well.
            MinevioTag[] tags = _tagsTextBox.Items;
            if (tags != null)
            {
                String val;
                val = String.Join(";", tags.Select(t => String.Format("{0}", t.Name)).ToArray());
                UserPropertiesHelper.SetUserPropertyValue(_postItem, PostPropertyNames.Tags, val);
            }
            else
            {
                UserPropertiesHelper.SetUserPropertyValue(_postItem, PostPropertyNames.Tags, String.Empty);
            }

            return true;
        }

        /// <summary>
        /// FillTitle runs first because FillConvertData copies the title text into the
        /// converted-item label. Providers are filled before the question flag because its fallback
        /// reads the selected provider.
        /// </summary>
        public override void LoadDataFromPostItem(IPostItem postItem, Boolean isPosted)
        {
            if (postItem != null)
            {
                FillTitle(postItem);
                FillServiceProviders(postItem);
                FillMarkAsQuestion(postItem);
                FillPostLocation(postItem);
                FillConvertData(postItem, isPosted);
            }

            // Hooked only after the values are restored, so the restore itself is not written back
            // to properties and is not counted as a user change to the question flag.
            _providersComboBox.SelectedIndexChanged += OnSelectedProviderChanged;
            _postToTextBox.ItemsChanged += OnPostToSelected;
            _markAsQuestionCheckBox.CheckedChanged += OnMarkAsQuestionChanged;
            _titleTextBox.LostFocus += OnTitleTextBoxLostFocus;
        }

        /// <summary>
        /// Toggles the editable inputs, then lets the base class apply its own enable state.
        /// </summary>
        public override void SetEnableDisable(Boolean enable)
        {
            _providersComboBox.Enabled = enable;
            _postOptionsComboBox.Enabled = enable;
            _postToTextBox.Enabled = enable;
            _titleTextBox.Enabled = enable;
            _markAsQuestionCheckBox.Enabled = enable;
            _notifyToExternalCheckBox.Enabled = enable;
            _categoriesPanel.Enabled = enable;
            base.SetEnableDisable(enable);
        }

        public override Control GetFirstFocusControl()
        {
            // Focus starts at the destination box rather than at the provider combo.
            return _postToTextBox;
        }

        public override IEnumerable<Control> GetFocusControls()
        {
            // Lists the focusable inputs in the order OnLayout stacks them; categories and tags
            // are not part of the list.
            return new Control[]
            {
                _providersComboBox, _postOptionsComboBox, _postToTextBox, _titleTextBox, _markAsQuestionCheckBox,
                _notifyToExternalCheckBox
            };
        }

        /// <summary>
        /// A label column as wide as the widest label is placed on the left and the inputs to its
        /// right. currentY tracks the top of the next free row, and Height is set to the bottom of
        /// the last row shown, so the panel grows and shrinks with its content.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs e)
        {
            // Labels are laid out first so that RightDeep reflects their measured text before the
            // column width is taken from it.
            _providersLabel.PerformLayout();
            _postToLabel.PerformLayout();
            _titleLabel.PerformLayout();
            _convertLabel.PerformLayout();
            _categoriesLabel.PerformLayout();
            _tagsLabel.PerformLayout();

            // Max width of left labels in pixels
            Int32 leftMaxWidth = Math.Max(_providersLabel.RightDeep, _postToLabel.RightDeep);
            leftMaxWidth = Math.Max(leftMaxWidth, _titleLabel.RightDeep);
            leftMaxWidth = Math.Max(leftMaxWidth, _convertLabel.RightDeep);
            leftMaxWidth = Math.Max(leftMaxWidth, _categoriesLabel.RightDeep);
            leftMaxWidth = Math.Max(leftMaxWidth, _tagsLabel.RightDeep);

            // The destination combo only ever widens: it takes the larger of its current width and
            // the longest option text plus ScaleValue(20). A longest option of 140 px makes it at
            // least 140 px plus the scaled 20.
            Int32 comboWidth = 0;
            foreach (Object item in _postOptionsComboBox.Items)
            {
                Size textSize = TextRenderer.MeasureText(item.ToString(), _providersComboBox.Font);
                comboWidth = Math.Max(comboWidth, textSize.Width);
            }

            Int32 vSpace = 5;
            Int32 hSpace = 2;
            Int32 border = 1;

            _providersComboBox.Top = border;
            _providersComboBox.Left = leftMaxWidth + hSpace + border;
            // The provider combo spans from the label column to 5 px short of the right edge,
            // leaving one pixel for the frame drawn in OnPaintBackground.
            _providersComboBox.Width = Width - _providersComboBox.Left - border - 5;
            // The label is centred on the combo; a 21 px combo and a 13 px label give an offset of
            // 4.
            _providersLabel.Top = _providersComboBox.Top + (_providersComboBox.Height - _providersLabel.Height) / 2;

            Int32 currentY = _providersComboBox.Bottom + border + vSpace;
            _postOptionsComboBox.Top = currentY + border;
            _postOptionsComboBox.Left = leftMaxWidth + hSpace + border;
            _postOptionsComboBox.Width = Math.Max(_postOptionsComboBox.Width, comboWidth + HiDpiUtils.ScaleValue(20));

            // The post-to box shares the destination combo's row, to its right. When the box is
            // hidden (entire community), the next row starts just below the combo.
            if (_postToTextBox.Visible)
            {
                Padding textPadding = GetPostToTextBoxPadding();

                _postToTextBox.Top = currentY + textPadding.Top;
                _postToTextBox.Left = _postOptionsComboBox.Right + border + 5 + textPadding.Left;
                _postToTextBox.Width = Width - _postToTextBox.Left - textPadding.Right - 5;
                _postToLabel.Top = _postOptionsComboBox.Top + (_postOptionsComboBox.Height - _postToLabel.Height) / 2;
                currentY = _postToTextBox.Bottom + textPadding.Bottom + vSpace;
            }
            else
            {
                currentY = _postOptionsComboBox.Bottom + border + vSpace;
            }

            // Padding makes the title frame as tall as the combo plus its two border pixels, so
            // the title row lines up with the rows above.
            Padding titlePadding = GetTextBoxPadding(_titleTextBox, _postOptionsComboBox.Height + 2 * border);
            _titleTextBox.Top = currentY + titlePadding.Top;
            _titleTextBox.Left = leftMaxWidth + hSpace + titlePadding.Left;
            _titleTextBox.Width = Width - _titleTextBox.Left - titlePadding.Right - 5;
            _titleLabel.Top = _titleTextBox.Top + (_titleTextBox.Height - _titleLabel.Height) / 2;

            // Advances by the full framed height, meaning the text box plus its top and bottom
            // padding.
            currentY = currentY + _titleTextBox.Height + titlePadding.Top + titlePadding.Bottom + vSpace;

            if (_categoriesLabel.Visible)
            {
                currentY += 2;
                _categoriesLabel.Top = currentY;
                currentY = _categoriesLabel.Bottom + vSpace;
                // The panel is aligned to the label's TopDeepScroll minus one pixel; currentY is
                // then taken from the panel's bottom, which replaces the value taken from the
                // label.
                _categoriesPanel.Top = _categoriesLabel.TopDeepScroll - 1;
                _categoriesPanel.Left = leftMaxWidth + hSpace;
                _categoriesPanel.Width = Width - _categoriesPanel.Left - 5;
                currentY = _categoriesPanel.Bottom + vSpace;
            }

            if (_tagsLabel.Visible)
            {
                currentY += 2;
                _tagsLabel.Top = currentY;
                // This intermediate currentY is overwritten by the tags box's bottom a few lines
                // later.
                currentY = _tagsLabel.Bottom + hSpace;
                _tagsTextBox.Top = _tagsLabel.TopDeepScroll - 1;
                _tagsTextBox.Left = leftMaxWidth + hSpace;
                _tagsTextBox.Width = Width - _tagsTextBox.Left - 5;
                currentY = _tagsTextBox.Bottom + vSpace;
            }

            if (_convertLabel.Visible)
            {
                // The convert row is as tall as a framed combo, and the label, image and item
                // label are each centred in it.
                Int32 convertLabelHeight = _postOptionsComboBox.Height + border * 2;
                _convertLabel.Top = currentY + (convertLabelHeight - _convertLabel.Height) / 2;

                Int32 marginTop = (convertLabelHeight - _convertedItemImage.Height)/2;
                _convertedItemImage.PerformLayout();
                _convertedItemImage.Top = currentY + marginTop;
                // The image is inset horizontally by the same amount as its vertical margin.
                _convertedItemImage.Left = leftMaxWidth + hSpace + marginTop;

                // Limits the item label to the space right of the image minus 15 px, so a long
                // subject stays inside the panel.
                _convertedItemLabel.MaxWidth = Width - _convertedItemImage.Right - 15;

                _convertedItemLabel.PerformLayout();
                _convertedItemLabel.Top = currentY + (convertLabelHeight - _convertedItemLabel.Height) / 2;

                _convertedItemLabel.Left = _convertedItemImage.Right + 5;                

                currentY += convertLabelHeight + vSpace;
            }

            // The checkbox gets its preferred width so the info label can follow directly to its
            // right. Left is never set here, so the checkbox sits at its default left position.
            Size preffered = _markAsQuestionCheckBox.GetPreferredSize(new Size(Width - 5, HiDpiUtils.ScaleValue(20)));

            _markAsQuestionCheckBox.Top = currentY + vSpace;
            _markAsQuestionCheckBox.Width = preffered.Width;
            Int32 markAsQuestionInfoMaxWidth = Width - _markAsQuestionCheckBox.Right - 5;
            // The info label is hidden when less than a scaled 30 px is left beside the checkbox.
            _markAsQuestionInfo.Visible = markAsQuestionInfoMaxWidth > HiDpiUtils.ScaleValue(30);
            _markAsQuestionInfo.MaxWidth = markAsQuestionInfoMaxWidth;
            _markAsQuestionInfo.PerformLayout();
            _markAsQuestionInfo.Left = _markAsQuestionCheckBox.Right;
            _markAsQuestionInfo.Top = _markAsQuestionCheckBox.Top + (_markAsQuestionCheckBox.Height -
                                                                     _markAsQuestionInfo.Height)/2;
            currentY = _markAsQuestionCheckBox.Bottom;

            if (_notifyToExternalCheckBox.Visible)
            {
                preffered = _notifyToExternalCheckBox.GetPreferredSize(new Size(Width - 5, HiDpiUtils.ScaleValue(20)));

                _notifyToExternalCheckBox.Top = currentY + vSpace;
                _notifyToExternalCheckBox.Width = preffered.Width;
                currentY = _notifyToExternalCheckBox.Bottom;
            }

            // Panel height follows the content, ending at the bottom of the last checkbox shown.
            Height = currentY;
        }

        /// <summary>
        /// Draws frames around the children at the positions from the last layout. The combos get a
        /// one-pixel frame. The text boxes get a white fill plus a frame that includes their
        /// padding, so they look as tall as the combos.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);

            Graphics g = e.Graphics;

            Rectangle rect = new Rectangle(_providersComboBox.Left, _providersComboBox.Top,
                _providersComboBox.Width - 1, _providersComboBox.Height - 1);
            rect.Inflate(1, 1);
            g.DrawRectangle(Pens.DarkGray, rect);

            rect = new Rectangle(_postOptionsComboBox.Left, _postOptionsComboBox.Top,
                _postOptionsComboBox.Width - 1, _postOptionsComboBox.Height - 1);
            rect.Inflate(1, 1);
            g.DrawRectangle(Pens.DarkGray, rect);

            if (_postToTextBox.Visible)
            {
                Padding padding = GetPostToTextBoxPadding();
                rect = new Rectangle(_postToTextBox.Left - padding.Left, _postToTextBox.Top - padding.Top,
                    _postToTextBox.Width + padding.Left + padding.Right - 1,
                    _postToTextBox.Height + padding.Top + padding.Bottom - 1);
                g.FillRectangle(Brushes.White, rect);
                g.DrawRectangle(Pens.DarkGray, rect);
            }

            // Uses the same combo height plus 2 as OnLayout's 2 * border, so the painted frame
            // matches the laid-out padding.
            Padding titlePadding = GetTextBoxPadding(_titleTextBox, _postOptionsComboBox.Height + 2);
            rect = new Rectangle(_titleTextBox.Left - titlePadding.Left, _titleTextBox.Top - titlePadding.Top,
                _titleTextBox.Width + titlePadding.Left + titlePadding.Right - 1,
                _titleTextBox.Height + titlePadding.Top + titlePadding.Bottom - 1);
            g.FillRectangle(Brushes.White, rect);
            g.DrawRectangle(Pens.DarkGray, rect);

            if (_convertedItemLabel.Visible && _convertedItemImage.Visible)
            {
                // The convert frame reuses the title frame's left, width and height. A 23 px title
                // frame and a 16 px image give a margin of 3, so the frame top is 3 px above the
                // image.
                Int32 margin = (rect.Height - _convertedItemImage.Height)/2;
                rect = new Rectangle(rect.Left, _convertedItemImage.Top - margin, rect.Width, rect.Height);
                g.FillRectangle(Brushes.White, rect);
                g.DrawRectangle(Pens.DarkGray, rect);
            }
            if (_tagsTextBox.Visible)
            {
                DrawBorder(g, _tagsTextBox, Pens.DarkGray);
            }

            if (_categoriesPanel.Visible)
            {
                DrawBorder(g, _categoriesPanel, Pens.DarkGray);
            }
        }

        /// <summary>
        /// Draws a DarkGray frame one pixel outside the control's bounds on every side.
        /// </summary>
        private void DrawBorder(Graphics g, Control textbox, Pen pen)
        {
            Padding padding = new Padding(1, 1, 1, 1);
            Rectangle rect = new Rectangle(textbox.Left - padding.Left, textbox.Top - padding.Top,
                textbox.Width + padding.Left + padding.Right - 1,
                textbox.Height + padding.Top + padding.Bottom - 1);
            g.DrawRectangle(Pens.DarkGray, rect);
        }

        /// <summary>
        /// Builds the destination options for the selected provider. A place is always offered.
        /// Specific people are offered unless user-container discussions are disabled, and in
        /// convert mode only on servers with extended API 2.5 or later. The entire community needs
        /// the same switch off and, normally, core API major 3 or higher, or extended API 2.5 in
        /// convert mode. Without a provider nothing is added.
        /// </summary>
        private void InitPostOptions()
        {
            var serviceProvider = GetSelectedServiceProvider();
            if (serviceProvider != null)
            {
                Boolean userContainersDisabled =
                    ConfigManager.IsSettingTrue(MachineSetting.UserContainersDiscussionsDisabled) ||
                    serviceProvider.SbsServerInfo.DisableUserContainerDiscussions;

                Version extendedApisVersion = serviceProvider.SbsServerInfo.ExtendedApisVersion;
                // For example, extended API 2.5 and 3.0 both pass, while 2.4 fails.
                Boolean sp03PlusServer = extendedApisVersion.Major > 2 ||
                                         (extendedApisVersion.Major == 2 && extendedApisVersion.Minor >= 5);

                // Distinct drops enum names that share a value, so no option is added twice; any
                // enum member other than the three handled throws.
                foreach (DiscussionVisibilityTypes visibilityType in Enum.GetValues(typeof(DiscussionVisibilityTypes)).Cast<DiscussionVisibilityTypes>().Distinct())
                {
                    switch (visibilityType)
                    {
                        case DiscussionVisibilityTypes.Container:
                            _postOptionsComboBox.Items.Add(GStrings.EditCollaboratorsControl_PostToOptions_InAPlace);
                            break;
                        case DiscussionVisibilityTypes.SpecificPeople:
                            if (!userContainersDisabled)
                            {
                                if (!_isConvertToDiscussion || (_isConvertToDiscussion && sp03PlusServer))
                                {
                                    _postOptionsComboBox.Items.Add(
                                        GStrings.EditCollaboratorsControl_PostOptions_SpecificPeople);
                                }
                            }
                            break;
                        case DiscussionVisibilityTypes.EntireCommunity:
                            if (!userContainersDisabled)
                            {
                                if ((!_isConvertToDiscussion && serviceProvider.SbsServerInfo.CoreApiVersion.Major >= 3) ||
                                    (_isConvertToDiscussion && sp03PlusServer))
                                {
                                    _postOptionsComboBox.Items.Add(
                                        CommonUiUtils.GetEntireCommunityText(serviceProvider.SbsServerInfo.InstanceName));
                                }
                            }
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                // The default visibility value is used directly as the combo index. This relies on
                // options being added in enum order; a default the server doesn't offer falls back
                // to the first option, a place.
                _postOptionsComboBox.SelectedIndex = (Int32)_defaultVisibility < _postOptionsComboBox.Items.Count
                    ? (Int32)_defaultVisibility
                    : 0;
                // Tags and categories are re-evaluated for each provider, since support for them
                // depends on the server.
                ShowHideTags();
                ShowHideCategories(_postOptionsComboBox.SelectedIndex == (Int32)DiscussionVisibilityTypes.Container);
            }
        }

        private void ShowHideTags()
        {
            // Tags are always visible outside convert mode; in convert mode they show only if the
            // provider reports IsSupportsMinevioIdInPlace.
            IMinevioServiceProvider serviceProvider = GetSelectedServiceProvider();
            Boolean visible = !_isConvertToDiscussion || (_isConvertToDiscussion && serviceProvider.IsSupportsMinevioIdInPlace);
            _tagsLabel.Visible = visible;
            _tagsTextBox.Visible = visible;
        }

        /// <summary>
        /// Puts the provider objects themselves into the combo and selects the first one. It
        /// records index 0 as the last selection so that this initial pick is not handled as a user
        /// change.
        /// </summary>
        private void InitServiceProviders()
        {
            IMinevioServiceProvider[] providers = OutlookContext.Context.ProvidersManager.GetProviders();
            Int32 i = 0;
            for (; i < providers.Length; ++i)
            {
                var provider = providers[i];
                _providersComboBox.Items.Add(provider);
            }
            _providersComboBox.SelectedIndex = _lastSelectedProviderIndex = i = 0;
        }

        /// <summary>
        /// Clears the destination box and then reconfigures it. A place searches people, recent
        /// items and places, filtered to containers, on one line. People use an exact
        /// people-and-places search with up to three lines and no recent places. Entire community
        /// hides the box. Categories are shown only for a place.
        /// </summary>
        private void ChangeUIPostOption(Int32 postOption)
        {
            _postToTextBox.ClearItems();
            if (postOption == (Int32)DiscussionVisibilityTypes.Container) /* Container */
            {
                _postToTextBox.SearchMode = PeoplePlacesSearchMode.SearchInPeopleRecentAndPlaces;
                _postToTextBox.SearchPlaceFilter = SearchPlaceFilter.Containers;
                _postToTextBox.RecentPlacesContentType = (int)MinevioObjectType.MinevioContainer;
                _postToTextBox.ShowRecentPlaces = true;
                _postToTextBox.MaxLinesCount = 1;
                _postToTextBox.Visible = true;
                ShowHideCategories(true);
            }
            else if (postOption == (Int32)DiscussionVisibilityTypes.SpecificPeople) /* Private */
            {
                _postToTextBox.SearchMode = PeoplePlacesSearchMode.ExactSearchInPeopleAndPlaces;
                _postToTextBox.SearchPlaceFilter = SearchPlaceFilter.None;
                _postToTextBox.ShowRecentPlaces = false;
                _postToTextBox.MaxLinesCount = 3;
                _postToTextBox.Visible = true;
                ShowHideCategories(false);
            }
            else if (postOption == (Int32)DiscussionVisibilityTypes.EntireCommunity) /* * Public */
            {
                _postToTextBox.Visible = false;
                ShowHideCategories(false);
            }

            // Relayout and repaint are needed because the box's visibility and line count change
            // the height of every row below it.
            PerformLayout();
            Invalidate();
        }

        /// <summary>
        /// Restores the stored destination when it parses as an integer below the option count;
        /// selecting it fires OnPostOptionChanged if it differs from the current one. Otherwise the
        /// current index is stored as invariant text, such as "0".
        /// </summary>
        private void FillPostLocation(IPostItem postItem)
        {
            Int32 discussionVisibilityType;
            String discussionType =
                UserPropertiesHelper.GetUserPropertyValue(postItem, PostPropertyNames.DiscussionVisibilityType);
            if (!discussionType.IsNullOrEmpty() && Int32.TryParse(discussionType, out discussionVisibilityType) &&
                discussionVisibilityType < _postOptionsComboBox.Items.Count)
            {
                _postOptionsComboBox.SelectedIndex = discussionVisibilityType;
            }
            else
            {
                discussionType = _postOptionsComboBox.SelectedIndex.ToString(CultureInfo.InvariantCulture);
                UserPropertiesHelper.SetUserPropertyValue(postItem, PostPropertyNames.DiscussionVisibilityType,
                    discussionType);
            }
        }

        private void FillMarkAsQuestion(IPostItem postItem)
        {
            // A stored value such as "True" or "false" is parsed case-insensitively by
            // Boolean.TryParse; a missing or unparsable value falls back to the server's
            // QuestionByDefault.
            var markAsQuestion = UserPropertiesHelper.GetUserPropertyValue(postItem, PostPropertyNames.MarkAsQuestion);
            Boolean markAsQuestionBoolVal;
            if (!markAsQuestion.IsNullOrEmpty() && Boolean.TryParse(markAsQuestion, out markAsQuestionBoolVal))
            {
                _markAsQuestionCheckBox.Checked = markAsQuestionBoolVal;
            }
            else
            {
                var serviceProvider = GetSelectedServiceProvider();
                if (serviceProvider != null)
                {
                    _markAsQuestionCheckBox.Checked = serviceProvider.SbsServerInfo.QuestionByDefault;
                }
            }
        }

        private void FillTitle(IPostItem postItem)
        {
            // An empty subject is replaced on the item by a single space and the title box is left
            // unchanged. A subject starting with "**" is also not copied into the box.
            if (postItem.Subject.IsNullOrEmpty())
            {
                postItem.Subject = " ";
            }
            else if (!postItem.Subject.StartsWith("**"))
            {
                _titleBeforeChange = _titleTextBox.Text = postItem.Subject;
            }
        }

        private void FillServiceProviders(IPostItem postItem)
        {
            // A stored id that resolves to a MinevioServiceProvider becomes the current provider
            // and is selected in the combo. Otherwise the combo's current provider is used, and
            // its UniqueId is stored for next time.
            var providerId = UserPropertiesHelper.GetUserPropertyValue(postItem, PostPropertyNames.ServiceProviderId);
            if (!providerId.IsNullOrEmpty() &&
                OutlookContext.Context.ProvidersManager.GetProviderById(providerId) is MinevioServiceProvider)
            {
                ServiceProvider = OutlookContext.Context.ProvidersManager.GetProviderById(providerId) as MinevioServiceProvider;
                _providersComboBox.SelectedItem = ServiceProvider;
            }
            else
            {
                var provider = GetSelectedServiceProvider();
                ServiceProvider = provider;
                UserPropertiesHelper.SetUserPropertyValue(postItem, PostPropertyNames.ServiceProviderId,
                    provider.UniqueId);
            }
        }

        private void FillConvertData(IPostItem postItem, Boolean isPosted)
        {
            // The background duplicate check runs only when a message id is stored and the item
            // has not been posted yet.
            var messageId = UserPropertiesHelper.GetUserPropertyValue(postItem, PostPropertyNames.MessageId);
            if (messageId != null && !isPosted)
            {
                AssertMessageIdExist(messageId.ToString());
            }

            var notify = UserPropertiesHelper.GetUserPropertyValue(postItem, PostPropertyNames.NotifyRecipients);
            Boolean notifyBool;
            if (!notify.IsNullOrEmpty() && Boolean.TryParse(notify, out notifyBool))
            {
                _notifyToExternalCheckBox.Checked = notifyBool;
            }

            // Relies on FillTitle having filled the title box first.
            _convertedItemLabel.Text = _titleTextBox.Text;
            _convertedEmailEntryId = UserPropertiesHelper.GetUserPropertyValue(postItem,
                PostPropertyNames.ConvertedMailEntryId);
        }

        /// <summary>
        /// Returns at once when there are no providers. Otherwise it queries each provider on a
        /// worker thread and, if any discussion already exists for the message id, asks the user on
        /// the UI side.
        /// </summary>
        private void AssertMessageIdExist(String messageId)
        {
            if (OutlookContext.Context.ProvidersManager.IsEmpty)
            {
                return;
            }
            
            List<MinevioDiscussionInfo> discussionInfos = new List<MinevioDiscussionInfo>();
            CommonUtils.QueueUserWorkItemSafe(_log, () =>
            {
                try
                {
                    // Each server URI is queried once; only MinevioServiceProviders register their
                    // URI, so later providers with the same URI are skipped.
                    var provids = SolvaTraContext.Context.ProvidersManager.GetProviders();
                    // SBS20->SBS30 upgraded users will have users from old syncs that have same RestApi => providers
                    // with same RestApi need not to be queried more the once
                    HashSet<Uri> restApiUris = new HashSet<Uri>(); 

                    foreach (var provider in provids)
                    {
                        if (!restApiUris.Contains(provider.ServerUri) && provider is MinevioServiceProvider)
                        {
                            restApiUris.Add(provider.ServerUri);
                            try
                            {
                                IEnumerable<MinevioDiscussionInfo> providerDiscussions =
                                    ((ContentService)provider.ContentService).GetDiscussionByMessageId(messageId);

                                discussionInfos.AddRange(providerDiscussions);
                            }
                            catch (Exception ex1)
                            {
                                // A failure for one provider is logged and the loop continues with
                                // the rest.
                                _log.WarnFormatEx("Failed to get discussions by message-id '{0}' for provider '{1}'. Ignore. Error: {2}",
                                ex1, messageId, provider.DisplayName);
                            }
                        }
                    }

                    if (discussionInfos.Any())
                    {
                        // The list is complete before this is queued. Visibility and disposal are
                        // checked when the delegate runs, so a panel closed during the query shows
                        // nothing.
                        OutlookContext.Context.InvokeFormAsync(()=>
                        {
                            if (Visible && !IsDisposed)
                            {
                                ShowDiscussionsExistAssert(discussionInfos);
                            }
                        });
                    }
                }
                catch (Exception ex)
                {
                    _log.WarnFormatEx("Failed to get discussions by messageId. [MessageId={0}]", ex, messageId);
                }
            });
        }

        /// <summary>
        /// Only called with a non-empty list. With one discussion the user is asked, with its
        /// container name and short creation date in the question, and on yes its URL opens. With
        /// several, the question shows the count and a yes opens every URL.
        /// </summary>
        private static void ShowDiscussionsExistAssert(List<MinevioDiscussionInfo> discussionInfos)
        {
            if (discussionInfos.Count == 1)
            {
                MinevioDiscussionInfo disInfo = discussionInfos[0];
                if (MessageBox.ShowQuestionYesNo(OStrings.CTDP_SingleDiscussionExistsQuestion,
                    disInfo.ContainerName, disInfo.CreationDate.ToShortDateString()))
                {
                    _log.InfoFormat("Opening discussion url: {0}", disInfo.Url);
                    CommonUtils.OpenUrlSafe(disInfo.Url);
                }
            }
            else if (MessageBox.ShowQuestionYesNo(OStrings.CTDP_MultipleDiscussionsExistsQuestion,
                discussionInfos.Count))
            {
                foreach (var minevioDiscussionInfo in discussionInfos)
                {
                    CommonUtils.OpenUrlSafe(minevioDiscussionInfo.Url);
                }
            }
        }

        private IMinevioServiceProvider GetSelectedServiceProvider()
        {
            // Null when nothing is selected or the item is not an IMinevioServiceProvider.
            return _providersComboBox.SelectedItem as IMinevioServiceProvider;
        }

        /// <summary>
        /// Pads the post-to box so that its frame is as tall as the combo plus 2. A 21 px combo and
        /// a 14 px box give a height of 23, a bottom of (23 - 14) / 2 = 4 and a top of 5, so the
        /// odd pixel goes on top. A box at least as tall as the combo gets one pixel on every side.
        /// </summary>
        private Padding GetPostToTextBoxPadding()
        {
            Padding padding;
            if (_postToTextBox.Height < _postOptionsComboBox.Height)
            {
                Int32 height = _postOptionsComboBox.Height + 2;
                Int32 topPadding = (height - _postToTextBox.Height)/2;

                padding = new Padding(2, height - _postToTextBox.Height - topPadding, 2, topPadding);
            }
            else
            {
                padding = new Padding(1, 1, 1, 1);
            }

            return padding;
        }

        /// <summary>
        /// Same scheme with 5 px on the sides. A target of 23 with a 16 px box gives a bottom of 3
        /// and a top of 4; a box at least as tall as the target gets 5 px on every side.
        /// </summary>
        private Padding GetTextBoxPadding(TextBox textBox, Int32 height)
        {
            Padding padding;
            if (textBox.Height < height)
            {
                Int32 topPadding = (height - textBox.Height)/2;

                padding = new Padding(5, height - textBox.Height - topPadding, 5, topPadding);
            }
            else
            {
                padding = new Padding(5, 5, 5, 5);
            }

            return padding;
        }

        /// <summary>
        /// Passes the new provider to the child controls, clears recipients and options, and
        /// rebuilds the options. The destination UI is reconfigured through OnPostOptionChanged
        /// when the rebuilt selection differs from the last index.
        /// </summary>
        private void OnProviderChanged(object sender, EventArgs e)
        {
            _postToTextBox.ServiceProvider = ServiceProvider;
            _categoriesPanel.ServiceProvider = ServiceProvider;
            _tagsTextBox.ServiceProvider = ServiceProvider;
            _postToTextBox.ClearItems();
            _postOptionsComboBox.Items.Clear();

            InitPostOptions();
        }

        /// <summary>
        /// Sets Cancel and adds a warning when switching would lose a named container or chosen
        /// private recipients. The base class acts on these, and OnSelectedProviderChanged detects
        /// a refusal when ServiceProvider does not take the new value.
        /// </summary>
        private void OnProviderChanging(object sender, ServiceProviderChangingEventArgs e)
        {
            if (_postOptionsComboBox.SelectedIndex == 0 /* Container */)
            {
                if (_selectedFolder != null && !_selectedFolder.Name.IsNullOrEmpty())
                {
                    e.WarningMessageBuilder.AppendLine(OStrings.Post_ContainerClearWarning);
                    e.Cancel = true;
                }
            }
            else if (_postOptionsComboBox.SelectedIndex == 1 /* Private */ && _postToTextBox.Items.Any())
            {
                e.WarningMessageBuilder.AppendLine(OStrings.Post_ParticipantsClearedWarning);
                e.Cancel = true;
            }
        }

        private void OnPostOptionChanged(object sender, EventArgs e)
        {
            // Ignores events that leave the index unchanged, including the initial selection of
            // index 0.
            if (_postOptionsComboBox.SelectedIndex == _lastSelectedPostOptionIndex)
            {
                return;
            }

            _lastSelectedPostOptionIndex = _postOptionsComboBox.SelectedIndex;
            // Stored as invariant text so that FillPostLocation can parse it back regardless of
            // culture.
            UserPropertiesHelper.SetUserPropertyValue(_postItem, PostPropertyNames.DiscussionVisibilityType,
                _postOptionsComboBox.SelectedIndex.ToString(CultureInfo.InvariantCulture));
            ChangeUIPostOption(_postOptionsComboBox.SelectedIndex);
        }

        /// <summary>
        /// Tries to make the combo's provider current. If the change is refused, the combo is set
        /// back to the last index; that fires this handler again, which then returns early because
        /// the index now matches.
        /// </summary>
        private void OnSelectedProviderChanged(object sender, EventArgs e)
        {
            Int32 selectedIndex = _providersComboBox.SelectedIndex;
            if (selectedIndex == _lastSelectedProviderIndex)
            {
                return;
            }

            var serviceProvider = GetSelectedServiceProvider();
            if (serviceProvider != null)
            {
                ServiceProvider = serviceProvider;
                if (ServiceProvider != serviceProvider)
                {
                    _providersComboBox.SelectedIndex = _lastSelectedProviderIndex;
                }
                else
                {
                    _lastSelectedProviderIndex = _providersComboBox.SelectedIndex;
                    // Applies the new server's question default unless the user already chose a
                    // value that differs from a default.
                    if (!_markAsQuestionChangedByUser)
                    {
                        _markAsQuestionCheckBox.Checked = serviceProvider.SbsServerInfo.QuestionByDefault;
                    }

                    UserPropertiesHelper.SetUserPropertyValue(_postItem, PostPropertyNames.ServiceProviderId,
                        ServiceProvider.UniqueId);
                }
            }
            PerformLayout();
            Invalidate();
        }

        private void OnTitleTextBoxLostFocus(object sender, EventArgs e)
        {
            // Writes the trimmed title to the subject only when it differs from the last written
            // one. For example, "  Hello " after "Hello" writes nothing, while whitespace-only
            // text writes an empty subject.
            if (!_titleTextBox.Text.IsNullOrEmpty() && !_titleBeforeChange.Equals(_titleTextBox.Text.Trim()))
            {
                _titleBeforeChange = _titleTextBox.Text.Trim();
                _postItem.Subject = _titleBeforeChange;
            }
        }

        private void OnMarkAsQuestionChanged(object sender, EventArgs e)
        {
            IMinevioServiceProvider provider = GetSelectedServiceProvider();
            // The flag is raised only when the value differs from the server default and is never
            // cleared, so returning to the default keeps it set.
            if (provider != null && _markAsQuestionCheckBox.Checked != provider.SbsServerInfo.QuestionByDefault)
            {
                _markAsQuestionChangedByUser = true;
            }
        }

        private void OnPostToTextBoxResize(object sender, EventArgs eventArgs)
        {
            try
            {
                // The post-to box changes height as recipients wrap onto more lines; relayout
                // happens only on a real change, and errors are logged instead of leaving the
                // event handler.
                if (_postToTextBox.Height - _oldPostToHeight != 0)
                {
                    PerformLayout();
                    Invalidate();
                    _oldPostToHeight = _postToTextBox.Height;
                }
            }
            catch (Exception exception)
            {
                _log.Error("Error", exception);
            }
        }

        /// <summary>
        /// Stores the destination currently in the box. For a place, the first item, if it is a
        /// container, is saved as "type^id^browseId" plus its name, and the categories panel is
        /// pointed at it (or at null when there is none). For people, each entry is "id^name" with
        /// a trailing "^" for external users, joined by ";".
        /// </summary>
        private void OnPostToSelected()
        {
            var items = _postToTextBox.Items;
            Boolean containerSelected = false, peoplesSelected = false;
            if (_postOptionsComboBox.SelectedIndex == 0 /* Container */)
            {
                MinevioContainer container = items.FirstOrDefault() as MinevioContainer;
                MinevioObjectId folderId = null;
                if (container != null)
                {
                    _selectedFolder = container;
                    UserPropertiesHelper.SetUserPropertyValue(_postItem, PostPropertyNames.FolderId,
                        String.Format("{0}^{1}^{2}", container.Id.Type, container.Id.Id, container.Id.BrowseId));
                    UserPropertiesHelper.SetUserPropertyValue(_postItem, PostPropertyNames.FolderName, container.Name);
                    folderId = container.Id;
                    containerSelected = true;
                }

                if (_categoriesPanel?.ContainerId != folderId)
                {
                    _categoriesPanel.ContainerId = folderId;
                }
            }
            else if (_postOptionsComboBox.SelectedIndex == 1 /* Private */ && items.Any())
            {
                // For example, internal user 12 "Ann" and external user 40 "Bob" give
                // "12^Ann;40^Bob^".
                String peoples =
                    String.Join(";",
                        items.Select(
                            c => String.Format("{0}^{1}{2}", c.Id.Id, c.Name, c.IsExternal ? "^" : String.Empty))
                            .ToArray());
                UserPropertiesHelper.SetUserPropertyValue(_postItem, PostPropertyNames.PrivateRecipients, peoples);
                peoplesSelected = true;
            }

            // Whatever this pass did not set is cleared, so changing the option or emptying the
            // box removes the other destination's stored values.
            if (!containerSelected)
            {
                _selectedFolder = null;
                UserPropertiesHelper.SetUserPropertyValue(_postItem, PostPropertyNames.FolderId, String.Empty);
                UserPropertiesHelper.SetUserPropertyValue(_postItem, PostPropertyNames.FolderName, String.Empty);
            }

            if (!peoplesSelected)
            {
                UserPropertiesHelper.SetUserPropertyValue(_postItem, PostPropertyNames.PrivateRecipients, String.Empty);
            }

            PerformLayout();
            Invalidate();
        }

        private void OnConvertedMsgClicked(object sender, EventArgs e)
        {            
            // Opens the source email only when its entry id was loaded.
            if (!String.IsNullOrEmpty(_convertedEmailEntryId))
            {
                OutlookHelper.DisplayMailItem(_convertedEmailEntryId);
            }
        }

        private void ShowHideCategories(Boolean show)
        {
            IMinevioServiceProvider serviceProvider = GetSelectedServiceProvider();
            // Categories appear only when requested, and in convert mode only if the provider
            // supports IsSupportsMinevioIdInPlace; the selected provider is dereferenced without a
            // null check.
            Boolean visible = show && (serviceProvider.IsSupportsMinevioIdInPlace || !_isConvertToDiscussion);
            _categoriesLabel.Visible = visible;
            _categoriesPanel.Visible = visible;
        }
    }
}
