/*
 * Holds the settings for one command bar control that is to be created: its type, tag, caption,
 * tooltip, grouping and lifetime flags, and a callback for after creation. Buttons also carry a
 * click callback, a style and pictures. All values are fixed at construction; only the
 * CommandBarButtons list can still be filled, which is how a popup gets its buttons.
 */
using System.Collections.Generic;
using Office.Common.Interop;

namespace Office.Common.CommandBarUtils
{
    /// <summary>
    /// The description of a command bar button or popup; a popup holds its buttons in CommandBarButtons.
    /// </summary>
    public class CommandBarControlItem
    {
        /// <summary>
        /// Button form: takes everything the shorter constructor takes, and adds the click
        /// callback, style and pictures.
        /// </summary>
        public CommandBarControlItem(MsoControlType type, string tag, string caption, string tooltip, CommandBarCreated onCreated, CommandBarClick onClick,
            MsoButtonStyle style, IPictureDisp picture, IPictureDisp mask, bool beginGroup, bool temporary)
            : this(type, tag, caption, tooltip, onCreated, beginGroup, temporary)
        {
            OnClick = onClick;
            Style = style;
            Picture = picture;
            Mask = mask;
        }

        /// <summary>
        /// Leaves OnClick, Picture and Mask null and Style at its default value,
        /// msoButtonAutomatic.
        /// </summary>
        public CommandBarControlItem(MsoControlType type, string tag, string caption, string tooltip, CommandBarCreated onCreated, bool beginGroup, bool temporary)
        {
            Type = type;
            Tag = tag;
            Caption = caption;
            Tooltip = tooltip;
            OnCreated = onCreated;
            BeginGroup = beginGroup;
            Temporary = temporary;
            // Created for every item, so callers can add children without a null check.
            CommandBarButtons = new List<CommandBarControlItem>();
        }

        public MsoControlType Type { get; private set; }

        public string Tag { get; private set; }

        public string Caption { get; private set; }

        public string Tooltip { get; private set; }

        public CommandBarCreated OnCreated { get; private set; }

        public CommandBarClick OnClick { get; private set; }

        public MsoButtonStyle Style { get; private set; }

        public IPictureDisp Picture { get; private set; }

        public IPictureDisp Mask { get; private set; }

        public bool BeginGroup { get; private set; }

        public bool Temporary { get; private set; }

        public List<CommandBarControlItem> CommandBarButtons { get; private set; }
    }
}
