using Oblatix.ManicTime.Shared.Reporting.ReportQueries.RecentTags;
using Oblatix.ManicTime.Shared.Tagging;
using Oblatix.ManicTime.Shared.Tags;
using Oblatix.ManicTime.Shared.Tags.Validation;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

namespace Tests.LocalStore
{
    /// <summary>The rules the away window's tagging rests on: Replace, the recent tags, the approved tags.</summary>
    public class TagRulesTests
    {
        /// <summary>
        /// Local midnight of the current day; the asserts give times as hours after it, so 8.5
        /// means 08:30.
        /// </summary>
        private static readonly DateTimeOffset Today = new DateTimeOffset(DateTime.Today);
        private readonly TempStore _store = new TempStore();

        /// <summary>
        /// Every save uses Replace, so a later save takes over the part of any earlier tag its
        /// interval overlaps.
        /// </summary>
        private Task Save(string tags, double fromHour, double toHour, string notes = null)
            => new TagService(_store.Store).SaveAsync(_store.Timeline(ChangeLogSchemas.Tag),
                [new TagActivityToSave(null, tags, notes, ActivityTimeInterval.CreateValidOrNull(Today.AddHours(fromHour), Today.AddHours(toHour)))],
                TagMode.Replace, null, default);

        [Fact]
        public async Task ReplaceCutsTheNewIntervalOutOfWhatItOverlaps()
        {
            await Save("A", 9, 12);
            await Save("B", 10, 11);
            await Save("C", 8.5, 9.5);
            await Save("D", 11.5, 13);
            await Save("E", 8.5, 9.5);

            // Worked through: B splits A (9–12) into 9–10 and 11–12, C takes 9–9.5 off the first
            // piece and D takes 11.5–12 off the second, and E has C's exact interval, so it
            // replaces C whole. Rows are in start order.
            Assert.Equal([("E", 8.5, 9.5), ("A", 9.5, 10), ("B", 10, 11), ("A", 11, 11.5), ("D", 11.5, 13)],
                _store.Activities(ChangeLogSchemas.Tag).Select(a => (a.Group, (a.Activity.StartTime - Today).TotalHours, (a.Activity.EndTime - Today).TotalHours)));
        }

        [Fact]
        public async Task RecentTagsAreTheLatestCombinationsWithTheirNotesFirstAndWithoutTheBillableLabel()
        {
            await Save("work, projA", 9, 10, "call");
            await Save("home", 10, 11);
            // Same tags as the first save in other casing and spacing; the expected list holds a
            // single entry for both.
            await Save("WORK,projA", 11, 12, "call");
            await Save("work, projA, Billable", 12, 13);
            // Billable alone yields no entry. With other tags it stays in TagCombination but is
            // dropped from Tags.
            await Save("Billable", 13, 14);

            var recent = await new RecentTagsReport(_store.Store).GetAsync(new GetRecentTagsQuery([_store.Timeline(ChangeLogSchemas.Tag).PublishKey]), default);

            Assert.Equal([("work, projA, Billable", "work, projA", null), ("work, projA", "work, projA", "call"), ("home", "home", null)],
                recent.Select(t => (t.TagCombination, string.Join(", ", t.Tags), t.Notes)));
            // Entries come newest change first.
            Assert.True(recent.Select(t => t.ChangeSequence).SequenceEqual(recent.Select(t => t.ChangeSequence).OrderDescending()));
        }

        [Fact]
        public void WithoutListsEveryTagIsApprovedWithListsOnlyTheirCombinationsInAnyOrderAndCasing()
        {
            Assert.True(ApprovedTagsContainer.Build([], false).IsApproved(["anything"]));

            // Parse results that are null are dropped before Build.
            var container = ApprovedTagsContainer.Build(new[] { "work, projA", " , " }.Select(ApprovedTag.Parse).Where(t => t != null).ToArray(), false);
            // A repeated tag in other casing collapses, and order does not matter.
            Assert.True(container.IsApproved(TagUtil.GetAllSingleTagsInSingleCasingFromTagCombination("PROJA, Work, work")));
            // A subset or a superset of an approved combination is not approved.
            Assert.False(container.IsApproved(["work"]));
            Assert.False(container.IsApproved(["work", "projA", "home"]));
        }
    }
}
