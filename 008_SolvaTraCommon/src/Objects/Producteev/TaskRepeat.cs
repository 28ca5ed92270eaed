namespace SolvaTra.Common.Objects.Producteev
{
    public enum TaskRepeat
    {
        Never,
        Daily,
        Weekly,
        Monthly,
        Yearly,
        Periodically
    }
}
