// Stand-in for the collaboration server's user API: the signed-in user is "me" of the local data file.
using System.Linq;
using Newtonsoft.Json.Linq;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;

namespace SolvaTra.Providers.Minevio.Services
{
    public class UserService : IUserService
    {
        private readonly MinevioStore _store;

        internal UserService(MinevioStore store)
        {
            _store = store;
        }

        public MinevioPerson GetCurrentUser()
        {
            return _store.Read(data => MinevioJson.Person(MinevioStore.Find(data, "people", MinevioJson.Me(data))));
        }
    }
}
