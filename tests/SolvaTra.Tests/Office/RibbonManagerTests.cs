using System;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using Office.Common.Interop;
using Office.Common.Ribbon;
using Xunit;

namespace SolvaTra.Tests.Office
{
    public class RibbonManagerTests
    {
        private sealed class Control : IRibbonControl
        {
            public Control(string id)
            {
                Id = id;
            }

            public string Id { get; private set; }

            public object Context
            {
                get { return null; }
            }

            public string Tag
            {
                get { return null; }
            }
        }

        private static XElement Find(XElement root, string name, string idMso)
        {
            return root.Descendants().First(e => e.Name.LocalName == name && (string)e.Attribute("idMso") == idMso);
        }

        [Fact]
        public void RootsOfOneRibbonBecomeOneCustomUI()
        {
            var manager = new RibbonManager();
            IRibbonControlItem tabs = manager.AddRibbonRoot("Microsoft.Outlook.Explorer").AddChild(RibbonControlType.AppMenu);
            IRibbonControlItem group = tabs.AddBuiltInChild(RibbonControlType.Tab, "TabMail").AddGroupChild("Minevio", new Bitmap(16, 16), null, args => false);
            group.SetProperty(RibbonProperties.InsertBeforeMso, "GroupMailDelete");
            group.AddPropertyCallback(RibbonPropertiesCallback.IsVisible);
            IRibbonControlItem menu = manager.AddRibbonRoot("Microsoft.Outlook.Explorer", RibbonControlType.ContextMenu).AddChild(RibbonControlType.ContextMenuItem);
            menu.SetProperty(RibbonProperties.Tag, "ContextMenuMailItem");
            manager.AddRibbonRoot("Microsoft.Outlook.Mail.Read").AddChild(RibbonControlType.AppMenu).AddBuiltInChild(RibbonControlType.Tab, "TabReadMessage");

            XElement ui = XElement.Parse(manager.GetCustomUI("Microsoft.Outlook.Explorer"));

            XElement groupXml = Find(ui, "tab", "TabMail").Elements().Single();
            Assert.Equal("Minevio", (string)groupXml.Attribute("label"));
            Assert.Equal("GroupMailDelete", (string)groupXml.Attribute("insertBeforeMso"));
            Assert.Equal("GetVisible", (string)groupXml.Attribute("getVisible"));
            Assert.NotNull(Find(ui, "contextMenu", "ContextMenuMailItem"));
            Assert.DoesNotContain("TabReadMessage", ui.ToString());
            Assert.False(manager.GetVisible(new Control((string)groupXml.Attribute("id"))));
            Assert.Null(manager.GetCustomUI("Microsoft.Outlook.Mail.Compose"));
        }

        [Fact]
        public void GalleryItemActionGetsTheChosenItemAndFailingCallbacksGiveDefaults()
        {
            var manager = new RibbonManager();
            IRibbonControlItem gallery = manager.AddRibbonRoot("Microsoft.Outlook.Explorer").AddChild(RibbonControlType.AppMenu)
                .AddBuiltInChild(RibbonControlType.Tab, "TabMail")
                .AddGalleryChild("Toggle", "Toggle", true, null, args => { throw new ArgumentOutOfRangeException(); });
            gallery.AddPropertyCallback(RibbonPropertiesCallback.Visible);
            object data = null;
            gallery.AddItemChild("Top", "Top", null, args => data = args.Data);

            XElement ui = XElement.Parse(manager.GetCustomUI("Microsoft.Outlook.Explorer"));
            XElement galleryXml = ui.Descendants().Single(e => e.Name.LocalName == "gallery");
            string itemId = (string)galleryXml.Elements().Single().Attribute("id");
            manager.OnGalleryAction(new Control((string)galleryXml.Attribute("id")), itemId, 0);

            Assert.Equal(Tuple.Create(itemId, 0), data);
            Assert.True(manager.GetVisible(new Control((string)galleryXml.Attribute("id"))));
        }
    }
}
