// Stands in for the Office ribbon of the mail client: the ribbon strip of a window.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Office.Common;
using Office.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// Shows the client's own buttons and the tabs, groups, buttons, menus and galleries of the
    /// connected add-ins' customUI for this window's ribbon, asking the add-ins' callbacks
    /// (getLabel, getImage, getVisible, getEnabled, gallery items, onAction) by name, as the
    /// client does. Controls of the client itself (idMso) are not drawn.
    /// </summary>
    public sealed class RibbonBar : FlowLayoutPanel
    {
        public const string ExplorerRibbonId = "Microsoft.Outlook.Explorer";
        public const string ReadRibbonId = "Microsoft.Outlook.Mail.Read";
        public const string ComposeRibbonId = "Microsoft.Outlook.Mail.Compose";

        private static readonly List<RibbonBar> _bars = new List<RibbonBar>();

        private readonly OutlookApplication _application;
        private readonly string _ribbonId;
        private readonly object _context;
        private readonly List<Control> _clientButtons = new List<Control>();

        public RibbonBar(OutlookApplication application, string ribbonId, object context)
        {
            _application = application;
            _ribbonId = ribbonId;
            _context = context;
            WrapContents = false;
            AutoScroll = true;
            BackColor = Color.FromArgb(243, 243, 243);
            Disposed += (s, e) => _bars.Remove(this);
        }

        public string RibbonId
        {
            get { return _ribbonId; }
        }

        public static void ReloadAll(OutlookApplication application, string ribbonId = null)
        {
            foreach (RibbonBar bar in _bars.ToArray())
            {
                if (bar._application == application && (ribbonId == null || bar._ribbonId == ribbonId))
                {
                    // A call from another thread waits for the window's own thread, as a COM call
                    // into the client does.
                    if (bar.InvokeRequired)
                    {
                        bar.Invoke(new Action(bar.Reload));
                    }
                    else
                    {
                        bar.Reload();
                    }
                }
            }
        }

        /// <summary>
        /// Calls a callback of the add-in by name.
        /// </summary>
        public static object Call(object addIn, string method, params object[] args)
        {
            MethodInfo info = addIn.GetType().GetMethods().FirstOrDefault(m => m.Name == method && m.GetParameters().Length == args.Length);
            if (info == null)
            {
                throw new MissingMethodException(addIn.GetType().FullName, method);
            }
            try
            {
                return info.Invoke(addIn, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException ?? ex;
            }
        }

        public void AddClientButton(string text, EventHandler click)
        {
            var button = new Button { Text = text, Size = new Size(70, 80) };
            button.Click += click;
            _clientButtons.Add(button);
            Controls.Add(button);
        }

        public void Load()
        {
            if (!_bars.Contains(this))
            {
                _bars.Add(this);
            }
            Reload();
        }

        public void Reload()
        {
            SuspendLayout();
            foreach (Control control in Controls.Cast<Control>().Except(_clientButtons).ToArray())
            {
                Controls.Remove(control);
                control.Dispose();
            }
            foreach (ComAddIn addIn in _application.COMAddIns.Connected)
            {
                XElement customUI = addIn.GetCustomUI(_ribbonId);
                XElement tabs = customUI == null ? null : customUI.Elements().FirstOrDefault(e => e.Name.LocalName == "ribbon");
                if (tabs == null)
                {
                    continue;
                }
                // Groups of every tab are drawn side by side in this one strip, each captioned
                // with its tab's label. A tab's getVisible or visible is never checked, while
                // Office shows one tab at a time and hides hidden tabs.
                foreach (XElement group in tabs.Descendants().Where(e => e.Name.LocalName == "group"))
                {
                    AddGroup(addIn, customUI, group);
                }
            }
            ResumeLayout();
        }

        private void AddGroup(ComAddIn addIn, XElement customUI, XElement group)
        {
            if (!IsVisible(addIn, group))
            {
                return;
            }
            XElement tab = group.Parent;
            string tabName = tab == null ? string.Empty : (string)tab.Attribute("label") ?? (string)tab.Attribute("idMso") ?? string.Empty;
            var box = new GroupBox { Text = GetLabel(addIn, group) + (tabName.Length > 0 ? " (" + tabName + ")" : string.Empty), AutoSize = true, Height = 100 };
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true, WrapContents = false };
            foreach (XElement element in group.Elements())
            {
                Control control = CreateControl(addIn, customUI, element);
                if (control != null)
                {
                    panel.Controls.Add(control);
                }
            }
            box.Controls.Add(panel);
            int width = panel.Controls.Cast<Control>().Sum(c => c.GetPreferredSize(Size.Empty).Width + c.Margin.Horizontal);
            box.Width = Math.Max(box.Width, width + box.Padding.Horizontal + 8);
            Controls.Add(box);
        }

        private Control CreateControl(ComAddIn addIn, XElement customUI, XElement element)
        {
            string kind = element.Name.LocalName;
            // Only button, gallery and menu elements are drawn. Toggle buttons, check boxes, split
            // buttons, drop-downs, combo boxes, edit boxes, labels and separators, which Office
            // shows, give null here.
            if (element.Attribute("idMso") != null || (kind != "button" && kind != "gallery" && kind != "menu") || !IsVisible(addIn, element))
            {
                return null;
            }
            var button = new Button
            {
                Text = GetLabel(addIn, element) + (kind == "button" ? string.Empty : " \u25BE"),
                Tag = (string)element.Attribute("id"),
                AutoSize = true,
                MinimumSize = new Size(60, 70),
                TextImageRelation = TextImageRelation.ImageAboveText,
                Image = GetImage(addIn, customUI, element),
                Enabled = GetBool(addIn, element, "getEnabled", "enabled")
            };
            if (kind == "button")
            {
                button.Click += (s, e) => Invoke(addIn, element, "onAction", Control(element));
            }
            else
            {
                button.Click += (s, e) => ShowDropDown(addIn, customUI, element, button);
            }
            return button;
        }

        private void ShowDropDown(ComAddIn addIn, XElement customUI, XElement element, Button button)
        {
            var menu = new ContextMenuStrip();
            RibbonControl control = Control(element);
            if (element.Name.LocalName == "gallery")
            {
                var items = element.Elements().Where(e => e.Name.LocalName == "item").Select(e => Tuple.Create((string)e.Attribute("id"), (string)e.Attribute("label"))).ToList();
                if (element.Attribute("getItemCount") != null)
                {
                    int count = Convert.ToInt32(Invoke(addIn, element, "getItemCount", control));
                    for (int i = 0; i < count; i++)
                    {
                        // getItemImage is never called here, so gallery items have no pictures,
                        // unlike in Office.
                        items.Add(Tuple.Create(element.Attribute("getItemID") != null ? (string)Invoke(addIn, element, "getItemID", control, i) : control.Id + i,
                            element.Attribute("getItemLabel") != null ? (string)Invoke(addIn, element, "getItemLabel", control, i) : string.Empty));
                    }
                }
                for (int i = 0; i < items.Count; i++)
                {
                    int index = i;
                    menu.Items.Add(items[i].Item2, null, (s, e) => Invoke(addIn, element, "onAction", control, items[index].Item1, index));
                }
            }
            // A gallery shows its buttons below its items, as a menu does.
            {
                // Only direct child buttons go into the drop-down. Nested menus, toggle buttons,
                // check boxes and separators that Office lists there are left out.
                foreach (XElement child in element.Elements().Where(e => e.Name.LocalName == "button" && e.Attribute("idMso") == null && IsVisible(addIn, e)))
                {
                    XElement target = child;
                    menu.Items.Add(GetLabel(addIn, child), GetImage(addIn, customUI, child), (s, e) => Invoke(addIn, target, "onAction", Control(target))).Enabled = GetBool(addIn, child, "getEnabled", "enabled");
                }
            }
            menu.Show(button, new Point(0, button.Height));
        }

        private RibbonControl Control(XElement element)
        {
            return new RibbonControl((string)element.Attribute("id"), _context, (string)element.Attribute("tag"));
        }

        private bool IsVisible(ComAddIn addIn, XElement element)
        {
            return GetBool(addIn, element, "getVisible", "visible");
        }

        private bool GetBool(ComAddIn addIn, XElement element, string callback, string attribute)
        {
            if (element.Attribute(callback) != null)
            {
                return (bool)Invoke(addIn, element, callback, Control(element));
            }
            // Any value but the exact text "false" counts as true. Office reads these attributes
            // as xsd:boolean, so "0" hides or disables a control there but not here.
            return (string)element.Attribute(attribute) != "false";
        }

        private string GetLabel(ComAddIn addIn, XElement element)
        {
            if (element.Attribute("getLabel") != null)
            {
                return (string)Invoke(addIn, element, "getLabel", Control(element)) ?? string.Empty;
            }
            return (string)element.Attribute("label") ?? string.Empty;
        }

        private Image GetImage(ComAddIn addIn, XElement customUI, XElement element)
        {
            object picture = null;
            if (element.Attribute("getImage") != null)
            {
                picture = Invoke(addIn, element, "getImage", Control(element));
            }
            else if (element.Attribute("image") != null && customUI.Attribute("loadImage") != null)
            {
                picture = Call(addIn.Object, (string)customUI.Attribute("loadImage"), (string)element.Attribute("image"));
            }
            var pictureDisp = picture as PictureDisp;
            // Every image is scaled to 32 by 32 whatever the control's size attribute says,
            // whereas Office draws normal-size controls at 16 by 16.
            return pictureDisp == null ? null : new Bitmap(pictureDisp.Image, 32, 32);
        }

        private static object Invoke(ComAddIn addIn, XElement element, string callback, params object[] args)
        {
            return Call(addIn.Object, (string)element.Attribute(callback), args);
        }
    }
}
