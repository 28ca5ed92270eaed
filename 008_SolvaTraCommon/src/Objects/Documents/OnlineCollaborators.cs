using System.Linq;

namespace SolvaTra.Common.Objects.Documents
{
    /// <summary>
    /// The collaborators of a published document as the server keeps them: its place and the people it is shared with.
    /// </summary>
    public class OnlineCollaborators
    {
        public OnlineCollaborators(MinevioContainer container, MinevioPerson[] people)
        {
            Container = container;
            People = people ?? new MinevioPerson[0];
        }

        public MinevioContainer Container { get; private set; }

        public MinevioPerson[] People { get; private set; }

        public override string ToString()
        {
            return string.Format("Place: {0}, People: {1}", Container, string.Join(", ", People.Select(p => p.Name)));
        }
    }
}
