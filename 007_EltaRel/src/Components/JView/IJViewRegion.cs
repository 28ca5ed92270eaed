/*
 * Contract for a region hosting a JViewControl: native window handle, show and hide calls, and a
 * social-support flag.
 */
using System;
using EltaRel.UI.JView;
namespace EltaRel.Components.JView
{
    internal interface IJViewRegion
    {
        IntPtr WindowHandle { get; }
        void ShowJViewRegion();
        void HideJViewRegion();
        JViewControl JViewControl { get; }
        bool SupportSocial { get; }
    } 
}
