using System.Drawing;

namespace SolvaTra.Common.Objects.Producteev
{
    /// <summary>
    /// Something of the task service that can be picked or filtered by: network, project, label, person.
    /// </summary>
    public abstract class ProducteevObjectBase
    {
        public abstract string Id { get; }

        public abstract string Name { get; }

        /// <summary>
        /// The glyph of the task service's icon font shown before the name (the same characters as CommonUI.ProducteevFontCharacters); 0 for none.
        /// </summary>
        public virtual char Icon
        {
            get { return IsNetwork ? '\u2318' : IsProject ? '\u25A4' : IsLabel ? '\u25C6' : IsContact ? '\u263A' : '\0'; }
        }

        public virtual Color IconColor
        {
            get { return Color.FromArgb(102, 102, 102); }
        }

        public bool IsNetwork
        {
            get { return this is ProducteevNetwork; }
        }

        public bool IsProject
        {
            get { return this is ProducteevProject; }
        }

        public bool IsLabel
        {
            get { return this is ProducteevLabel; }
        }

        public bool IsContact
        {
            get { return this is ProducteevContact; }
        }
    }
}
