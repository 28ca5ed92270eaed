/*
 * Immutable tag whose text form is just its name, so it displays as that name.
 */
namespace SolvaTra.Common.Objects
{
    public class MinevioTag
    {
        public MinevioTag(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
