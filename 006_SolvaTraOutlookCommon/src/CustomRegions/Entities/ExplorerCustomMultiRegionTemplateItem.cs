/*
 * Keeps the list of control types that share one explorer location. The constructor puts the
 * primary control type in the list, and Add appends more types. When the template is a multi
 * template, the handler builds one host control with a child for each listed type.
 */
using System;
using System.Collections.Generic;
using SolvaTra.Outlook.Common.CustomRegions.Handlers;

namespace SolvaTra.Outlook.Common.CustomRegions.Entities
{
    public sealed class ExplorerCustomMultiRegionTemplateItem : ExplorerCustomRegionTemplateItem
    {
        private readonly List<Type> _controlTypes;

        #region Constructors

        public ExplorerCustomMultiRegionTemplateItem(CustomExplorerRegionLocation location, Type controlType)
            : base(location, controlType)
        {
            _controlTypes = new List<Type>();
            // The primary type is entry 0, so ControlTypes lists every type the handler
            // instantiates, including the one passed to the base.
            _controlTypes.Add(controlType);
        }

        #endregion

        #region Properties

        public List<Type> ControlTypes { get { return _controlTypes; } }

        #endregion

        #region Methods

        #region Public

        public void Add<T>()
            where T : ExplorerCustomRegionControlBase, new()
        {
            _controlTypes.Add(typeof(T));
        }

        #endregion

        public override string ToString()
        {
            return string.Format("Location: {0}, ControlType: {1}, Additional: {2}", Location, _controlType, _controlTypes.Count);
        }

        #endregion
    }
}
