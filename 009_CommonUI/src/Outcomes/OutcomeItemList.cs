/*
 * Shows a list of outcomes as rows of light components and passes each row's actions back to the
 * caller through delegates. UpdateData stores the callbacks, disposes the previous rows and builds
 * four components per outcome, a label and three links, all kept in the flat _rows list. Layout
 * walks that list in steps of four. Links carry their outcome in Tag, so the click handlers need
 * no other lookup. The list never changes its own rows; new rows appear only when UpdateData runs
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonUI.JView;
using CommonUI.LightUi;
using CommonUI.Misc;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;

namespace CommonUI.Outcomes
{
    /// <summary>
    /// The outcomes of an item or comment, one line each: the outcome type, note and people, and links to
    /// change the type (sets a successor), edit the people, or remove it (after a question).
    /// </summary>
    public class OutcomeItemList : LightContainer
    {
        /// <summary>
        /// Flat list of the row components, four per outcome in the order label, Change, People,
        /// Remove; Layout depends on this order and stride.
        /// </summary>
        private readonly List<LightComponent> _rows = new List<LightComponent>();
        /// <summary>
        /// Callbacks set by UpdateData; any of them may be null, and the matching handler then
        /// skips its action.
        /// </summary>
        private Action<Outcome> _remove;
        private Action<Outcome, OutcomeTypes> _setSuccessor;
        private Action<Outcome> _update;
        /// <summary>
        /// Called on each People click, so the provider is fetched at that moment rather than when
        /// the data was set.
        /// </summary>
        private Func<IMinevioServiceProvider> _getProvider;

        public void UpdateData(List<Outcome> outcomes, Action<Outcome> remove, Action<Outcome, OutcomeTypes> setSuccessor, Action<Outcome> update,
                               Func<IMinevioServiceProvider> getProvider)
        {
            _remove = remove;
            _setSuccessor = setSuccessor;
            _update = update;
            _getProvider = getProvider;
            // Only the components this list created are removed and disposed; other children of
            // the container stay.
            foreach (var row in _rows)
            {
                _childComponents.Remove(row);
                row.Dispose();
            }
            _rows.Clear();
            // A null list counts as empty, which leaves no rows and hides the control.
            foreach (var outcome in outcomes ?? new List<Outcome>())
            {
                AddRow(outcome);
            }
            Visible = _rows.Count > 0;
            // Hiding an empty list keeps it from taking space; invalidating the layout lets the
            // new rows be placed.
            InvalidateLayout(true, false);
        }

        private void AddRow(Outcome outcome)
        {
            // For a note "sent" and participants Ann and Bob the row text becomes "<type text>:
            // sent (Ann, Bob)"; an empty note or no participants drops that part.
            var text = CommonJViewUtils.GetOutcomeText(outcome.Type);
            if (!string.IsNullOrEmpty(outcome.Note))
            {
                text += ": " + outcome.Note;
            }
            if (outcome.Participants.Count > 0)
            {
                text += " (" + string.Join(", ", outcome.Participants.Select(p => p.Name)) + ")";
            }
            var label = new LightLabel(text, RenderUtils.Segoe8Bold, RenderUtils.BlackColor, false) { Tag = outcome };
            var change = CreateLink("Change", outcome, OnChangeClick);
            var people = CreateLink("People", outcome, OnPeopleClick);
            var remove = CreateLink("Remove", outcome, OnRemoveClick);
            // This order must match the stride of four that Layout assumes.
            foreach (var component in new LightComponent[] { label, change, people, remove })
            {
                _rows.Add(component);
                AddChildControl(component);
            }
        }

        /// <summary>
        /// Every link has the same look, blue text that underlines on hover, and carries the
        /// outcome in Tag for its click handler.
        /// </summary>
        private static LightLabel CreateLink(string text, Outcome outcome, Action<LightComponent, LightMouseEventArgs> onClick)
        {
            var link = new LightLabel(text, RenderUtils.Segoe8, RenderUtils.LinkBlueColor, true) { HoverFont = RenderUtils.Segoe8Underline, Tag = outcome };
            link.Click += onClick;
            return link;
        }

        private void OnChangeClick(LightComponent link, LightMouseEventArgs e)
        {
            var outcome = (Outcome)link.Tag;
            var host = GetParentControl();
            // Without a hosting control the popup has nowhere to open, so the click is ignored and
            // left unhandled.
            if (host == null)
            {
                return;
            }
            // Offers every outcome type except the current one, in the enum's declared order.
            var types = Enum.GetValues(typeof(OutcomeTypes)).Cast<OutcomeTypes>().Where(t => t != outcome.Type).ToList();
            // The index is ignored, and the successor callback is read when a type is chosen, so a
            // null callback just drops the choice.
            var popup = new PopupListDropDown<OutcomeTypes>((i, type) =>
            {
                if (_setSuccessor != null)
                {
                    _setSuccessor(outcome, type);
                }
            });
            popup.SetOptions(types.Select(t => new ListItem<OutcomeTypes>(CommonJViewUtils.GetOutcomeText(t), t)).ToList());
            // Opens just below the link's left edge, in coordinates that include scrolling.
            popup.ShowPopup(host, link.LeftDeepScroll, link.BottomDeepScroll);
            e.Handled = true;
        }

        private void OnPeopleClick(LightComponent link, LightMouseEventArgs e)
        {
            var outcome = (Outcome)link.Tag;
            e.Handled = true;
            // A null result is taken as no change; otherwise a new Outcome with the same id, type
            // and note but the returned people goes to the update callback, and the shown outcome
            // is left as it is.
            var people = OutcomeHelper.EditParticipants(outcome, _getProvider != null ? _getProvider() : null);
            if (people != null && _update != null)
            {
                _update(new Outcome(outcome.OutcomeId, outcome.Type, outcome.Note, people));
            }
        }

        private void OnRemoveClick(LightComponent link, LightMouseEventArgs e)
        {
            var outcome = (Outcome)link.Tag;
            e.Handled = true;
            // The question is asked only when a remove callback exists, and the outcome goes to it
            // only on Yes.
            if (_remove != null && MessageBox.ShowQuestionYesNo("Remove the outcome \"{0}\"?", CommonJViewUtils.GetOutcomeText(outcome.Type)))
            {
                _remove(outcome);
            }
        }

        /// <summary>
        /// Each outcome on its own line: its text, then its links; the width is MaxWidth (or the parent's width).
        /// </summary>
        protected override void Layout()
        {
            // The width comes from MaxWidth when positive, else from the parent, else from the
            // current width.
            var width = MaxWidth > 0 ? MaxWidth : ParentComponent != null ? ParentComponent.Width : Width;
            var gap = HiDpiUtils.ScaleValue(6);
            var top = 0;
            for (var i = 0; i < _rows.Count; i += 4)
            {
                // Each row starts at a multiple of four; the next three components are its links,
                // measured first so the label gets the width they leave.
                var links = _rows.Skip(i + 1).Take(3).ToList();
                foreach (var link in links)
                {
                    link.PerformLayout();
                }
                var linksWidth = links.Sum(l => l.Width + gap);
                var label = _rows[i];
                // With width 400, gap 6 and links 40, 42 and 50 wide, linksWidth is 150 and the
                // label limit 250; the floor of 1 keeps the limit positive when the links alone
                // fill the width.
                label.MaxWidth = Math.Max(1, width - linksWidth);
                label.PerformLayout();
                label.Location = new System.Drawing.Point(0, top);
                // Links follow the label's actual right edge, which may fall short of its limit.
                var x = label.Right + gap;
                foreach (var link in links)
                {
                    link.Location = new System.Drawing.Point(x, top);
                    x += link.Width + gap;
                }
                // Each row is as tall as its tallest component plus 2 scaled pixels;
                // DefaultIfEmpty keeps Max from failing on a row without links.
                top += Math.Max(label.Height, links.Select(l => l.Height).DefaultIfEmpty(0).Max()) + HiDpiUtils.ScaleValue(2);
            }
            // The control takes the full available width and the sum of the row heights, which is
            // 0 when there are no rows.
            Width = width;
            Height = top;
        }
    }
}
