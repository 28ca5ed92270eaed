/*
 * Shows a diagnostic form for one Outlook mail item. The item's HTML body is split into messages
 * two ways, and the results are listed, rendered, highlighted and can be saved as a named test
 * case. LoadItem fills the shared fields (HTML, sender, recipients and both split lists), and the
 * Load handler then copies them into the list and the highlight browser.
 * ConvertToDiscussionTest_Event repeats that pair of calls whenever a new selection is reported.
 * The File menu chooses which split list is shown, opens the current HTML in a browser, and turns
 * the selection listener on or off.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SolvaTra.Common;
using SolvaTra.Common.Context;
using SolvaTra.Common.Exceptions;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Outlook.Common.Mapi;
using SolvaTra.Outlook.Html;
using SolvaTra.Outlook.Html.HtmlParsing;
using SolvaTra.Outlook.Html.Utilities;
using SolvatraRedLib;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;




namespace EltaRel.Components.Post.Testing
{
	public partial class ConvertToDiscussionTest : Form
	{
		

		#region Fields
		private string _originalHtml;
		private Contact _sender;
		/// <summary>
		/// Filled by LoadItem with the extracted recipients plus the sender, and passed to
		/// SplitMail as an array.
		/// </summary>
		private List<Contact> _recipients;
		/// <summary>
		/// Result of SplittingHelper.SplitMessage, listed when the clean-messages menu item is
		/// unchecked.
		/// </summary>
		private List<SingleMessage> _splittedMessages;
		/// <summary>
		/// Result of HtmlParser.SplitMail, listed by default because the clean-messages menu item
		/// starts checked.
		/// </summary>
		private List<EmailThread> _cleanMessages;
		
		private readonly System.Resources.ResourceManager _resourceManager = new System.Resources.ResourceManager("EltaRel.Components.Post.Testing.ConvertToDiscussionTest", typeof(ConvertToDiscussionTest).Assembly);

		#endregion




		#region Constructor
		public ConvertToDiscussionTest(object item)
		{
			InitializeComponent();

			// The designer sets the listen menu item checked, so the form subscribes here to match
			// it; OnClosed removes this handler.
			SolvaTraContext.Context.GetEventHolder<ItemSelectedEventArgs>().Event += ConvertToDiscussionTest_Event;

			// Runs before the Load event, so the fields are ready when
			// ConvertToDiscussionTest_Load fills the list and the highlight browser.
			LoadItem(item);
		}


		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);

			SolvaTraContext.Context.GetEventHolder<ItemSelectedEventArgs>().Event -= ConvertToDiscussionTest_Event;
		}
		#endregion

		private void ConvertToDiscussionTest_Event(object sender, ItemSelectedEventArgs e)
		{
			try
			{
				// The current explorer item is read rather than the event arguments, and the using
				// block disposes the wrapper after the reload.
				using (var item = OutlookHelper.GetCurrentExplorerItem())
				{
					if (item.HasComObject)
					{
						LoadItem(item.ComObject);
						// LoadItem only refreshes the fields, so the Load handler is called again
						// to rebuild the list and the highlight view.
						ConvertToDiscussionTest_Load(sender, e);
					}
				}
			}
			catch (Exception ex)
			{
				// A failure during the reload is shown as text instead of leaving the event
				// handler.
				MessageBox.Show(ex.ToString());
			}
		}



		#region Functions

		/// <summary>
		/// Loads the item's messages and contacts
		/// </summary>
		private void LoadItem(object item)
		{
			var mailItem = item as IMailItem;
			// All item data is reset before the mail check. If the item is not a mail item, the HTML,
			// sender, recipients and both message lists end up empty.
			_recipients = new List<Contact>();
			_originalHtml = string.Empty;
			_sender = null;
			_splittedMessages = new List<SingleMessage>();
			_cleanMessages = new List<EmailThread>();


			if (mailItem != null)
			{
				_originalHtml = mailItem.HTMLBody;

				// The Outlook item is reopened by its EntryID as an RDO message to read the sender
				// address type and the address data.
				using (ComReleaser<RDOMail> mailItemrdo = ComReleaser.Create(MapiHelper.MapiSession.GetMessageFromID(mailItem.EntryID)))
				{
					if (mailItemrdo.HasComObject)
					{
						string fromAddressType = (string)mailItemrdo.ComObject.Fields[OutlookHelper.GetSchema(MAPIPropertyTag.SENDER_ADDRTYPE_W)];

						_sender = OutlookHelper.AddressDataExtractor.ExtractSender(mailItemrdo.ComObject, fromAddressType);
						_recipients = OutlookHelper.AddressDataExtractor.ExtractRecipients(mailItemrdo.ComObject, fromAddressType);
						// The sender joins the recipient list, so SplitMail receives every
						// participant. If the RDO message has no COM object, the sender stays null
						// and the recipient list stays empty.
						_recipients.Add(_sender);
					}
				}
				_splittedMessages = SplittingHelper.SplitMessage(new SingleMessage(_originalHtml, _sender));
				// The second argument is true when the item has at least one attachment.
				_cleanMessages = HtmlParser.SplitMail(_originalHtml, (mailItem.Attachments.Count > 0), _sender, _recipients.ToArray(), null);
			}
		}

		#endregion


		#region Events

		private void ConvertToDiscussionTest_Load(object sender, EventArgs e)
		{
			LoadSplitMessages();

			string hightlightedSplitsHtml = SplittingHelper.HighlightSplits(_originalHtml);

			_highlightBrowser.DocumentText = hightlightedSplitsHtml;

		}

		private void OnMessageSelected(object sender, EventArgs e)
		{
			SingleMessage msg = _lstMessages.SelectedItem as SingleMessage;
			// Depending on the clean-messages mode, the list holds SingleMessage or EmailThread
			// items, so both casts are tried.
			var cleanThread = _lstMessages.SelectedItem as EmailThread;

			if (msg != null)
				_webBrowser.DocumentText = msg.GetMessageHtml();
			else if (cleanThread != null)
				_webBrowser.DocumentText = cleanThread.HtmlBody;
			else
				_webBrowser.DocumentText = "No message to show";
		}

		private void _btnCreateTest_Click(object sender, EventArgs e)
		{
			// A red box marks a name that _txtTestName_TextChanged rejected.
			if (_txtTestName.BackColor != System.Drawing.Color.Red)
			{
				try
				{
					SplittingHelper.CreateTestCase(_originalHtml, _txtTestName.Text);
					// Clearing the text raises TextChanged, which turns the box red until a new
					// name is typed.
					_txtTestName.Text = string.Empty;
				}
				catch (Exception ex)
				{
					MessageBox.Show("Failed to create test" + Environment.NewLine + ex.Message);
				}
			}
		}

		private void _txtTestName_TextChanged(object sender, EventArgs e)
		{
			// An empty name would make the test root itself the test folder, which CreateTestCase
			// deletes first; a name with characters a folder name can't hold fails there.
			_txtTestName.BackColor = _txtTestName.Text.Trim().Length == 0 || _txtTestName.Text.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
				? System.Drawing.Color.Red
				: System.Drawing.SystemColors.Window;
		}

		private void _txtTestName_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				// Enter goes through the same name check as the button.
				_btnCreateTest_Click(sender, e);
			}
		}

		private void openInBrowserToolStripMenuItem_Click(object sender, EventArgs e)
		{
			string tempFilePath = TempFileHandler.GetTempFilePath("html");

			// On the split tab, the page shown for the selected message is saved as UTF-16. Other
			// tabs save the original mail HTML with the default encoding.
			if (_tabControl.SelectedTab == _tabSplited)
			{
				File.WriteAllText(tempFilePath, _webBrowser.DocumentText, System.Text.Encoding.Unicode);
			}
			else
			{
				File.WriteAllText(tempFilePath, _originalHtml);
			}

			// Opens the temp file with the program the shell associates with its extension.
			System.Diagnostics.Process.Start(tempFilePath);
		}

		private void _mnuCleanMessages_CheckedChanged(object sender, EventArgs e)
		{
			var curIndex = _lstMessages.SelectedIndex;
			LoadSplitMessages();
			
			// The old index is reapplied only when both lists have the same length. For example,
			// with 3 split messages and 2 clean threads, index 2 does not exist in the clean list.
			// Setting it raises OnMessageSelected, which redraws the preview.
			if (_splittedMessages.Count == _cleanMessages.Count)
			 _lstMessages.SelectedIndex = curIndex;
		}
		
		private void LoadSplitMessages()
		{
			if (_mnuCleanMessages.Checked)
			{
				_lstMessages.Items.Clear();
				// Cast to object because Items.AddRange takes an object array.
				_lstMessages.Items.AddRange(_cleanMessages.Cast<object>().ToArray());
				_lblMessagesCount.Text = "Count: " + _cleanMessages.Count;
			}
			else
			{
				_lstMessages.Items.Clear();
				_lstMessages.Items.AddRange(_splittedMessages.Cast<object>().ToArray());
				_lblMessagesCount.Text = "Count: " + _splittedMessages.Count;
			}

		}

		private void listenToSelectionChangedToolStripMenuItem_CheckedChanged(object sender, EventArgs e)
		{
			if (listenToSelectionChangedToolStripMenuItem.Checked)
			{
				SolvaTraContext.Context.GetEventHolder<ItemSelectedEventArgs>().Event += ConvertToDiscussionTest_Event;
			}
			else
			{
				SolvaTraContext.Context.GetEventHolder<ItemSelectedEventArgs>().Event -= ConvertToDiscussionTest_Event;
			}
		}
		#endregion


		#region Designer

		private IContainer components;
		private MenuStrip menuStrip1;
		private ToolStripMenuItem settingsToolStripMenuItem;
		private TabPage _tabSplited;
		private SplitContainer _splitContainer;
		private Label _lblMessagesCount;
		private ListBox _lstMessages;
		private WebBrowser _webBrowser;
		private TabPage _tabHighlightSplits;
		private WebBrowser _highlightBrowser;
		private TabControl _tabControl;
		private TabPage _createTest;
		private TextBox _txtTestName;
		private Label _lblTestName;
		private Button _btnCreateTest;
		private ToolStripMenuItem openInBrowserToolStripMenuItem;
		private ToolStripMenuItem _mnuCleanMessages;
		private ToolStripMenuItem listenToSelectionChangedToolStripMenuItem;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the layout with three tabs (highlighted splits first, then split messages, then
		/// test creation) and a File menu, and wires the Load handler that fills the views.
		/// </summary>
		private void InitializeComponent()
		{
			this.menuStrip1 = new MenuStrip();
			this.settingsToolStripMenuItem = new ToolStripMenuItem();
			this.openInBrowserToolStripMenuItem = new ToolStripMenuItem();
			this._mnuCleanMessages = new ToolStripMenuItem();
			this._tabSplited = new TabPage();
			this._splitContainer = new SplitContainer();
			this._lblMessagesCount = new Label();
			this._lstMessages = new ListBox();
			this._webBrowser = new WebBrowser();
			this._tabHighlightSplits = new TabPage();
			this._highlightBrowser = new WebBrowser();
			this._tabControl = new TabControl();
			this._createTest = new TabPage();
			this._btnCreateTest = new Button();
			this._txtTestName = new CommonUI.Misc.ExtendedTextBox();
			this._lblTestName = new Label();
			this.listenToSelectionChangedToolStripMenuItem = new ToolStripMenuItem();
			this.menuStrip1.SuspendLayout();
			this._tabSplited.SuspendLayout();
			this._splitContainer.Panel1.SuspendLayout();
			this._splitContainer.Panel2.SuspendLayout();
			this._splitContainer.SuspendLayout();
			this._tabHighlightSplits.SuspendLayout();
			this._tabControl.SuspendLayout();
			this._createTest.SuspendLayout();
			this.SuspendLayout();
			// 
			// menuStrip1
			// 
			this.menuStrip1.Items.AddRange(new ToolStripItem[] {
				this.settingsToolStripMenuItem});
			this.menuStrip1.Location = new Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Size = new Size(760, 24);
			this.menuStrip1.TabIndex = 1;
			this.menuStrip1.Text = "menuStrip1";
			// 
			// settingsToolStripMenuItem
			// 
			this.settingsToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
				this.openInBrowserToolStripMenuItem,
				this._mnuCleanMessages,
				this.listenToSelectionChangedToolStripMenuItem});
			this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
			this.settingsToolStripMenuItem.Size = new Size(37, 20);
			this.settingsToolStripMenuItem.Text = "File";
			// 
			// openInBrowserToolStripMenuItem
			// 
			this.openInBrowserToolStripMenuItem.Name = "openInBrowserToolStripMenuItem";
			this.openInBrowserToolStripMenuItem.Size = new Size(218, 22);
			this.openInBrowserToolStripMenuItem.Text = "Open in browser";
			this.openInBrowserToolStripMenuItem.Click += new EventHandler(this.openInBrowserToolStripMenuItem_Click);
			// 
			// _mnuCleanMessages
			// 
			this._mnuCleanMessages.Checked = true;
			this._mnuCleanMessages.CheckOnClick = true;
			this._mnuCleanMessages.Name = "_mnuCleanMessages";
			this._mnuCleanMessages.Size = new Size(218, 22);
			this._mnuCleanMessages.Text = "Clean Splitted Messages";
			this._mnuCleanMessages.CheckedChanged += new EventHandler(this._mnuCleanMessages_CheckedChanged);
			// 
			// _tabSplited
			// 
			this._tabSplited.Controls.Add(this._splitContainer);
			this._tabSplited.Location = new Point(4, 22);
			this._tabSplited.Name = "_tabSplited";
			this._tabSplited.Padding = new Padding(3);
			this._tabSplited.Size = new Size(752, 517);
			this._tabSplited.TabIndex = 2;
			this._tabSplited.Text = "Splited Messages";
			this._tabSplited.UseVisualStyleBackColor = true;
			// 
			// _splitContainer
			// 
			this._splitContainer.Dock = DockStyle.Fill;
			this._splitContainer.Location = new Point(3, 3);
			this._splitContainer.Name = "_splitContainer";
			// 
			// _splitContainer.Panel1
			// 
			this._splitContainer.Panel1.Controls.Add(this._lblMessagesCount);
			this._splitContainer.Panel1.Controls.Add(this._lstMessages);
			// 
			// _splitContainer.Panel2
			// 
			this._splitContainer.Panel2.Controls.Add(this._webBrowser);
			this._splitContainer.Size = new Size(746, 511);
			this._splitContainer.SplitterDistance = 247;
			this._splitContainer.TabIndex = 0;
			// 
			// _lblMessagesCount
			// 
			this._lblMessagesCount.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this._lblMessagesCount.AutoSize = true;
			this._lblMessagesCount.Location = new Point(5, 496);
			this._lblMessagesCount.Name = "_lblMessagesCount";
			this._lblMessagesCount.Size = new Size(47, 13);
			this._lblMessagesCount.TabIndex = 1;
			this._lblMessagesCount.Text = "Count: 0";
			// 
			// _lstMessages
			// 
			this._lstMessages.Dock = DockStyle.Fill;
			this._lstMessages.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(177)));
			this._lstMessages.FormattingEnabled = true;
			this._lstMessages.ItemHeight = 20;
			this._lstMessages.Location = new Point(0, 0);
			this._lstMessages.Name = "_lstMessages";
			this._lstMessages.Size = new Size(247, 511);
			this._lstMessages.TabIndex = 0;
			this._lstMessages.SelectedIndexChanged += new EventHandler(this.OnMessageSelected);
			// 
			// _webBrowser
			// 
			this._webBrowser.Dock = DockStyle.Fill;
			this._webBrowser.Location = new Point(0, 0);
			this._webBrowser.MinimumSize = new Size(20, 20);
			this._webBrowser.Name = "_webBrowser";
			this._webBrowser.Size = new Size(495, 511);
			this._webBrowser.TabIndex = 3;
			// 
			// _tabHighlightSplits
			// 
			this._tabHighlightSplits.Controls.Add(this._highlightBrowser);
			this._tabHighlightSplits.Location = new Point(4, 22);
			this._tabHighlightSplits.Name = "_tabHighlightSplits";
			this._tabHighlightSplits.Padding = new Padding(3);
			this._tabHighlightSplits.Size = new Size(752, 517);
			this._tabHighlightSplits.TabIndex = 3;
			this._tabHighlightSplits.Text = "Higlight Splits";
			this._tabHighlightSplits.UseVisualStyleBackColor = true;
			// 
			// _highlightBrowser
			// 
			this._highlightBrowser.Dock = DockStyle.Fill;
			this._highlightBrowser.Location = new Point(3, 3);
			this._highlightBrowser.MinimumSize = new Size(20, 20);
			this._highlightBrowser.Name = "_highlightBrowser";
			this._highlightBrowser.Size = new Size(746, 511);
			this._highlightBrowser.TabIndex = 0;
			// 
			// _tabControl
			// 
			this._tabControl.Controls.Add(this._tabHighlightSplits);
			this._tabControl.Controls.Add(this._tabSplited);
			this._tabControl.Controls.Add(this._createTest);
			this._tabControl.Dock = DockStyle.Fill;
			this._tabControl.Location = new Point(0, 24);
			this._tabControl.Name = "_tabControl";
			this._tabControl.SelectedIndex = 0;
			this._tabControl.Size = new Size(760, 543);
			this._tabControl.TabIndex = 0;
			// 
			// _createTest
			// 
			this._createTest.Controls.Add(this._btnCreateTest);
			this._createTest.Controls.Add(this._txtTestName);
			this._createTest.Controls.Add(this._lblTestName);
			this._createTest.Location = new Point(4, 22);
			this._createTest.Name = "_createTest";
			this._createTest.Padding = new Padding(3);
			this._createTest.Size = new Size(752, 517);
			this._createTest.TabIndex = 4;
			this._createTest.Text = "Create a Test";
			this._createTest.UseVisualStyleBackColor = true;
			// 
			// _btnCreateTest
			// 
			this._btnCreateTest.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this._btnCreateTest.Location = new Point(671, 5);
			this._btnCreateTest.Name = "_btnCreateTest";
			this._btnCreateTest.Size = new Size(75, 23);
			this._btnCreateTest.TabIndex = 2;
			this._btnCreateTest.Text = "Create";
			this._btnCreateTest.UseVisualStyleBackColor = true;
			this._btnCreateTest.Click += new EventHandler(this._btnCreateTest_Click);
			// 
			// _txtTestName
			// 
			this._txtTestName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this._txtTestName.Location = new Point(71, 7);
			this._txtTestName.Name = "_txtTestName";
			this._txtTestName.Size = new Size(594, 20);
			this._txtTestName.TabIndex = 1;
			this._txtTestName.TextChanged += new EventHandler(this._txtTestName_TextChanged);
			this._txtTestName.KeyDown += new KeyEventHandler(this._txtTestName_KeyDown);
			// 
			// _lblTestName
			// 
			this._lblTestName.AutoSize = true;
			this._lblTestName.Location = new Point(8, 10);
			this._lblTestName.Name = "_lblTestName";
			this._lblTestName.Size = new Size(62, 13);
			this._lblTestName.TabIndex = 0;
			this._lblTestName.Text = "Test Name:";
			// 
			// listenToSelectionChangedToolStripMenuItem
			// 
			this.listenToSelectionChangedToolStripMenuItem.Checked = true;
			this.listenToSelectionChangedToolStripMenuItem.CheckOnClick = true;
			this.listenToSelectionChangedToolStripMenuItem.CheckState = CheckState.Checked;
			this.listenToSelectionChangedToolStripMenuItem.Name = "listenToSelectionChangedToolStripMenuItem";
			this.listenToSelectionChangedToolStripMenuItem.Size = new Size(218, 22);
			this.listenToSelectionChangedToolStripMenuItem.Text = "Listen to SelectionChanged";
			this.listenToSelectionChangedToolStripMenuItem.CheckedChanged += new EventHandler(this.listenToSelectionChangedToolStripMenuItem_CheckedChanged);
			// 
			// ConvertToDiscussionTest
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(760, 567);
			this.Controls.Add(this._tabControl);
			this.Controls.Add(this.menuStrip1);
			this.MainMenuStrip = this.menuStrip1;
			this.Name = "ConvertToDiscussionTest";
			this.Text = "Convert To Discussion Tester";
			this.Load += new EventHandler(this.ConvertToDiscussionTest_Load);
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this._tabSplited.ResumeLayout(false);
			this._splitContainer.Panel1.ResumeLayout(false);
			this._splitContainer.Panel1.PerformLayout();
			this._splitContainer.Panel2.ResumeLayout(false);
			this._splitContainer.ResumeLayout(false);
			this._tabHighlightSplits.ResumeLayout(false);
			this._tabControl.ResumeLayout(false);
			this._createTest.ResumeLayout(false);
			this._createTest.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
