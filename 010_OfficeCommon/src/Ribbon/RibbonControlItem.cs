/*
 * Builds one node of a ribbon definition tree and turns it into customUI XML. The Add methods
 * create a child that shares the manager and RibbonId, append it, and register it with the
 * manager. ToXml then walks the tree in Order and writes each node's element name and attributes.
 * A dynamic value is never written as data: it appears as a fixed callback name such as getLabel,
 * and only after AddPropertyCallback has recorded that property. Static values come from the
 * fields set at creation. Invalidate hands the node, and optionally its subtree, to the manager.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;

namespace Office.Common.Ribbon
{
    /// <summary>
    /// A node of the ribbon tree: what it is, its callbacks, and how it is written into customUI XML.
    /// </summary>
    internal sealed class RibbonControlItem : IRibbonControlItem
    {
        /// <summary>
        /// Shared by the whole tree: it hands out ids for custom controls, receives each new child
        /// in Add, and is told when a control needs refreshing.
        /// </summary>
        private readonly RibbonManager _manager;
        /// <summary>
        /// Read when choosing the element name and attributes, because how an Item is written and
        /// whether size is written depend on the parent's type; null for a root.
        /// </summary>
        private readonly RibbonControlItem _parent;
        /// <summary>
        /// Kept in insertion order; Children sorts them by Order when the XML is built.
        /// </summary>
        private readonly List<RibbonControlItem> _children = new List<RibbonControlItem>();
        /// <summary>
        /// Extra attributes keyed by property; setting a property again replaces the earlier value.
        /// </summary>
        private readonly Dictionary<RibbonProperties, string> _properties = new Dictionary<RibbonProperties, string>();
        /// <summary>
        /// Records which properties are served by a callback; only membership matters, so adding
        /// the same one twice changes nothing.
        /// </summary>
        private readonly HashSet<RibbonPropertiesCallback> _propertyCallbacks = new HashSet<RibbonPropertiesCallback>();

        public RibbonControlItem(RibbonManager manager, RibbonControlItem parent, RibbonControlType type, string ribbonId, string idMso)
        {
            _manager = manager;
            _parent = parent;
            Type = type;
            RibbonId = ribbonId;
            IdMso = idMso;
            // Built-in controls use their idMso as Id; custom controls get a new id from the
            // manager.
            Id = idMso ?? manager.NewControlId();
            // The item is not yet in the parent's list, so the count is the position it will take:
            // a parent with three children gives Order 3, which sorts last. A root gets 0.
            Order = parent != null ? parent._children.Count : 0;
        }

        public int Order { get; set; }

        public RibbonControlType Type { get; private set; }

        public string RibbonId { get; private set; }

        public string Id { get; private set; }

        public string IdMso { get; private set; }

        public string Label { get; private set; }

        public string Screentip { get; private set; }

        public bool IsLarge { get; private set; }

        public Image Image { get; private set; }

        public Func<RibbonCallbackArgs, object> Callback { get; private set; }

        public Action<RibbonActionArgs> Action { get; private set; }

        public IEnumerable<RibbonControlItem> Children
        {
            // OrderBy is a stable sort, so children with equal Order keep their insertion order;
            // the sort runs again on every enumeration.
            get { return _children.OrderBy(c => c.Order); }
        }

        public IRibbonControlItem AddChild(RibbonControlType type)
        {
            // A bare child with no label, screentip, image or callbacks, and an id from the
            // manager.
            return Add(new RibbonControlItem(_manager, this, type, RibbonId, null));
        }

        public IRibbonControlItem AddBuiltInChild(RibbonControlType type, string idMso, string screentip = null, Func<RibbonCallbackArgs, object> callback = null)
        {
            // Passing idMso makes ToXml write an idMso attribute instead of id, so the node refers
            // to a control of the host rather than a new one.
            var item = new RibbonControlItem(_manager, this, type, RibbonId, idMso) { Screentip = screentip, Callback = callback };
            return Add(item);
        }

        /// <summary>
        /// The delegate is only stored in Callback; ToXml writes getVisible only if the Visible
        /// entry was also added through AddPropertyCallback.
        /// </summary>
        public IRibbonControlItem AddGroupChild(string label, Image image, string screentip = null, Func<RibbonCallbackArgs, object> getVisibleCallback = null)
        {
            var item = new RibbonControlItem(_manager, this, RibbonControlType.Group, RibbonId, null)
            {
                Label = label,
                Image = image,
                Screentip = screentip,
                Callback = getVisibleCallback
            };
            return Add(item);
        }

        /// <summary>
        /// A gallery gets onAction in the XML even when action is null; see AddAttributes.
        /// </summary>
        public IRibbonControlItem AddGalleryChild(string label, string screentip, bool isLarge, Image image, Func<RibbonCallbackArgs, object> callback, Action<RibbonActionArgs> action = null)
        {
            var item = new RibbonControlItem(_manager, this, RibbonControlType.Gallery, RibbonId, null)
            {
                Label = label,
                Screentip = screentip,
                IsLarge = isLarge,
                Image = image,
                Callback = callback,
                Action = action
            };
            return Add(item);
        }

        public IRibbonControlItem AddButtonChild(string label, string screentip, bool isLarge, Image image, Action<RibbonActionArgs> action, Func<RibbonCallbackArgs, object> callback = null, int index = -1)
        {
            var item = new RibbonControlItem(_manager, this, RibbonControlType.Button, RibbonId, null)
            {
                Label = label,
                Screentip = screentip,
                IsLarge = isLarge,
                Image = image,
                Action = action,
                Callback = callback
            };
            // A non-negative index replaces the default Order without shifting the siblings. For
            // example, with siblings at Order 0, 1 and 2, index 1 gives two children at Order 1;
            // the stable sort keeps the older one first, so the new button comes third.
            if (index >= 0)
            {
                item.Order = index;
            }
            return Add(item);
        }

        /// <summary>
        /// Directly under a Gallery this is written as an item element with only label, screentip
        /// and image; anywhere else it is written as a plain button.
        /// </summary>
        public IRibbonControlItem AddItemChild(string label, string screentip, Image image, Action<RibbonActionArgs> action)
        {
            var item = new RibbonControlItem(_manager, this, RibbonControlType.Item, RibbonId, null)
            {
                Label = label,
                Screentip = screentip,
                Image = image,
                Action = action
            };
            return Add(item);
        }

        public void SetProperty(RibbonProperties property, string value)
        {
            _properties[property] = value;
        }

        public void AddPropertyCallback(RibbonPropertiesCallback property)
        {
            _propertyCallbacks.Add(property);
        }

        public bool HasPropertyCallback(RibbonPropertiesCallback property)
        {
            return _propertyCallbacks.Contains(property);
        }

        public void Invalidate()
        {
            Invalidate(false);
        }

        /// <summary>
        /// The node itself always goes to the manager; with includeChildren the call recurses
        /// depth-first through the whole subtree, in insertion order rather than Order.
        /// </summary>
        public void Invalidate(bool includeChildren)
        {
            _manager.InvalidateControl(this);
            if (includeChildren)
            {
                foreach (RibbonControlItem child in _children)
                {
                    child.Invalidate(true);
                }
            }
        }

        public XElement ToXml(XNamespace ns)
        {
            var element = new XElement(ns + GetElementName());

            // A context menu node has no id of its own: the idMso it refers to comes from the Tag
            // property, and it gets no other attributes, so without a Tag it has none at all.
            if (Type == RibbonControlType.ContextMenuItem)
            {
                string idMso;
                if (_properties.TryGetValue(RibbonProperties.Tag, out idMso))
                {
                    element.SetAttributeValue("idMso", idMso);
                }
            }
            else if (Type != RibbonControlType.AppMenu && Type != RibbonControlType.ContextualTab)
            {
                // AppMenu and ContextualTab are bare containers (tabs, contextualTabs) with no id
                // and no attributes. For every other node the attribute name depends on IdMso,
                // while the value is always Id, which equals IdMso for built-in controls.
                element.SetAttributeValue(IdMso != null ? "idMso" : "id", Id);
                AddAttributes(element);
            }

            // Children are written recursively in Order, so the XML matches the sorted tree.
            foreach (RibbonControlItem child in Children)
            {
                element.Add(child.ToXml(ns));
            }
            return element;
        }

        private IRibbonControlItem Add(RibbonControlItem item)
        {
            // The child is appended first and then registered with the manager; the same item is
            // returned so callers can keep configuring it.
            _children.Add(item);
            _manager.Register(item);
            return item;
        }

        /// <summary>
        /// MenuSeperator writes menuSeparator. Button and every type not listed fall through to
        /// button.
        /// </summary>
        private string GetElementName()
        {
            switch (Type)
            {
                case RibbonControlType.AppMenu:
                    return "tabs";
                case RibbonControlType.ContextualTab:
                    return "contextualTabs";
                case RibbonControlType.TabSet:
                    return "tabSet";
                case RibbonControlType.Tab:
                    return "tab";
                case RibbonControlType.ContextMenuItem:
                    return "contextMenu";
                case RibbonControlType.Group:
                    return "group";
                case RibbonControlType.Menu:
                    return "menu";
                case RibbonControlType.MenuSeperator:
                    return "menuSeparator";
                case RibbonControlType.Gallery:
                    return "gallery";
                case RibbonControlType.Item:
                    // The same Item type becomes item only when it sits directly under a Gallery.
                    return _parent != null && _parent.Type == RibbonControlType.Gallery ? "item" : "button";
                default:
                    return "button";
            }
        }

        private void AddAttributes(XElement element)
        {
            // Gallery items accept fewer attributes, so this flag ends the list early below.
            bool isItem = Type == RibbonControlType.Item && _parent != null && _parent.Type == RibbonControlType.Gallery;

            // A label callback wins over a static Label, so the two are never written together.
            // Every callback attribute uses one fixed method name for all controls, so one handler
            // per attribute serves the whole tree and has to tell controls apart by id.
            if (HasPropertyCallback(RibbonPropertiesCallback.Label))
            {
                element.SetAttributeValue("getLabel", "GetLabel");
            }
            else if (Label != null)
            {
                element.SetAttributeValue("label", Label);
            }
            // Screentip is always static; there is no callback form for it here.
            if (Screentip != null)
            {
                element.SetAttributeValue("screentip", Screentip);
            }
            // Gallery items never get getImage, even with an Image callback recorded; they fall
            // back to a static image if one is set.
            if (HasPropertyCallback(RibbonPropertiesCallback.Image) && !isItem)
            {
                element.SetAttributeValue("getImage", "GetImage");
            }
            else if (Image != null)
            {
                // The image attribute carries the control's Id, not image data, so the image is
                // named by that id.
                element.SetAttributeValue("image", Id);
            }
            // Gallery items stop here: they get no size, visibility, enablement, action, insert
            // position or tag.
            if (isItem)
            {
                return;
            }

            // large is written only for a control directly inside a group; IsLarge is ignored
            // anywhere else.
            if (IsLarge && _parent != null && _parent.Type == RibbonControlType.Group)
            {
                element.SetAttributeValue("size", "large");
            }
            if (HasPropertyCallback(RibbonPropertiesCallback.Visible))
            {
                element.SetAttributeValue("getVisible", "GetVisible");
            }
            if (HasPropertyCallback(RibbonPropertiesCallback.Enabled))
            {
                element.SetAttributeValue("getEnabled", "GetEnabled");
            }
            // A gallery always gets OnGalleryAction, and each item callback attribute appears only
            // when its property callback was recorded.
            if (Type == RibbonControlType.Gallery)
            {
                element.SetAttributeValue("onAction", "OnGalleryAction");
                if (HasPropertyCallback(RibbonPropertiesCallback.ItemsCount))
                {
                    element.SetAttributeValue("getItemCount", "GetItemCount");
                }
                if (HasPropertyCallback(RibbonPropertiesCallback.ItemsIds))
                {
                    element.SetAttributeValue("getItemID", "GetItemID");
                }
                if (HasPropertyCallback(RibbonPropertiesCallback.ItemsLabels))
                {
                    element.SetAttributeValue("getItemLabel", "GetItemLabel");
                }
                if (HasPropertyCallback(RibbonPropertiesCallback.ItemsImages))
                {
                    element.SetAttributeValue("getItemImage", "GetItemImage");
                }
                if (HasPropertyCallback(RibbonPropertiesCallback.ItemScreentip))
                {
                    element.SetAttributeValue("getItemScreentip", "GetItemScreentip");
                }
                if (HasPropertyCallback(RibbonPropertiesCallback.GetSelectedItemIndex))
                {
                    element.SetAttributeValue("getSelectedItemIndex", "GetSelectedItemIndex");
                }
            }
            else if (Action != null)
            {
                // Controls other than galleries get onAction only when an Action delegate was
                // given.
                element.SetAttributeValue("onAction", "OnAction");
            }

            // If both insertAfterMso and insertBeforeMso are set, both are written; this method
            // does not choose between them.
            string value;
            if (_properties.TryGetValue(RibbonProperties.InsertAfterMso, out value))
            {
                element.SetAttributeValue("insertAfterMso", value);
            }
            if (_properties.TryGetValue(RibbonProperties.InsertBeforeMso, out value))
            {
                element.SetAttributeValue("insertBeforeMso", value);
            }
            // Here Tag becomes a tag attribute, while for a context menu node ToXml uses it as the
            // idMso instead.
            if (_properties.TryGetValue(RibbonProperties.Tag, out value))
            {
                element.SetAttributeValue("tag", value);
            }
        }
    }
}
