using System.Collections.Generic;
using SolvaTra.Common.Enums;

namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// An outcome set on an item or comment (decision, final, helpful...), with the people it involves.
    /// </summary>
    public class Outcome
    {
        public Outcome(long outcomeId, OutcomeTypes type, string note, List<MinevioPerson> participants)
        {
            OutcomeId = outcomeId;
            Type = type;
            Note = note;
            Participants = participants ?? new List<MinevioPerson>();
        }

        public long OutcomeId { get; private set; }

        public OutcomeTypes Type { get; private set; }

        public string Note { get; private set; }

        public List<MinevioPerson> Participants { get; private set; }
    }
}
