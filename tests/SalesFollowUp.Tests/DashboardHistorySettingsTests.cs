/*
 * Exercises DashboardService, HistoryService and ReminderSettingsService against a TestDb seeded
 * row by row. Each service gets a fresh context from _db.New(), a TestDb user and, where it needs
 * one, a FixedClock. The first test mixes two members' leads, activities and histories, then
 * checks every dashboard count for the admin and for m2. The second test checks each history
 * filter and paging. The third test round-trips reminder settings and reads notification logs per
 * user and for everyone.
 */
using SalesFollowUp.Application.Models;
using SalesFollowUp.Application.Services;
using SalesFollowUp.Domain.Entities;
using SalesFollowUp.Domain.Enums;

namespace SalesFollowUp.Tests;

public class DashboardHistorySettingsTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new class instance per test, so each test gets its own TestDb, which Dispose
    /// releases.
    /// </summary>
    private readonly TestDb _db = new();

    /// <summary>
    /// Adds a history row recorded by m1, with default method and notes "n" unless they are given.
    /// </summary>
    private FollowUpHistory History(int leadId, DateTime at, FollowUpMethod method = default, string notes = "n") =>
        _db.Add(new FollowUpHistory { LeadId = leadId, InteractionDate = at, Method = method, DiscussionNotes = notes, RecordedByUserId = "m1" });

    [Fact]
    public async Task Dashboard_counts_a_known_set_and_a_member_sees_only_their_leads()
    {
        // Ann is created without a status, so she is the one lead counted under LeadStatus.New
        // below.
        var ann = _db.Lead("Ann", "m1").Id;
        // The Won lead is closed through CompleteAsync without an activity id, so its history row
        // is written by the service itself. Its Sunday date keeps it out of this week's completed
        // count.
        await new FollowUpService(_db.New(), TestDb.M1, new FixedClock(TestDb.Noon)).CompleteAsync(new CompleteFollowUpInput
        {   // completed as Won on Sunday of last week
            LeadId = _db.Lead("Won", "m1").Id, InteractionDate = new DateTime(2026, 12, 13, 10, 0, 0), DiscussionNotes = "n", NewStatus = LeadStatus.Closed
        });
        _db.Lead("Lost", "m2", LeadStatus.Lost);
        var bob = _db.Lead("Bob", "m2", LeadStatus.Contacted).Id;
        var noon = TestDb.Noon;
        _db.Activity(ann, noon.AddHours(-2));              // due today, overdue
        _db.Activity(ann, noon.AddHours(3));               // due today
        _db.Activity(ann, noon.AddDays(-3));               // overdue
        _db.Activity(bob, noon.AddDays(2));                // upcoming
        _db.Activity(bob, noon.AddHours(1), FollowUpStatus.Completed);
        History(ann, new DateTime(2026, 12, 14, 9, 0, 0));  // Monday of this week
        History(bob, new DateTime(2026, 12, 13, 9, 0, 0));  // Sunday of last week

        // Admin sees both members. Active is 2: Ann and Bob, with Closed and Lost left out. Due
        // today is 2: noon-2h and noon+3h. Overdue is 2: noon-2h and noon-3d. Completed this week
        // is 1: only Ann's Monday history, because both Sunday entries fall in the previous week.
        var all = await new DashboardService(_db.New(), TestDb.Admin, new FixedClock(noon)).GetDashboardAsync();
        Assert.Equal((2, 2, 2, 1, 1, 1), (all.TotalActiveLeads, all.DueTodayCount, all.OverdueCount, all.CompletedThisWeek, all.WonCount, all.LostCount));
        // Only Bob's activity two days out counts as upcoming. Ann's noon+3h activity is due
        // today, and the completed one is left out.
        Assert.Single(all.Upcoming);
        // All three history rows appear: Ann's, Bob's and the one written by completing the Won
        // lead.
        Assert.Equal(3, all.RecentActivity.Count);
        Assert.Equal(1, all.LeadsByStatus[LeadStatus.New]);

        // m2 sees only Bob and Lost. Bob's completed activity adds nothing to due today or to
        // completed this week, and his Sunday history is outside the week.
        var mine = await new DashboardService(_db.New(), TestDb.M2, new FixedClock(noon)).GetDashboardAsync();
        Assert.Equal((1, 0, 0, 0, 0, 1), (mine.TotalActiveLeads, mine.DueTodayCount, mine.OverdueCount, mine.CompletedThisWeek, mine.WonCount, mine.LostCount));
        Assert.Equal("Bob", Assert.Single(mine.Upcoming).LeadName);
    }

    [Fact]
    public async Task History_filters_by_lead_method_dates_and_search_and_pages()
    {
        // Ann has a company so that the search below can match on the lead's company rather than
        // on the notes.
        var ann = _db.Add(new Lead { CustomerName = "Ann", Company = "Acme", AssignedToUserId = "m1" }).Id;
        var bob = _db.Lead("Bob", "m1").Id;
        History(ann, new DateTime(2026, 12, 1, 9, 0, 0), FollowUpMethod.Call, "price");
        History(ann, new DateTime(2026, 12, 5, 23, 30, 0), FollowUpMethod.Email);
        History(bob, new DateTime(2026, 12, 6, 0, 0, 0), FollowUpMethod.Meeting);
        var history = new HistoryService(_db.New(), TestDb.M1);

        async Task<int> CountAsync(HistoryFilter filter) => (await history.GetHistoryAsync(filter)).TotalCount;
        Assert.Equal(2, await CountAsync(new HistoryFilter { LeadId = ann }));
        Assert.Equal(1, await CountAsync(new HistoryFilter { Method = FollowUpMethod.Meeting }));
        // From compares the full timestamp: 18:00 on the 5th admits the 23:30 entry that day and
        // the midnight entry on the 6th, giving 2.
        Assert.Equal(2, await CountAsync(new HistoryFilter { From = new DateTime(2026, 12, 5, 18, 0, 0) }));
        // A date-only To takes in the whole of that day: the 23:30 entry on the 5th counts, and
        // the midnight entry on the 6th does not, giving 2.
        Assert.Equal(2, await CountAsync(new HistoryFilter { To = new DateTime(2026, 12, 5) }));
        Assert.Equal(2, await CountAsync(new HistoryFilter { Search = "Acme" }));
        Assert.Equal(1, await CountAsync(new HistoryFilter { Search = "price" }));
        // Every lead here is assigned to m1, so m2 sees no history at all.
        Assert.Equal(0, (await new HistoryService(_db.New(), TestDb.M2).GetHistoryAsync(new HistoryFilter())).TotalCount);

        // Three rows at page size 2 give TotalPages 2. Page 2 holds only the oldest entry, so rows
        // are ordered newest first.
        var page = await history.GetHistoryAsync(new HistoryFilter { Page = 2, PageSize = 2 });
        Assert.Equal((3, 2), (page.TotalCount, page.TotalPages));
        Assert.Equal(new DateTime(2026, 12, 1, 9, 0, 0), Assert.Single(page.Items).InteractionDate);
    }

    [Fact]
    public async Task Reminder_settings_round_trip_and_logs_are_per_user_or_all_newest_first()
    {
        // Settings are written through one context and read back through another, so the values
        // come from the database rather than from a tracked entity.
        var settings = new ReminderSettingsService(_db.New());
        await settings.UpdateAsync("m1", new ReminderSettingsInput { EmailRemindersEnabled = true, ReminderMinutesBefore = 45, DailyDigestEnabled = true, DailyDigestHour = 7 });
        var read = await new ReminderSettingsService(_db.New()).GetAsync("m1");
        Assert.Equal((true, 45, true, 7), (read.EmailRemindersEnabled, read.ReminderMinutesBefore, read.DailyDigestEnabled, read.DailyDigestHour));

        // m1's logs are one minute apart, and m2's log is the newest of all, at noon plus 10
        // minutes.
        for (var i = 0; i < 3; i++)
            _db.Add(new NotificationLog { UserId = "m1", Recipient = "r", Subject = "m1 #" + i, SentAt = TestDb.Noon.AddMinutes(i) });
        _db.Add(new NotificationLog { UserId = "m2", Recipient = "r", Subject = "m2", SentAt = TestDb.Noon.AddMinutes(10) });

        // Page 1 of size 2 returns m1's two newest logs, while TotalCount still counts all three
        // of m1's logs.
        var own = await settings.GetLogsAsync("m1", 1, 2);
        Assert.Equal(3, own.TotalCount);
        Assert.Equal(new[] { "m1 #2", "m1 #1" }, own.Items.Select(l => l.Subject));
        // With a null user and 0, the call returns all four logs from every user, newest first.
        var everyone = await settings.GetLogsAsync(null, 0);
        Assert.Equal(new[] { "m2", "m1 #2", "m1 #1", "m1 #0" }, everyone.Items.Select(l => l.Subject));
    }

    public void Dispose() => _db.Dispose();
}
