/*
 * Base for the full social bar's data panels, which live inside a scrollable vertical parent.
 * Subclasses implement UpdateData and use the Scrollable, SetScrollClientHeight and GetWidth
 * helpers to size themselves against that parent.
 */
using CommonUI.LightUi;
using CommonUI.Misc;
using SolvaTra.Outlook.Common.Social;

namespace EltaRel.UI.Full
{
    internal abstract class DataControlBase : LightContainer
    {
        public abstract void UpdateData(SocialBarDataContext dataContext);

        protected DataControlBase(ScrollableVerticalControl parent, bool handleMouse)
            : base(parent, handleMouse, false)
        {
        }

        protected ScrollableVerticalControl Scrollable
        {
            get { return (ScrollableVerticalControl)_parent; }
        }

        // Returns true if the scroll client height coausing a
        // change to ScrollVisible ... 
        protected bool SetScrollClientHeight(int scrollClientHeight)
        {
            // Reads the scrollbar visibility before and after setting the height, so callers learn
            // whether this height toggled the scrollbar and can rerun their layout.
            bool oldVis = Scrollable.ScrollVisible;
            Scrollable.ScrollClientHeight = scrollClientHeight;
            return oldVis != Scrollable.ScrollVisible;
        }

        protected int GetWidth()
        {
            return Scrollable.GetWidth();
        }
    }
}
