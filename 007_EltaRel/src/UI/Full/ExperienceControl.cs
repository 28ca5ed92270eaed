using System;
using System.Collections.Generic;
using SolvaTra.Outlook.Common.Social;
using CommonUI.LightUi;
using CommonUI.Misc;
using CommonUI;
using SolvaTra.Common.Objects.Social;

namespace EltaRel.UI.Full
{
    internal sealed class ExperienceControl : DataControlBase
    {
        private readonly List<ExperienceItem> _items = new List<ExperienceItem>();       

        public ExperienceControl(ScrollableVerticalControl parent)
            : base(parent, true)
        {
        }

        /// <summary>
        /// Items are reused across updates and never removed. Leftover ones are only hidden, which
        /// avoids building new components each time a contact changes.
        /// </summary>
        public override void UpdateData(SocialBarDataContext dataContext)
        {            
            if (Visible)
            {         
                // First hide all the items
                foreach (ExperienceItem node in _items)
                    node.Visible = false;
                
                // Now assume we do not have enough items so that we reuse existing LightComponents
                // This has been an issue in customer scenarios

                WorkDetails[] data = dataContext.ContactExperience ?? new WorkDetails[0];
                // A fresh item goes at the end of the list, so list index and data index always
                // match.
                for (int x = 0; x < data.Length; x++)
                {
                    // Reuse existing container...
                    ExperienceItem node;                    
                    if (_items.Count <= x)
                    {
                        node = new ExperienceItem {Left = 1};
                        _items.Add(node);
                        AddChildControl(node);
                    }
                    else
                    {
                        node = _items[x];
                    }

                    // Show...
                    node.Visible = true;
                    
                    // Width is set before SetData because SetData sizes its labels from Width.
                    node.Width = GetWidth();
                    node.SetData(data[x]);                  
                }

                // Reset the scrollValue and layout if we changed
                Scrollable.ScrollValue = 0;
            }

        }

        /// <summary>
        /// Width always follows the parent, even while hidden; only the height is computed from
        /// content.
        /// </summary>
        protected override void Layout()
        {
            // Like Sharepoint social bar, Experience control is 
            // expected to have a fixed panel height behavior.
            Width = _parent.Width;

            if (Visible)
            {
                // Visible items always come first, so checking item 0 is enough to tell whether
                // any data is shown.
                if (_items.Count > 0 && _items[0].Visible)
                {
                    // Always make this scroll visible to help customer workaround
                    // cases where expereince might be clipped. For now, we don't
                    // hide it since there's no API hook to allow it to be displayed
                    // again. 
                    Scrollable.ScrollVisible = true;
                    
                    Height = LayoutItems();

                    // This is called to set the scroll height. If the scroll visibility changes
                    // then adjust the height again to maximize use of the screen. 
                    if (SetScrollClientHeight(Height))
                    {                        
                        Height = LayoutItems();
                        SetScrollClientHeight(Height);
                    }
                }
                else
                {
                    // No experience data: a 1 pixel client height leaves nothing to scroll.
                    SetScrollClientHeight(1);
                }
            }            
        }

        /// <summary>
        /// Stacks the visible prefix of the list: the first item 4 scaled pixels from the top, then
        /// 6 scaled pixels between items. It relies on item 0 being visible, because the return
        /// reads _items[x - 1].
        /// </summary>
        private int LayoutItems()
        {
            int x = 0;
            while (x < _items.Count && _items[x].Visible)
            {
                LightComponent node = _items[x];
                node.Width = GetWidth();
                node.Top = x == 0 ? HiDpiUtils.ScaleValue(4) : _items[x - 1].Bottom + HiDpiUtils.ScaleValue(6);
                node.PerformLayout();
                x++;
            }

            // The trailing 4 is not scaled for DPI, unlike the other gaps.
            return _items[x - 1].Bottom + 4;
        }

        protected override void Disposed()
        {
            _items.Clear();
            base.Disposed();
        }
    }
}
