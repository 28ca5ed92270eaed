/*
 * Pairs an explorer region location with a control type. The base constructor checks the type for
 * null first, and only then is the location checked and stored.
 */
using System;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Outlook.Common.CustomRegions.Entities
{
    public class ExplorerCustomRegionTemplateItem : CustomRegionTemplateItemBase
    {
        private readonly CustomExplorerRegionLocation _location;

        public ExplorerCustomRegionTemplateItem(CustomExplorerRegionLocation location, Type controlType)
            : base(controlType)
        {
            ArgChecker.AssertArgNotNull(location, "location");
            _location = location;
        }

        public CustomExplorerRegionLocation Location
        {
            get { return _location; }
        }

        public override string ToString()
        {
            // Unlike the base version, this text puts the location ahead of the control type.
            return string.Format("Location: {0}, ControlType: {1}", _location, _controlType);
        }
    }
}
