/*
 * How often a task recurs. Never is the default zero value.
 */
namespace SolvaTra.Common.Objects.Producteev
{
    public enum TaskRepeat
    {
        Never,
        Daily,
        Periodically,
        Weekly,
        Monthly,
        Yearly
    }
}
