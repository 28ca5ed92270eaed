/*
 * Base for handlers that attach a custom region to an inspector window; it supplies lazy creation
 * of the region control.
 */
using System;
using SolvaTra.Common.Logging;
using SolvaTra.Outlook.Common.CustomRegions.Entities;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Outlook.Common.CustomRegions.Handlers
{
    internal abstract class InspectorCustomRegionHandlerBase : 
        CustomRegionHandlerBase<InspectorCustomRegionTemplateItem, IInspector, InspectorCustomRegionControlBase>
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected InspectorCustomRegionHandlerBase(CustomRegionsManager manager,
                                                   InspectorCustomRegionTemplateItem template,
                                                   IInspector inspector,
                                                   IntPtr inspectorHandle)
            : base(manager, template, inspector, inspectorHandle)
        {}

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected void CreateRegionControlInstance()
        {
            // Creates the control only once, and later calls keep the existing instance.
            // Activator.CreateInstance needs a public parameterless constructor on the template
            // type, and the cast needs that type to derive from InspectorCustomRegionControlBase.
            if (_control == null)
            {
                Log.DebugFormat("Create custom region control... [{0}]", _template.ControlType.Name);
                _control = (InspectorCustomRegionControlBase)Activator.CreateInstance(_template.ControlType);
                // The control receives the inspector, its window handle and a back reference to
                // this handler. Its VisibleChanged event is routed to the handler's
                // OnCustomRegionVisibleChanged override.
                _control.Inspector = _outlookWindow;
                _control.WindowHandle = _windowHandle;
                _control.CustomRegionHandler = this;
                _control.VisibleChanged += OnCustomRegionVisibleChanged;
            }
        }
    }
}
