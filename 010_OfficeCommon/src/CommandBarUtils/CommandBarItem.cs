using System.Collections.Generic;

namespace Office.Common.CommandBarUtils
{
    /// <summary>
    /// The description of a command bar to create in every host window, with its controls.
    /// </summary>
    public class CommandBarItem
    {
        public CommandBarItem(string name, bool menuBar)
        {
            Name = name;
            MenuBar = menuBar;
            CommandBarControls = new List<CommandBarControlItem>();
        }

        public string Name { get; private set; }

        public bool MenuBar { get; private set; }

        public List<CommandBarControlItem> CommandBarControls { get; private set; }
    }
}
