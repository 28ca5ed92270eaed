/*
 * Collects everything needed to publish a file into a PublishData, with the fields laid out in a
 * two-column table built by AddRow. The constructor orders the accounts and fills the fields from
 * any given PublishData or place. OnProviderChanged points the mention, places, tags and
 * categories boxes at the chosen account. The visibility choice decides what the places box
 * searches for and how its items become a CollaborationInfo, and choosing a place passes its id to
 * the categories panel. On publish, local checks run first, then the ValidatePublish handlers,
 * whose result on the shared args decides whether the dialog closes.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CommonUI.AutoComplete;
using CommonUI.Misc;
using CommonUI.ProviderSelect;
using SolvaTra.Common.Context;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.Documents;

namespace CommonUI.Files
{
    /// <summary>
    /// The dialog for publishing a file: account, title, description (with mentions), where it goes
    /// (entire community, a place or people), tags and the place's categories. The button asks
    /// ValidatePublish to check the data; the dialog closes with OK only when it passed.
    /// </summary>
    [System.ComponentModel.DesignerCategory("")]
    public class PublishNewForm : Form
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// When true, place and visibility cannot be edited, and changing account or visibility
        /// keeps the chosen items.
        /// </summary>
        private readonly bool _isNewVersion;
        /// <summary>
        /// Decides whether the description box gets a provider for mentions; otherwise it gets
        /// null.
        /// </summary>
        private readonly bool _allowMentions;
        private readonly ProviderSelectControl _providerSelect;
        private readonly TextBox _titleTextBox;
        private readonly TextBoxWithAtMention _descriptionTextBox;
        private readonly ComboBox _visibilityComboBox;
        private readonly PeoplePlacesTextBox _placesTextBox;
        private readonly TagsTextBox _tagsTextBox;
        private readonly CategoriesPanel _categoriesPanel;
        private readonly Button _publishButton;
        private readonly Button _cancelButton;
        private readonly TableLayoutPanel _table;

        /// <summary>
        /// isNewVersion keeps the place fixed (a new version goes where the file is); allowMentions lets "@" in the
        /// description mention people; provider null offers every connected account; place, when given, is chosen first.
        /// </summary>
        public PublishNewForm(bool isNewVersion, bool allowMentions, IMinevioServiceProvider provider, PublishData publishData, MinevioContainer place)
        {
            _isNewVersion = isNewVersion;
            _allowMentions = allowMentions;
            Text = CommonUiUtils.GetProductName();
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Font = RenderUtils.Segoe9;
            ClientSize = HiDpiUtils.ScaleValue(new Size(460, 400));

            // Labels go in the auto-sized first column, and the controls stretch across the
            // second.
            _table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(HiDpiUtils.ScaleValue(8)) };
            _table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            _table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            _providerSelect = new ProviderSelectControl { Dock = DockStyle.Fill, Height = HiDpiUtils.ScaleValue(30) };
            _providerSelect.SelectedProviderChanged += OnProviderChanged;
            _titleTextBox = new TextBox { Dock = DockStyle.Fill, Text = publishData != null ? publishData.Title : null };
            _descriptionTextBox = new TextBoxWithAtMention { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical, Height = HiDpiUtils.ScaleValue(70), Text = publishData != null ? publishData.Description : null };
            _visibilityComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
            _visibilityComboBox.Items.AddRange(new object[] { "Entire community", "A place", "Specific people" });
            _visibilityComboBox.SelectedIndexChanged += OnVisibilityChanged;
            // Also offers recent places, filtered to the document content type.
            _placesTextBox = new PeoplePlacesTextBox { Dock = DockStyle.Fill, MaxLinesCount = 2, ShowRecentPlaces = true, RecentPlacesContentType = MinevioObjectTypes.Document };
            _placesTextBox.ItemsChanged += OnPlacesChanged;
            _tagsTextBox = new TagsTextBox { Dock = DockStyle.Fill, MaxLinesCount = 2 };
            _categoriesPanel = new CategoriesPanel { Dock = DockStyle.Fill, MaxLinesCount = 2 };

            // A null label makes the account selector span both columns; an empty-string label
            // keeps the places box in the second column under the Publish to row.
            AddRow(null, _providerSelect);
            AddRow("Title:", _titleTextBox);
            AddRow("Description:", _descriptionTextBox);
            AddRow("Publish to:", _visibilityComboBox);
            AddRow(string.Empty, _placesTextBox);
            AddRow("Tags:", _tagsTextBox);
            AddRow("Categories:", _categoriesPanel);

            _publishButton = new Button { Text = "Publish", AutoSize = true };
            _publishButton.Click += OnPublishClick;
            _cancelButton = new Button { Text = "Cancel", AutoSize = true, DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill, AutoSize = true };
            buttons.Controls.Add(_cancelButton);
            buttons.Controls.Add(_publishButton);
            // The row index is the RowCount reached by the AddRow calls, one past the last field,
            // and the buttons span both columns.
            _table.Controls.Add(buttons, 0, _table.RowCount);
            _table.SetColumnSpan(buttons, 2);
            Controls.Add(_table);
            AcceptButton = _publishButton;
            CancelButton = _cancelButton;

            // A given provider is the only choice; otherwise the context's providers are offered,
            // or none when there is no context.
            var providers = provider != null
                ? new[] { provider }
                : SolvaTraContext.Context != null && SolvaTraContext.Context.ProvidersManager != null ? SolvaTraContext.Context.ProvidersManager.GetProviders(false) : new IMinevioServiceProvider[0];
            if (publishData != null && publishData.ProviderId != null)
            {
                // Moves the account the data was saved with to the front; OrderBy is stable, so
                // the rest keep their order. [A, B, C] with ProviderId "C" becomes [C, A, B].
                providers = providers.OrderBy(p => p.UniqueId == publishData.ProviderId ? 0 : 1).ToArray();
            }
            _providerSelect.UpdateData(null, providers);
            // Called once by hand so the sub-controls get the initial account; it must run before
            // places are added below, because it clears the places box unless this is a new
            // version.
            OnProviderChanged(_providerSelect.SelectedProvider);

            if (publishData != null && publishData.Tags != null)
            {
                foreach (var tag in publishData.Tags)
                {
                    _tagsTextBox.Add(new MinevioTag(tag));
                }
            }
            var info = publishData != null ? publishData.CollaborationInfo : null;
            // A given place wins over saved collaboration info. SelectedIndex is set before
            // adding, because OnVisibilityChanged clears the places box and would drop items added
            // earlier.
            if (place != null)
            {
                _visibilityComboBox.SelectedIndex = 1;
                _placesTextBox.Add(place);
            }
            else if (info != null)
            {
                // Place maps to index 1, Private to 2, and any other visibility to 0, the entire
                // community.
                _visibilityComboBox.SelectedIndex = info.VisibilityType == DiscussionVisibilityTypes.Place ? 1 : info.VisibilityType == DiscussionVisibilityTypes.Private ? 2 : 0;
                if (info.Container != null)
                {
                    _placesTextBox.Add(info.Container);
                }
                // info.People is enumerated directly, so it must not be null here.
                foreach (var person in info.People)
                {
                    _placesTextBox.Add(person);
                }
            }
            else
            {
                _visibilityComboBox.SelectedIndex = 0;
            }
            // Disabled only after filling, so the prefilled place of a new version stays shown but
            // cannot be changed.
            _visibilityComboBox.Enabled = !isNewVersion;
            _placesTextBox.Enabled = !isNewVersion;
        }

        /// <summary>
        /// Raised by OnPublishClick only after the local checks pass; handlers report back through
        /// the args they receive.
        /// </summary>
        public event Action<PublishValidationArgs> ValidatePublish;

        public string ButtonText
        {
            get { return _publishButton.Text; }
            set { _publishButton.Text = value; }
        }

        public IMinevioServiceProvider SelectedProvider
        {
            get { return _providerSelect.SelectedProvider; }
        }

        public PublishData GetPublishData()
        {
            var provider = SelectedProvider;
            // Read fresh from the controls at each call; Title is trimmed, while Description is
            // taken as typed.
            return new PublishData
            {
                Title = _titleTextBox.Text.Trim(),
                Description = _descriptionTextBox.Text,
                TextWithAtMentions = _descriptionTextBox.GetTextWithAtMentions(),
                Tags = _tagsTextBox.Items.Select(t => t.Name).ToArray(),
                Categories = _categoriesPanel.Categories,
                CollaborationInfo = GetCollaborationInfo(),
                ProviderId = provider != null ? provider.UniqueId : null
            };
        }

        private CollaborationInfo GetCollaborationInfo()
        {
            var items = _placesTextBox.Items;
            // The index follows the combo box items: 0 entire community, 1 a place, 2 specific
            // people.
            switch (_visibilityComboBox.SelectedIndex)
            {
                case 1:
                    // Only the first chosen place is used and people are ignored; with no place
                    // this is null, which GetLocalError rejects.
                    return new CollaborationInfo(DiscussionVisibilityTypes.Place, items.OfType<MinevioContainer>().FirstOrDefault(), null);
                case 2:
                    // An empty array when no one was chosen, which GetLocalError rejects.
                    return new CollaborationInfo(DiscussionVisibilityTypes.Private, null, items.OfType<MinevioPerson>().ToArray());
                default:
                    return new CollaborationInfo(DiscussionVisibilityTypes.EntireCommunity, null, null);
            }
        }

        private void AddRow(string label, Control control)
        {
            // Each call appends one auto-sized row and grows RowCount by one.
            var row = _table.RowCount++;
            _table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            if (label != null)
            {
                // The scaled 6-pixel top margin moves the label down toward the control's text
                // line.
                _table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left | AnchorStyles.Top, Margin = new Padding(0, HiDpiUtils.ScaleValue(6), 4, 0) }, 0, row);
                _table.Controls.Add(control, 1, row);
            }
            else
            {
                _table.Controls.Add(control, 0, row);
                _table.SetColumnSpan(control, 2);
            }
        }

        private void OnProviderChanged(IMinevioServiceProvider provider)
        {
            // Mentions search only when allowed; the other boxes always follow the chosen account.
            _descriptionTextBox.ServiceProvider = _allowMentions ? provider : null;
            _placesTextBox.ServiceProvider = provider;
            _tagsTextBox.ServiceProvider = provider;
            _categoriesPanel.ServiceProvider = provider;
            // Places chosen at the previous account are dropped; for a new version the fixed place
            // stays.
            if (!_isNewVersion)
            {
                _placesTextBox.ClearItems();
            }
        }

        private void OnVisibilityChanged(object sender, EventArgs e)
        {
            var index = _visibilityComboBox.SelectedIndex;
            // The places box is hidden for the entire community.
            _placesTextBox.Visible = index != 0;
            _placesTextBox.SearchMode = index == 2 ? PeoplePlacesSearchMode.Peoples : PeoplePlacesSearchMode.SearchInPeopleRecentAndPlaces;
            _placesTextBox.InfoText = index == 2 ? "Type people's names" : "Type a place's name";
            // Items picked for the previous choice are cleared, because a place search and a
            // people search fill the box with different kinds of items.
            if (!_isNewVersion)
            {
                _placesTextBox.ClearItems();
            }
        }

        private void OnPlacesChanged()
        {
            // The first chosen place drives the categories panel; with none, a null ContainerId
            // empties it.
            var container = _placesTextBox.Items.OfType<MinevioContainer>().FirstOrDefault();
            _categoriesPanel.ContainerId = container != null ? container.Id : null;
        }

        /// <summary>
        /// Why the data cannot be published as it is, or null.
        /// </summary>
        private string GetLocalError(PublishData data)
        {
            // Checked in order, so only the first problem is reported.
            if (SelectedProvider == null)
            {
                return "No account to publish to.";
            }
            if (string.IsNullOrEmpty(data.Title))
            {
                return "Please enter a title.";
            }
            if (data.CollaborationInfo.VisibilityType == DiscussionVisibilityTypes.Place && data.CollaborationInfo.Container == null)
            {
                return "Please choose a place.";
            }
            // For Private, GetCollaborationInfo always builds an array, so Length is safe to read
            // here.
            if (data.CollaborationInfo.VisibilityType == DiscussionVisibilityTypes.Private && data.CollaborationInfo.People.Length == 0)
            {
                return "Please choose the people to share with.";
            }
            return null;
        }

        private void OnPublishClick(object sender, EventArgs e)
        {
            var data = GetPublishData();
            var error = GetLocalError(data);
            if (error != null)
            {
                MessageBox.ShowWarningOk(error);
                return;
            }
            // ValidationPassed starts true, so with no handlers the dialog closes with OK.
            var args = new PublishValidationArgs(SelectedProvider, data) { ValidationPassed = true };
            // Handlers run synchronously here and may set Canceled, Error, ValidationPassed or
            // ServerValidationResult on the args.
            if (ValidatePublish != null)
            {
                ValidatePublish(args);
            }
            // Cancelling leaves the dialog open without a message and takes precedence over Error.
            if (args.Canceled)
            {
                return;
            }
            if (args.Error != null)
            {
                _log.Warn("Publish validation failed", args.Error);
                MessageBox.ShowErrorOk(args.Error.Message);
                return;
            }
            if (!args.ValidationPassed)
            {
                // Server errors are shown one per line; without a server result a generic refusal
                // is shown.
                MessageBox.ShowErrorOk(args.ServerValidationResult != null ? string.Join(Environment.NewLine, args.ServerValidationResult.Errors) : "The server refused the file.");
                return;
            }
            // Reached only when every check passed; setting DialogResult closes the modal form.
            DialogResult = DialogResult.OK;
        }
    }
}
