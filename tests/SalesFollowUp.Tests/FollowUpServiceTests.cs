/*
 * Unit tests for FollowUpService against TestDb. They cover access to other users' leads, how an
 * update treats a sent reminder, cancelling, completing with a lead status change and a next step,
 * the values proposed for a completion, and range queries. Every call builds the service on a
 * fresh context with a FixedClock, so each step reads what earlier steps saved.
 */
using Microsoft.EntityFrameworkCore;
using SalesFollowUp.Application.Common;
using SalesFollowUp.Application.Interfaces;
using SalesFollowUp.Application.Models;
using SalesFollowUp.Application.Services;
using SalesFollowUp.Domain.Entities;
using SalesFollowUp.Domain.Enums;

namespace SalesFollowUp.Tests;

public class FollowUpServiceTests : IDisposable
{
    private readonly TestDb _db = new();

    /// <summary>
    /// Defaults to member m1 and TestDb.Noon. A new context per call keeps one call's tracked
    /// entities from hiding another call's saved changes.
    /// </summary>
    private IFollowUpService Service(TestUser? user = null, DateTime? now = null) =>
        new FollowUpService(_db.New(), user ?? TestDb.M1, new FixedClock(now ?? TestDb.Noon));

    [Fact]
    public async Task Scheduling_on_a_lead_the_user_cannot_see_is_not_found()
    {
        // The lead belongs to m2, so for m1 it does not exist, and nothing is saved.
        var other = _db.Lead("Other", "m2");
        await Assert.ThrowsAsync<NotFoundException>(() =>
            Service().ScheduleAsync(new FollowUpInput { LeadId = other.Id, ScheduledAt = TestDb.Noon }));
        Assert.Empty(_db.New().FollowUpActivities);
    }

    [Fact]
    public async Task A_changed_time_clears_the_sent_reminder_and_an_unchanged_one_keeps_it()
    {
        var lead = _db.Lead("Ann", "m1").Id;
        var kept = _db.Add(new FollowUpActivity { LeadId = lead, ScheduledAt = TestDb.Noon, ReminderSentAt = TestDb.Noon });
        var moved = _db.Add(new FollowUpActivity { LeadId = lead, ScheduledAt = TestDb.Noon, ReminderSentAt = TestDb.Noon });

        // Same ScheduledAt, only the notes change, so ReminderSentAt is kept.
        await Service().UpdateAsync(kept.Id, new FollowUpInput { LeadId = lead, ScheduledAt = TestDb.Noon, Notes = "same time" });
        // Moving the time by an hour clears ReminderSentAt.
        await Service().UpdateAsync(moved.Id, new FollowUpInput { LeadId = lead, ScheduledAt = TestDb.Noon.AddHours(1) });

        using var db = _db.New();
        Assert.Equal(TestDb.Noon, (await db.FollowUpActivities.FindAsync(kept.Id))!.ReminderSentAt);
        Assert.Null((await db.FollowUpActivities.FindAsync(moved.Id))!.ReminderSentAt);
    }

    [Fact]
    public async Task Cancel_marks_the_activity_cancelled_and_only_once()
    {
        var activity = _db.Activity(_db.Lead("Ann", "m1").Id, TestDb.Noon);
        await Service().CancelAsync(activity.Id);

        Assert.Equal(FollowUpStatus.Cancelled, (await _db.New().FollowUpActivities.SingleAsync()).Status);
        // A second cancel of an already cancelled activity is reported as not found rather than
        // ignored.
        await Assert.ThrowsAsync<NotFoundException>(() => Service().CancelAsync(activity.Id));
    }

    [Fact]
    public async Task Completing_records_history_moves_the_lead_and_schedules_the_next_step()
    {
        var lead = _db.Lead("Ann", "m1");
        var activity = _db.Activity(lead.Id, TestDb.Noon);

        // Notes " Talked " are stored trimmed as "Talked". StatusBefore is the lead's default New,
        // and RecordedByUserId is the current user, m1.
        var historyId = await Service().CompleteAsync(new CompleteFollowUpInput
        {
            FollowUpActivityId = activity.Id, LeadId = lead.Id, InteractionDate = TestDb.Noon,
            DiscussionNotes = " Talked ", NewStatus = LeadStatus.Contacted,
            ScheduleNext = true, NextScheduledAt = TestDb.Noon.AddDays(2), NextMethod = FollowUpMethod.Email
        });

        using var db = _db.New();
        var history = await db.FollowUpHistories.SingleAsync(h => h.Id == historyId);
        Assert.Equal((activity.Id, "Talked", LeadStatus.New, LeadStatus.Contacted, "m1"),
            (history.FollowUpActivityId, history.DiscussionNotes, history.StatusBefore, history.StatusAfter, history.RecordedByUserId));
        Assert.Equal(LeadStatus.Contacted, (await db.Leads.SingleAsync()).Status);
        var activities = await db.FollowUpActivities.OrderBy(a => a.Id).ToListAsync();
        // CompletedAt equals Noon, which here is both the interaction date and the clock time.
        Assert.Equal((FollowUpStatus.Completed, TestDb.Noon), (activities[0].Status, activities[0].CompletedAt));
        Assert.Equal((FollowUpStatus.Pending, TestDb.Noon.AddDays(2), FollowUpMethod.Email),
            (activities[1].Status, activities[1].ScheduledAt, activities[1].Method));
    }

