/*
 * Returns the provider's current user as a MinevioPerson.
 */
using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Interfaces
{
    public interface IUserService
    {
        MinevioPerson GetCurrentUser();
    }
}
