/*
 * Builds the host's customUI XML from the add-in's control trees and answers the host's ribbon
 * callbacks by sending each one to the matching control's Callback or Action. Roots are added per
 * host ribbon id, and controls enter _controls through Register; every callback finds its control
 * there through Find. The host first calls GetCustomUI, then OnRibbonLoad with each IRibbonUI,
 * which is kept so InvalidateRibbons and InvalidateControl can later make the host ask again.
 * Exceptions from callbacks, actions and invalidation are logged and swallowed, and a missing
 * answer falls back to a default.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Office.Common.Interop;
using SolvaTra.Common.Logging;

namespace Office.Common.Ribbon
{
    /// <summary>
    /// Holds the add-in's ribbon trees (one or more roots per host ribbon id), gives the host their
    /// customUI XML and answers the host's callbacks by asking the callbacks of the controls.
    /// </summary>
    [ComVisible(true)]
    public class RibbonManager : IRibbonExtensibility
    {
        /// <summary>
        /// Every element GetCustomUI builds, and the namespace handed to each child's ToXml, is
        /// qualified with this namespace.
        /// </summary>
        private const string CustomUINamespace = "http://schemas.microsoft.com/office/2009/07/customui";

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Several roots may share one ribbon id, and GetCustomUI merges them in the order they
        /// were added.
        /// </summary>
        private readonly List<RibbonControlItem> _roots = new List<RibbonControlItem>();
        /// <summary>
        /// Keyed by control id, filled by Register and read by Find; when an id is registered
        /// twice, the first item stays.
        /// </summary>
        private readonly Dictionary<string, RibbonControlItem> _controls = new Dictionary<string, RibbonControlItem>();
        /// <summary>
        /// Holds every IRibbonUI the host passed to OnRibbonLoad; nothing here ever removes one.
        /// </summary>
        private readonly List<IRibbonUI> _ribbons = new List<IRibbonUI>();
        /// <summary>
        /// Counter behind NewControlId; because it is pre-incremented, the first id is
        /// "SolvaTraCtl1".
        /// </summary>
        private int _lastControlId;

        public IRibbonControlItem AddRibbonRoot(string ribbonId)
        {
            return AddRibbonRoot(ribbonId, RibbonControlType.Ribbon);
        }

        /// <summary>
        /// A new root for the given host ribbon: Ribbon for its tabs, ContextMenu for its context menus.
        /// </summary>
        public IRibbonControlItem AddRibbonRoot(string ribbonId, RibbonControlType type)
        {
            // GetCustomUI puts every root that is not ContextMenu under ribbon, so this check
            // keeps all other types out of the roots.
            if (type != RibbonControlType.Ribbon && type != RibbonControlType.ContextMenu)
            {
                throw new ArgumentOutOfRangeException("type", type, "A ribbon root is either Ribbon or ContextMenu");
            }
            var root = new RibbonControlItem(this, null, type, ribbonId, null);
            _roots.Add(root);
            return root;
        }

        /// <summary>
        /// Makes the host ask every callback of every loaded ribbon again.
        /// </summary>
        public void InvalidateRibbons()
        {
            // ToArray iterates over a copy, so OnRibbonLoad adding a ribbon during the loop cannot
            // break the enumeration.
            foreach (IRibbonUI ribbon in _ribbons.ToArray())
            {
                // A ribbon that fails is logged, and the remaining ribbons are still invalidated.
                try
                {
                    ribbon.Invalidate();
                }
                catch (Exception ex)
                {
                    _log.Warn("Failed to invalidate ribbon", ex);
                }
            }
        }

        public string GetCustomUI(string ribbonID)
        {
            RibbonControlItem[] roots = _roots.Where(r => r.RibbonId == ribbonID).ToArray();
            // A null result means the add-in has no UI for this ribbon id.
            if (roots.Length == 0)
            {
                return null;
            }

            XNamespace ns = CustomUINamespace;
            // The host calls OnRibbonLoad and LoadImage by these names, so renaming either method
            // breaks loading and images.
            var customUI = new XElement(ns + "customUI", new XAttribute("onLoad", "OnRibbonLoad"), new XAttribute("loadImage", "LoadImage"));
            var ribbon = new XElement(ns + "ribbon");
            var contextMenus = new XElement(ns + "contextMenus");
            foreach (RibbonControlItem root in roots)
            {
                // A Ribbon root and a ContextMenu root with the same id give one customUI that
                // holds both a ribbon and a contextMenus element.
                XElement target = root.Type == RibbonControlType.ContextMenu ? contextMenus : ribbon;
                foreach (RibbonControlItem child in root.Children)
                {
                    // Only the roots' children are emitted; a root produces no element of its own.
                    target.Add(child.ToXml(ns));
                }
            }
            // Empty containers are left out, so roots without children give a bare customUI.
            if (ribbon.HasElements)
            {
                customUI.Add(ribbon);
            }
            if (contextMenus.HasElements)
            {
                customUI.Add(contextMenus);
            }
            return customUI.ToString();
        }

        public void OnRibbonLoad(IRibbonUI ribbonUI)
        {
            _ribbons.Add(ribbonUI);
        }

        /// <summary>
        /// The host passes a control id as imageId; the result is that control's static Image, or
        /// null when the id is unknown.
        /// </summary>
        public IPictureDisp LoadImage(string imageId)
        {
            RibbonControlItem item = Find(imageId);
            return item != null ? ToPicture(item.Image) : null;
        }

        public bool GetVisible(IRibbonControl control)
        {
            // Visible and Enabled are true when there is no callback, no answer, a failing
            // callback or an answer that is not a bool.
            return Ask(control, RibbonPropertiesCallback.Visible, null) as bool? ?? true;
        }

        public bool GetEnabled(IRibbonControl control)
        {
            return Ask(control, RibbonPropertiesCallback.Enabled, null) as bool? ?? true;
        }

        public string GetLabel(IRibbonControl control)
        {
            RibbonControlItem item = Find(control.Id);
            // The callback's string comes first, then the item's Label, then the empty string, so
            // the host never gets null.
            return Ask(control, RibbonPropertiesCallback.Label, null) as string ?? (item != null ? item.Label : null) ?? string.Empty;
        }

        public IPictureDisp GetImage(IRibbonControl control)
        {
            RibbonControlItem item = Find(control.Id);
            // The callback's image comes first, then the static Image; anything that is neither an
            // IPictureDisp nor an Image gives null.
            return ToPicture(Ask(control, RibbonPropertiesCallback.Image, null) ?? (item != null ? item.Image : null));
        }

        public int GetItemCount(IRibbonControl control)
        {
            object count = Ask(control, RibbonPropertiesCallback.ItemsCount, null);
            // Ask guards only the callback, so a value Convert.ToInt32 cannot convert throws out
            // of this method.
            return count != null ? Convert.ToInt32(count) : 0;
        }

        public string GetItemID(IRibbonControl control, int index)
        {
            // The default id comes from the control id and the index: control "SolvaTraCtl4" with
            // index 2 gives "SolvaTraCtl4_2".
            return Ask(control, RibbonPropertiesCallback.ItemsIds, index) as string ?? control.Id + "_" + index;
        }

        public string GetItemLabel(IRibbonControl control, int index)
        {
            return Ask(control, RibbonPropertiesCallback.ItemsLabels, index) as string ?? string.Empty;
        }

        public IPictureDisp GetItemImage(IRibbonControl control, int index)
        {
            return ToPicture(Ask(control, RibbonPropertiesCallback.ItemsImages, index));
        }

        public string GetItemScreentip(IRibbonControl control, int index)
        {
            return Ask(control, RibbonPropertiesCallback.ItemScreentip, index) as string ?? string.Empty;
        }

        public int GetSelectedItemIndex(IRibbonControl control)
        {
            object index = Ask(control, RibbonPropertiesCallback.GetSelectedItemIndex, null);
            // With no answer, the first item is selected.
            return index != null ? Convert.ToInt32(index) : 0;
        }

        public void OnAction(IRibbonControl control)
        {
            RibbonControlItem item = Find(control.Id);
            // A control without an Action does nothing; exceptions thrown by the action are logged
            // by Run.
            if (item != null && item.Action != null)
            {
                Run(item, new RibbonActionArgs(control, null));
            }
        }

        /// <summary>
        /// A gallery item was chosen: the item's own action runs if it has one, else the gallery's.
        /// </summary>
        public void OnGalleryAction(IRibbonControl control, string selectedId, int selectedIndex)
        {
            RibbonControlItem gallery = Find(control.Id);
            if (gallery == null)
            {
                return;
            }
            // The chosen child is matched by id; either target gets (selectedId, selectedIndex) as
            // its data.
            RibbonControlItem chosen = gallery.Children.FirstOrDefault(c => c.Id == selectedId);
            RibbonControlItem target = chosen != null && chosen.Action != null ? chosen : gallery;
            if (target.Action != null)
            {
                Run(target, new RibbonActionArgs(control, Tuple.Create(selectedId, selectedIndex)));
            }
        }

        internal string NewControlId()
        {
            return "SolvaTraCtl" + ++_lastControlId;
        }

        internal void Register(RibbonControlItem item)
        {
            // A duplicate id is ignored silently, so the first item registered under it keeps
            // receiving the callbacks.
            if (!_controls.ContainsKey(item.Id))
            {
                _controls.Add(item.Id, item);
            }
        }

        internal void InvalidateControl(RibbonControlItem item)
        {
            foreach (IRibbonUI ribbon in _ribbons.ToArray())
            {
                try
                {
                    // The host knows built-in controls by their idMso, so those controls are
                    // invalidated through it instead of through Id.
                    if (item.IdMso != null)
                    {
                        ribbon.InvalidateControlMso(item.IdMso);
                    }
                    else
                    {
                        ribbon.InvalidateControl(item.Id);
                    }
                }
                catch (Exception ex)
                {
                    _log.Warn("Failed to invalidate ribbon control " + item.Id, ex);
                }
            }
        }

        private RibbonControlItem Find(string id)
        {
            RibbonControlItem item;
            // The null check comes first because Dictionary.TryGetValue throws on a null key.
            return id != null && _controls.TryGetValue(id, out item) ? item : null;
        }

        private object Ask(IRibbonControl control, RibbonPropertiesCallback property, object data)
        {
            RibbonControlItem item = Find(control.Id);
            if (item == null || item.Callback == null)
            {
                return null;
            }
            try
            {
                // data is the item index for the per-item callbacks and null for the others.
                return item.Callback(new RibbonCallbackArgs(property, control, data));
            }
            catch (Exception ex)
            {
                // Returning null makes the public getter fall back to its default instead of
                // failing the host's call.
                _log.ErrorFormatEx("Ribbon callback failed [{0}] [{1}]", ex, control.Id, property);
                return null;
            }
        }

        private static void Run(RibbonControlItem item, RibbonActionArgs args)
        {
            try
            {
                item.Action(args);
            }
            catch (Exception ex)
            {
                _log.ErrorFormatEx("Ribbon action failed [{0}]", ex, item.Id);
            }
        }

        private static IPictureDisp ToPicture(object image)
        {
            var picture = image as IPictureDisp;
            if (picture != null)
            {
                return picture;
            }
            var bitmap = image as Image;
            // A new Bitmap copy of the Image goes to PictureDispUtils.GetPicture, not the
            // control's own Image.
            return bitmap != null ? PictureDispUtils.GetPicture(new Bitmap(bitmap)) : null;
        }
    }
}
