/*
 * Kinds of search, with None first so it is the zero default value.
 */
using SolvaTra.Common.Objects.Producteev;
using SolvaTra.Providers.Producteev;

namespace EltaRel.UI.Producteev
{
    public enum ProducteevSearchType
    {
        None,
        Labels,
        Assignees,
        Followers,
        Projects,
        NetworkProjectsPeopleAndLabels
    }
}
