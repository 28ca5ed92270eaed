/*
 * Holds the control type that every region template item shares. It rejects a null type at
 * construction, so derived classes can read it without checking.
 */
using System;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Outlook.Common.CustomRegions.Entities
{
    public abstract class CustomRegionTemplateItemBase
    {
        /// <summary>
        /// Protected so that derived ToString overrides can format it directly.
        /// </summary>
        protected readonly Type _controlType;

        protected CustomRegionTemplateItemBase(Type controlType)
        {
            ArgChecker.AssertArgNotNull(controlType, "controlType");

            _controlType = controlType;
        }

        public Type ControlType
        {
            get { return _controlType; }
        }

        public override string ToString()
        {
            return string.Format("ControlType: {0}", _controlType);
        }
    }
}
