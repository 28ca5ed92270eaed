namespace CommonUI.LightUi
{
    public enum IconType
    {
        Ok,
        Error
    }
}
