using System;
using EltaRel.UI.Producteev.View;

namespace EltaRel.Components.Producteev
{
    /// <summary>
    /// Implemented by the window region that hosts the task view.
    /// </summary>
    interface IProducteevViewRegion
    {
        IntPtr WindowHandle { get; }
        bool ViewOn { get; }
        bool Visible { get; }
        /// <summary>
        /// True only if a producteev calendar view is open
        /// </summary>
        bool IsCalendarView { get; }

        void ShowRegion();

        void HideRegion();

        ProducteevViewControl ProducteevViewControl { get; }
    }
}
