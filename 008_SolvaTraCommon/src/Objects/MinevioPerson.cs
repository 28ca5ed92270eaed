/*
 * A person object that adds a mail address and user name to MinevioObjectBase.
 */
namespace SolvaTra.Common.Objects
{
    public class MinevioPerson : MinevioObjectBase
    {
        public string EmailAddress { get; set; }

        public string UserName { get; set; }
    }
}
