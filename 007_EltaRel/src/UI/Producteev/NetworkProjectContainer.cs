/*
 * Shows a network picker next to a project field and keeps them in step, raising ProjectChanged
 * whenever the project is set or its items change. The constructor fills the network list from the
 * Producteev manager, then selects the last used project's network and project. Choosing a network
 * points the project box at that provider and loads that network's last used project. When the
 * global provider list changes, the list is rebuilt and the previous choice is kept if its
 * provider still exists. Layout and Paint share a one-pixel margin around both controls, where
 * dark gray borders are drawn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CommonUI;
using CommonUI.LightUi;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Objects.Producteev;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Strings;
using SolvaTra.Providers.Producteev;

namespace EltaRel.UI.Producteev
{
    internal sealed class NetworkProjectContainer : LightContainer
    {
        private readonly ComboBox _networksComboBox;
        private readonly ProjectTextBox _projectTextBox;

        public event Action ProjectChanged;
        private int _maxWidthOfNetwork;

        public NetworkProjectContainer(Control parent) : base(parent, false, false)
        {
            _networksComboBox = new ComboBox();
            _networksComboBox.FlatStyle = FlatStyle.Flat;
            _networksComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // Binding to KeyValuePair's Key and Value makes SelectedValue the provider object
            // itself, which Network and the handlers cast directly.
            _networksComboBox.DisplayMember = "Key";
            _networksComboBox.ValueMember = "Value";
            _networksComboBox.AutoCompleteMode = AutoCompleteMode.None;
            // Items are owner-drawn so that long network names end in an ellipsis instead of being
            // clipped.
            _networksComboBox.DrawMode = DrawMode.OwnerDrawFixed;
            parent.Controls.Add(_networksComboBox);

            _projectTextBox = new ProjectTextBox(parent);
            _projectTextBox.InfoText = OStrings.O_Producteev_CreateTask_Form_ProjectTextBoxInfo;
            _projectTextBox.EnableEditingOnClick = true;
            _projectTextBox.Padding = new Padding(0, HiDpiUtils.ScaleValue(1), 0, 0);

            _networksComboBox.TabIndex = 0;
            _projectTextBox.TabIndex = 1;

            SetNetworks();
            SetDefaultValues();

            // The handler is attached to a global event holder, so Disposed must detach it or the
            // context would keep calling into this container.
            SolvaTraContext.Context.GetEventHolder<ProducteevProvidersChangedEventArgs>().Event += OnProvidersChanged;

            _networksComboBox.DrawItem += OnDrawNetworkItem;
            _networksComboBox.SelectedValueChanged += OnNetworkChanged;
            _projectTextBox.ItemsChanged += OnProjectChanged;
        }

        protected override void Disposed()
        {
            SolvaTraContext.Context.GetEventHolder<ProducteevProvidersChangedEventArgs>().Event -= OnProvidersChanged;
            base.Disposed();
        }

        public ComboBox NetworksComboBox
        {
            get { return _networksComboBox; }
        }

        public ProjectTextBox ProjectTextBox
        {
            get { return _projectTextBox; }
        }

        public ProducteevProject Project
        {
            get { return _projectTextBox.Item; }
        }

        public ProducteevProvider Network
        {
            get { return (ProducteevProvider)_networksComboBox.SelectedValue; }
        }

        public int MinimumWidth
        {
            // Reserves 45 scaled pixels beyond the network picker so the project box always keeps
            // some visible width.
            get { return _networksComboBox.Width + HiDpiUtils.ScaleValue(45); }
        }

        public override bool Enabled
        {
            get { return base.Enabled; }
            set
            {
                base.Enabled = value;

                // The combo box was added to the parent's controls rather than to this container,
                // so enabling must be passed on to each control explicitly.
                _networksComboBox.Enabled = value;
                _projectTextBox.Enabled = value;
            }
        }

        protected override void Layout()
        {
            // The one-pixel offsets leave room for the borders Paint draws just outside each
            // control.
            _networksComboBox.Top = Top + 1;
            _networksComboBox.Left = Left + 1;

            _projectTextBox.Top = Top + 1;
            _projectTextBox.Left = _networksComboBox.Right + HiDpiUtils.ScaleValue(9);
            // Makes the project box end one pixel before the container's right edge: with Left 10,
            // Width 400 and the box at 200, the width is 400 - 200 + 10 - 1 = 209, ending at 409.
            _projectTextBox.Width = Width - _projectTextBox.Left + Left - 1;

            // Clamps the picker between 150 and 250 scaled pixels; with a scale factor of 1, a
            // widest name of 100 gives 124, raised to 150, and 300 gives 324, cut to 250.
            _networksComboBox.Width = Math.Min(HiDpiUtils.ScaleValue(250), Math.Max(HiDpiUtils.ScaleValue(150), _maxWidthOfNetwork + HiDpiUtils.ScaleValue(24)));
            _projectTextBox.Height = _networksComboBox.Height;
            // Two extra pixels give the top and bottom border rows.
            Height = _networksComboBox.Height + 2;

            base.Layout();
        }

        protected override void Paint(Graphics g, Rectangle clipRectangle)
        {
            base.Paint(g, clipRectangle);

            g.DrawRectangle(Pens.DarkGray, _networksComboBox.Left - 1, _networksComboBox.Top - 1, _networksComboBox.Width + 1, _networksComboBox.Height + 1);
            g.DrawRectangle(Pens.DarkGray, _projectTextBox.Left - 1, _projectTextBox.Top - 1, _projectTextBox.Width + 1, _projectTextBox.Height + 1);
        }

        #region Networks

        private void SetNetworks()
        {
            var source = new List<KeyValuePair<string, ProducteevProvider>>();
            foreach (var provider in OutlookContext.Context.ProducteevManager.Providers)
            {
                // The widest name is tracked for Layout's width; the field is never reset here, so
                // it only grows across rebuilds.
                _maxWidthOfNetwork = Math.Max(_maxWidthOfNetwork, TextRenderer.MeasureText(provider.ProviderName, _networksComboBox.Font).Width);
                source.Add(new KeyValuePair<string, ProducteevProvider>(provider.ProviderName, provider));
            }
            _networksComboBox.DataSource = source;
        }

        private void SetDefaultValues()
        {
            var producteevCache = SolvaTraContext.Context.GlobalCache;
            var producteevProject = producteevCache.LastUsedProject;
            // Looks up with a null id first, then replaces the result with the cached project's
            // network when a last used project exists.
            var producteevProvider = OutlookContext.Context.ProducteevManager.GetProviderById(null);
            if (producteevProject != null)
            {
                producteevProvider = OutlookContext.Context.ProducteevManager.GetProviderById(producteevProject.NetworkId);
            }
            // With no provider found, neither the picker nor the project box is preset.
            if (producteevProvider != null)
            {
                _projectTextBox.Provider = producteevProvider;
                _networksComboBox.SelectedValue = producteevProvider;
                SetProject(producteevProject != null && producteevProvider != null ? producteevProject : null);
            }
        }

        private void OnDrawNetworkItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();
            e.DrawFocusRectangle();
            
            var networks = _networksComboBox.DataSource as List<KeyValuePair<string, ProducteevProvider>>;
            // The guard is needed because Index is -1 when the combo box draws its edit area with
            // nothing selected.
            if (!networks.IsNullOrEmpty() && e.Index >= 0 && e.Index < networks.Count)
            {
                var networkName = networks[e.Index].Key;
                TextRenderer.DrawText(e.Graphics, networkName, e.Font, e.Bounds, e.ForeColor, e.BackColor, TextFormatFlags.VerticalCenter | TextFormatFlags.WordEllipsis);
            }
        }

        private void OnNetworkChanged(object sender, EventArgs e)
        {
            var network = (ProducteevProvider)_networksComboBox.SelectedValue;
            // A null value occurs when the selection is cleared, for example after the chosen
            // provider is removed.
            if (network == null) return;
            _projectTextBox.Provider = network;
            // Switching networks always replaces the project with that network's last used one, or
            // clears it when none is returned.
            var networkLastUsedProject = OutlookContext.Context.OutlookCache.GetNetworkLastUsedProject(network.ProviderId, false);
            SetProject(networkLastUsedProject);
        }

        private void OnProvidersChanged(object sender, ProducteevProvidersChangedEventArgs args)
        {
            // Selection and project are read before SetNetworks replaces the data source, since
            // rebinding can change the selection.
            var selectedProvider = _networksComboBox.SelectedValue as ProducteevProvider;
            var selectedProject = _projectTextBox.Item;
            SetNetworks();
            if (selectedProvider != null)
            {
                if (OutlookContext.Context.ProducteevManager.GetProviderById(selectedProvider.ProviderId) != null)
                {
                    _networksComboBox.SelectedValue = selectedProvider;
                    SetProject(selectedProject);
                }
                else
                {
                    // The old provider no longer exists, so the selection and project are cleared
                    // rather than left pointing at it.
                    _networksComboBox.SelectedIndex = -1;
                    SetProject(null);
                }
            }
        }

        /// <summary>
        /// Saves the form's active control and the caret position of an active TextBox, changes the
        /// project box, raises ProjectChanged, then restores both, so the user's focus and caret
        /// survive the change.
        /// </summary>
        private void SetProject(ProducteevProject project)
        {
            Form parentForm = GetParentControl().FindForm();
            Control activeControl = null;
            int activeTextboxSelectionStart = 0;
            if (parentForm != null)
            {
                activeControl = parentForm.ActiveControl;
                var activeTextbox = activeControl as TextBox;
                if (activeTextbox != null)
                {
                    activeTextboxSelectionStart = activeTextbox.SelectionStart;
                }
            }

            if (project != null)
            {
                _projectTextBox.Add(project);
            }
            else
            {
                _projectTextBox.ClearItems();
            }

            // Raised here as well as from ItemsChanged, so listeners hear about programmatic
            // changes too.
            OnProjectChanged(project);
            if (parentForm != null)
            {
                parentForm.ActiveControl = activeControl;
                var activeTextbox = activeControl as TextBox;
                if (activeTextbox != null)
                {
                    activeTextbox.SelectionStart = activeTextboxSelectionStart;
                }
            }
        }

        #endregion Networks

        #region Project formatter

        private void OnProjectChanged(ProducteevObjectBase producteevObjectBase)
        {
            if (ProjectChanged != null) ProjectChanged();
        }
        #endregion Project formatter
    }
}
