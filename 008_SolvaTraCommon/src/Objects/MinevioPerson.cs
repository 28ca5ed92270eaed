namespace SolvaTra.Common.Objects
{
    public class MinevioPerson
    {
        public MinevioObjectId Id { get; set; }

        public string Name { get; set; }

        public string EmailAddress { get; set; }

        public string UserName { get; set; }
    }
}
