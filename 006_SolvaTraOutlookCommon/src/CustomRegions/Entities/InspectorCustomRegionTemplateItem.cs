/*
 * Describes an inspector region as a location, a control type and a callback that takes an
 * inspector and an object and returns a bool. The base constructor null-checks the type before the
 * callback is checked. The location is stored without any check.
 */
using System;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Outlook.Common.CustomRegions.Entities
{
    public sealed class InspectorCustomRegionTemplateItem : CustomRegionTemplateItemBase
    {
        /// <summary>
        /// The callback is stored and exposed but never invoked within this class.
        /// </summary>
        private readonly Func<IInspector, object, bool> _injectRegionChecker;
        private readonly CustomInspectorRegionLocation _location;

        public InspectorCustomRegionTemplateItem(CustomInspectorRegionLocation location, Type controlType, Func<IInspector, object, bool> injectRegionChecker)
            : base(controlType)
        {
            ArgChecker.AssertArgNotNull(injectRegionChecker, "injectRegionChecker");
            _injectRegionChecker = injectRegionChecker;
            _location = location;
        }

        public Func<IInspector, object, bool> InjectRegionChecker
        {
            get { return _injectRegionChecker; }
        }

        public CustomInspectorRegionLocation Location
        {
            get { return _location; }
        }

        public override string ToString()
        {
            // The location and callback are left out, so items that differ only in those fields
            // print the same text.
            return string.Format("ControlType: {0}", _controlType);
        }
    }
}
