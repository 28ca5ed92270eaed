namespace Office.Common.Ribbon
{
    /// <summary>
    /// Kinds of ribbon nodes. Ribbon and ContextMenu are roots (a ribbon's tabs, its context menus);
    /// AppMenu holds the tabs of a ribbon and ContextualTab its contextual tab sets.
    /// </summary>
    public enum RibbonControlType
    {
        Ribbon,
        AppMenu,
        Tab,
        TabSet,
        ContextualTab,
        ContextMenu,
        ContextMenuItem,
        Group,
        Menu,
        MenuSeperator,
        Button,
        Gallery,
        Item
    }
}
