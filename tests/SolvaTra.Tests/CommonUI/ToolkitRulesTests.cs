using System.Linq;
using CommonUI.AutoComplete;
using CommonUI.JView;
using CommonUI.Misc;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using Xunit;

namespace SolvaTra.Tests.CommonUI
{
    public class ToolkitRulesTests
    {
        [Fact]
        public void OutcomesLeaveOutSucceededOnesAndResolveParticipants()
        {
            var item = JsonObject.Parse(@"{""users"":{""7"":{""displayName"":""Ann""}},
                ""outcomes"":[{""id"":1,""type"":""decision"",""note"":""old""},{""id"":2,""type"":""Resolved"",""predecessor"":1,""participants"":[7]},{""id"":3,""type"":""nonsense""}]}");

            var outcomes = item.GetOutcomesFromJson();

            var outcome = Assert.Single(outcomes);
            Assert.Equal(OutcomeTypes.Resolved, outcome.Type);
            Assert.Equal("Ann", outcome.Participants.Single().Name);
        }

        [Fact]
        public void OutcomeActionsOfferOnlyTypesNotSetInTypeOrder()
        {
            var suggested = JsonObject.Parse(@"[""success"",{""name"":""decision""},""helpful""]").Array;
            var current = JsonObject.Parse(@"[{""type"":""helpful""}]").Array;
            OutcomeTypes? chosen = null;

            var actions = CommonJViewUtils.PrepareOutcomeActionsList(suggested, current, t => chosen = t);

            Assert.Equal(2, actions.Count);
            actions[0].Action();
            Assert.Equal(OutcomeTypes.Decision, chosen);
        }

        [Fact]
        public void MentionsBecomeLinksAndTextIsEncoded()
        {
            var mentions = new[] { new AtMention(new MinevioObjectId(5, MinevioObjectTypes.PERSON), "Al"), new AtMention(new MinevioObjectId(6, MinevioObjectTypes.PERSON), "Al Bo") };

            var html = TextBoxWithAtMention.BuildHtml("Hi @Al Bo <b>\r\nbye", mentions);

            Assert.Equal("Hi " + mentions[1].Html + " &lt;b&gt;<br/>bye", html);
        }

        [Fact]
        public void APlaceStandsAloneAndAPersonDropsThePlace()
        {
            using (var box = new PeoplePlacesTextBox())
            {
                var place = new MinevioContainer(new MinevioObjectId(1, MinevioObjectTypes.Container)) { Name = "P" };
                var ann = new MinevioPerson { Id = new MinevioObjectId(2, MinevioObjectTypes.PERSON), Name = "Ann" };
                var bob = new MinevioPerson { Id = new MinevioObjectId(3, MinevioObjectTypes.PERSON), Name = "Bob" };

                box.Add(ann);
                box.Add(place);
                Assert.Same(place, Assert.Single(box.Items));

                box.Add(ann);
                box.Add(bob);
                box.Add(new MinevioPerson { Id = new MinevioObjectId(3, MinevioObjectTypes.PERSON), Name = "Bob" });
                Assert.Equal(new[] { "Ann", "Bob" }, box.Items.Select(i => i.Name));
            }
        }

        [Fact]
        public void TypedTagsAreNormalized()
        {
            Assert.Equal("release-notes", TagsTextBox.NormalizeTag("  Release  Notes,"));
        }
    }
}
