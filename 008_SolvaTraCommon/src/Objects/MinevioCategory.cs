/*
 * A category, as a numeric id paired with its name.
 */
namespace SolvaTra.Common.Objects
{
    public class MinevioCategory
    {
        public long Id { get; set; }

        public string Name { get; set; }
    }
}