    [Theory]
    [InlineData(LeadStatus.Closed)]
    [InlineData(LeadStatus.Lost)]
    public async Task Closing_a_lead_cancels_its_other_pending_activities(LeadStatus outcome)
    {
        var lead = _db.Lead("Ann", "m1");
        var done = _db.Activity(lead.Id, TestDb.Noon);
        var later = _db.Activity(lead.Id, TestDb.Noon.AddDays(3));

        await Service().CompleteAsync(new CompleteFollowUpInput
        {
            FollowUpActivityId = done.Id, LeadId = lead.Id, InteractionDate = TestDb.Noon, DiscussionNotes = "n", NewStatus = outcome
        });

        using var db = _db.New();
        Assert.Equal(FollowUpStatus.Completed, (await db.FollowUpActivities.FindAsync(done.Id))!.Status);
        Assert.Equal(FollowUpStatus.Cancelled, (await db.FollowUpActivities.FindAsync(later.Id))!.Status);
    }

    [Fact]
    public async Task Completing_an_activity_of_another_lead_is_not_found()
    {
        var lead = _db.Lead("Ann", "m1");
        var elsewhere = _db.Activity(_db.Lead("Bob", "m1").Id, TestDb.Noon);

        await Assert.ThrowsAsync<NotFoundException>(() => Service().CompleteAsync(new CompleteFollowUpInput
        {
            FollowUpActivityId = elsewhere.Id, LeadId = lead.Id, InteractionDate = TestDb.Noon, DiscussionNotes = "n"
        }));
        Assert.Empty(_db.New().FollowUpHistories);
    }

    [Theory]
    [InlineData(LeadStatus.New, LeadStatus.Contacted, true)]
    [InlineData(LeadStatus.Closed, LeadStatus.Closed, false)]
    [InlineData(LeadStatus.Lost, LeadStatus.Lost, false)]
    public async Task Prepared_completion_proposes_status_and_next_weekday_at_ten(LeadStatus current, LeadStatus proposed, bool scheduleNext)
    {
        var lead = _db.Lead("Ann", "m1", current);
        var activity = _db.Activity(lead.Id, TestDb.Noon);
        // The clock is set to a Friday at 16:30:45 so that the proposed next date has to skip the
        // weekend.
        var friday = new DateTime(2026, 12, 18, 16, 30, 45);

        var input = await Service(now: friday).PrepareCompletionAsync(activityId: activity.Id);

        Assert.Equal((activity.Id, lead.Id, proposed, scheduleNext), (input.FollowUpActivityId, input.LeadId, input.NewStatus, input.ScheduleNext));
        // The proposed interaction time is the clock truncated to the minute: 16:30:45 becomes
        // 16:30:00.
        Assert.Equal(new DateTime(2026, 12, 18, 16, 30, 0), input.InteractionDate);
        // The next date is the following weekday at 10:00. From Friday that is Monday, and it is
        // proposed even when ScheduleNext is false.
        Assert.Equal(new DateTime(2026, 12, 21, 10, 0, 0), input.NextScheduledAt);
    }

    [Fact]
    public async Task Range_is_half_open_and_leaves_out_cancelled_activities()
    {
        var lead = _db.Lead("Ann", "m1").Id;
        var start = TestDb.Noon.Date;
        var atStart = _db.Activity(lead, start);
        _db.Activity(lead, start.AddDays(1));
        _db.Activity(lead, start.AddHours(1), FollowUpStatus.Cancelled);
        var completed = _db.Activity(lead, start.AddHours(2), FollowUpStatus.Completed);

        var items = await Service().GetForRangeAsync(start, start.AddDays(1));

        Assert.Equal(new[] { atStart.Id, completed.Id }, items.Select(i => i.Id));
        // The pending midnight activity is overdue at Noon. The completed activity at 02:00 is
        // not, although its time has also passed.
        Assert.True(items[0].IsOverdue);
        Assert.False(items[1].IsOverdue);
    }

    public void Dispose() => _db.Dispose();
}
