using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;

namespace CommonUI.Outcomes
{
    public static class OutcomeHelper
    {
        /// <summary>
        /// Asks the user for the outcome's details; false when the user cancelled.
        /// </summary>
        public static bool PrepareSetOutcome(OutcomeTypes type, IMinevioServiceProvider provider, MinevioObjectId objectId, string title, bool isSuccessor, out OutcomeData data)
        {
            using (var form = new OutcomeForm(type, provider, title, false))
            {
                if (isSuccessor)
                {
                    form.Text = "Change to " + form.Text;
                }
                data = form.ShowDialog() == DialogResult.OK ? form.GetData() : null;
                return data != null;
            }
        }

        /// <summary>
        /// Asks for the people of an outcome, starting with its current ones; null when the user cancelled.
        /// </summary>
        public static List<MinevioPerson> EditParticipants(Outcome outcome, IMinevioServiceProvider provider)
        {
            using (var form = new OutcomeForm(outcome.Type, provider, outcome.Note, true))
            {
                form.AddPeople(outcome.Participants);
                return form.ShowDialog() == DialogResult.OK ? form.People.ToList() : null;
            }
        }
    }
}
