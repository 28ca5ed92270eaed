namespace Office.Common.Ribbon
{
    /// <summary>
    /// The properties the host asks a control's callback for. Names that mean the same property
    /// share one value.
    /// </summary>
    public enum RibbonPropertiesCallback
    {
        Visible = 0,
        GetVisible = 0,
        IsVisible = 0,
        Enabled = 1,
        GetEnabled = 1,
        Label = 2,
        GetLabel = 2,
        Image = 3,
        ItemsCount = 4,
        ItemsIds = 5,
        ItemsImages = 6,
        ItemsLabels = 7,
        ItemScreentip = 8,
        GetSelectedItemIndex = 9
    }
}
