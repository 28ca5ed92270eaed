/*
 * Dialog that lets the user pick a network and project and the task lists to export, then runs the
 * export held by ExportDataContext and shows its progress. The constructor builds a two-level tree
 * of group nodes, each with one checkable child per task list; each child's Tag holds its
 * TaskList. It also computes a minimum size and subscribes to the context's progress, data and
 * completion events. Check changes are mirrored into each TaskList's Checked flag, and
 * OnDataChange enables controls from the context's state. Export and cancel are delegated to the
 * context, and completion shows a message and closes the form.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using CommonUI;
using CommonUI.Files;
using CommonUI.LightUi;
using CommonUI.Misc;
using SolvaTra.Outlook.Common.Strings;
using EltaRel.Components.Producteev.Export;
using EltaRel.Properties;
using Math = System.Math;
using MessageBox = CommonUI.MessageBox;

namespace EltaRel.UI.Producteev.Export
{
	/// <summary>
	/// Dialog window of export to Producteev
	/// </summary>
	[DesignerCategory("")]
	internal sealed class ExportTasksForm : Form
	{
		/// <summary>
		/// Shared with the export logic. The form writes the chosen network, project and checked
		/// lists into it and reads back IsExporting, progress and per-list counts.
		/// </summary>
		private readonly ExportDataContext _exportDataContext;

		private readonly ExtendedTreeView _taskLists;
		private readonly ProgressBar _progressBar;

		private readonly Button _exportBtn;
		private readonly Button _cancelBtn;

		private readonly NetworkProjectContainer _networkProjectContainer;

		private readonly LightLabel _selectProjectLabel;
		private readonly LightLabel _selectTaskListsLabel;
		private readonly AttentionItem _warningAttanetion;

		private readonly int _margin = HiDpiUtils.ScaleValue(6);

		public ExportTasksForm(ExportDataContext exportDataContext)
		{
			_exportDataContext = exportDataContext;

			SuspendLayout();

			#region Warning

			_warningAttanetion = new AttentionItem(this, AttentionItemType.Error, OStrings.ExportTasksForm_UnsupportedFeaturesWarning);

			#endregion //Warning

			#region Producteev controls

			_selectProjectLabel = new LightLabel(this, OStrings.ExportTasksForm_SelectProject);
			_networkProjectContainer = new NetworkProjectContainer(this);

			#endregion //Producteev controls

			_selectTaskListsLabel = new LightLabel(this, OStrings.ExportTasksForm_SelectTaskLists);

			_selectProjectLabel.PerformLayout();
			_selectTaskListsLabel.PerformLayout();
			_networkProjectContainer.PerformLayout();

			_selectTaskListsLabel.ShowTooltipOnTrimmedText = true;
			// The label is limited to two of its single-line heights; longer text is cut with an
			// ellipsis by WordEllipsis.
			_selectTaskListsLabel.MaxHeight = _selectTaskListsLabel.Height * 2;
			_selectTaskListsLabel.Format = TextFormatFlags.WordBreak | TextFormatFlags.WordEllipsis | TextFormatFlags.TextBoxControl;

			_taskLists = new ExtendedTreeView();
			_taskLists.CheckBoxes = true;
			_taskLists.TabIndex = 0;
			foreach (var group in _exportDataContext.TaskListsGroups)
			{
				// Each child shows the folder name and entry count, e.g. "Inbox [12]" for 12 entry
				// ids. The Tag keeps the TaskList for the check and progress handlers.
				var subNodes = group.Lists
								.Select(taskList => new TreeNode(string.Format("{0} [{1}]", taskList.FolderName, taskList.EntryIds.Count)) { Tag = taskList })
								.ToArray();

				_taskLists.Nodes.Add(new TreeNode(group.GroupName, subNodes));
			}
			_taskLists.ExpandAll();

			_progressBar = new ProgressBar();
			// The bar's range is 0 to int.MaxValue, and OnProgressChange scales the handle's
			// Progress by this maximum to get the bar value.
			_progressBar.Maximum = int.MaxValue;
			_progressBar.Minimum = 0;

			_exportBtn = new Button();
			_exportBtn.Text = OStrings.ExportTasksForm_Export;
			_exportBtn.AutoSize = true;

			_cancelBtn = new Button();
			_cancelBtn.Text = SolvaTra.Common.Strings.GStrings.G_Cancel;
			_cancelBtn.AutoSize = true;

			Controls.Add(_exportBtn);
			Controls.Add(_cancelBtn);
			Controls.Add(_progressBar);
			Controls.Add(_taskLists);

			Font = RenderUtils.Segoe9;
			Icon = CachedResources.Icon_Producteev;
			Text = OStrings.ExportTasksForm_Title;
			Size = HiDpiUtils.ScaleValue(new System.Drawing.Size(500, 350));

			DoubleBuffered = true;
			CancelButton = _cancelBtn;
			StartPosition = FormStartPosition.CenterScreen;

			// The minimum width is the widest of three parts: both buttons plus 30, the networks
			// combo plus 150, and the project label. Four margins are added, plus the frame
			// difference between Size and ClientSize, so the client area still fits them.
			int minWidth = new[] { _cancelBtn.Width + _exportBtn.Width + HiDpiUtils.ScaleValue(30), 
			                     		_networkProjectContainer.NetworksComboBox.Width + HiDpiUtils.ScaleValue(150),
			                     		_selectProjectLabel.Width }.Max()
							   + (_margin * 4) + (Size.Width - ClientSize.Width);
			// The minimum height sums the stacked controls, reserving two label lines and 70
			// scaled pixels for the tree, plus six margins and the frame height.
			int minHeight = _warningAttanetion.Height + _selectProjectLabel.Height + _networkProjectContainer.Height + _selectTaskListsLabel.Height * 2 + HiDpiUtils.ScaleValue(70)  +
							Math.Max(_cancelBtn.Height, _progressBar.Height) + (_margin * 6) + (Size.Height - ClientSize.Height);
			MinimumSize = new System.Drawing.Size(minWidth, minHeight);

			Name = "ExportTasksForm";
			ResumeLayout(false);

			//set default project
			OnProjectChanged();
			// This copies each TaskList's Checked value into the tree. It runs before AfterCheck
			// is subscribed, so these programmatic checks never reach OnTaskListChecked.
			UpdateCheckedState();

			//subscribe to controls events
			_taskLists.AfterCheck += OnTaskListChecked;
			_cancelBtn.Click += OnCancelClick;
			_exportBtn.Click += OnExportClicked;

			// These three subscriptions are removed again in Dispose.
			_exportDataContext.ProgressChanged += OnProgressChange;
			_exportDataContext.DataChanged += OnDataChange;
			_exportDataContext.ExportCompleted += OnExportCompleted;

			_networkProjectContainer.ProjectChanged += OnProjectChanged;
		}

		#region Overrides

		protected override void OnLayout(LayoutEventArgs levent)
		{
			// Controls are placed top-down. The tree comes last because its height fills the gap
			// between the task-lists label and the button row.
			base.OnLayout(levent);

			//warning about unsupported fields
			_warningAttanetion.Location = new System.Drawing.Point(_margin, _margin);

			//project controls
			_selectProjectLabel.Location = new System.Drawing.Point(_margin, _warningAttanetion.Bottom + _margin);
			_networkProjectContainer.Location = new System.Drawing.Point(_margin, _selectProjectLabel.Bottom + _margin);
			_networkProjectContainer.Width = ClientSize.Width - _margin * 2;
			_warningAttanetion.Width = _networkProjectContainer.Width;
			_warningAttanetion.PerformLayout();


			//filter checking and project controls
			_selectTaskListsLabel.Location = new System.Drawing.Point(_margin, _networkProjectContainer.Bottom + _margin);
			_selectTaskListsLabel.MaxWidth = ClientSize.Width - _margin * 2;
			_selectTaskListsLabel.PerformLayout();

			//buttons
			int buttonsTop = ClientSize.Height - Math.Max(_cancelBtn.Height, _progressBar.Height) - _margin;
			// Cancel is right-aligned with Export to its left. The progress bar fills the
			// remaining width and is vertically centred on the Cancel button.
			_cancelBtn.Location = new System.Drawing.Point(ClientSize.Width - _cancelBtn.Width - _margin, buttonsTop);
			_exportBtn.Location = new System.Drawing.Point(_cancelBtn.Left - _exportBtn.Width - _margin, buttonsTop);
			_progressBar.Location = new System.Drawing.Point(_margin, buttonsTop + (_cancelBtn.Height - _progressBar.Height) / 2);
			_progressBar.Width = _exportBtn.Left - _margin * 2;

			//task list tree view
			_taskLists.Location = new System.Drawing.Point(_margin, _selectTaskListsLabel.Bottom + _margin);
			// The tree height is whatever remains above the button row: buttonsTop minus the
			// tree's top minus one margin.
			_taskLists.Size = new System.Drawing.Size(ClientSize.Width - _margin * 2, buttonsTop - _taskLists.Top - _margin);

			Invalidate();
		}

		protected override void Dispose(bool disposing)
		{	
			// Unsubscribing from the context stops later export events from calling into this
			// disposed form.
			base.Dispose(disposing);

			if (disposing)
			{
				//unsubscribe from events
				_exportDataContext.ProgressChanged -= OnProgressChange;
				_exportDataContext.DataChanged -= OnDataChange;
				_exportDataContext.ExportCompleted -= OnExportCompleted;
			}
		}

		#endregion //Overrides

		#region UI Events

		private void OnProjectChanged()
		{
			// The container's current selection is copied into the context, then controls are
			// refreshed so Export stays disabled while Project is null.
			_exportDataContext.Project = _networkProjectContainer.Project;
			_exportDataContext.Network = _networkProjectContainer.Network;
			OnDataChange();
		}

		private void OnExportCompleted()
		{
			MessageBox.ShowInformationOk(OStrings.ExportTasksForm_DoneExport);
			Close();
		}

		private void OnDataChange()
		{
			//enable-disable controls
			_networkProjectContainer.Enabled = !_exportDataContext.IsExporting;
			_taskLists.Enabled = !_exportDataContext.IsExporting;
			// Export is enabled only when no export is running, at least one task list is selected
			// and a project is chosen.
			_exportBtn.Enabled = !_exportDataContext.IsExporting && _exportDataContext.SelectedTaskLists.Any() && _exportDataContext.Project != null;

			_progressBar.Visible = _exportDataContext.IsExporting;
		}

		/// <summary>
		/// Start to export click
		/// </summary>
		private void OnExportClicked(object sender, EventArgs e)
		{
			_exportDataContext.ExportTasks();
		}

		/// <summary>
		/// Abort export
		/// </summary>
		private void OnCancelClick(object sender, EventArgs e)
		{
			// With no export running, Cancel closes at once. During an export the user must
			// confirm; answering No keeps both the dialog and the export running.
			if (!_exportDataContext.IsExporting || MessageBox.ShowQuestionYesNo(OStrings.ExportTasksForm_CancelExportQuestion))
			{
				_exportDataContext.Cancel();
				Close();
			}
		}

		private void OnTaskListChecked(object sender, TreeViewEventArgs e)
		{
			// Check changes made by code arrive with TreeViewAction.Unknown. Skipping them stops
			// the handler reacting to the parent and child checks it sets itself.
			if (e.Action != TreeViewAction.Unknown)
			{
				if (e.Node.Parent != null)
				{
					//group
					e.Node.Parent.Checked = e.Node.Parent.Nodes.Cast<TreeNode>().All(node => node.Checked);
					((TaskList)e.Node.Tag).Checked = e.Node.Checked;
				}
				else
				{
					//task list
					foreach (TreeNode node in e.Node.Nodes)
					{
						// When a group changes, every child node and its TaskList take the group's
						// state.
						node.Checked = ((TaskList)node.Tag).Checked = e.Node.Checked;
					}
				}

				OnDataChange();
			}
		}

		/// <summary>
		/// Progress of export
		/// </summary>
		private void OnProgressChange()
		{
			//update tree view
			_taskLists.SuspendLayout();

			foreach (TreeNode group in _taskLists.Nodes)
			{
				foreach (TreeNode node in group.Nodes)
				{
					var taskList = (TaskList)node.Tag;
					string text;

					if (node.Checked)
					{
						// Checked lists show successes out of the total, e.g. "Inbox [3\12]". The
						// text is reassigned only when it differs.
						text = string.Format("{0} [{1}\\{2}]", taskList.FolderName, taskList.SuccessCount, taskList.EntryIds.Count);
					}
					else
					{
						text = string.Format("{0} [{1}]", taskList.FolderName, taskList.EntryIds.Count);
					}

					if (node.Text != text) node.Text = text;
				}
			}

			_taskLists.ResumeLayout(true);

			//update progress bar
			if (_exportDataContext.OperationHandle != null)
			{
				int newValue = (int)(_exportDataContext.OperationHandle.Progress * _progressBar.Maximum);
				_progressBar.Value = newValue;
			}
			else
			{
				// With no operation handle the bar is shown full.
				_progressBar.Value = _progressBar.Maximum;
			}
		}

		#endregion //UI Events

		/// <summary>
		/// A group node is checked only when all its task lists are checked; a group with no lists
		/// ends up checked.
		/// </summary>
		private void UpdateCheckedState()
		{
			foreach (TreeNode group in _taskLists.Nodes)
			{
				bool groupChecked = true;
				foreach (TreeNode node in group.Nodes)
				{
					var taskList = (TaskList)node.Tag;
					node.Checked = taskList.Checked;

					if (!taskList.Checked) groupChecked = false;
				}
				group.Checked = groupChecked;
			}			
		}
	}
}
