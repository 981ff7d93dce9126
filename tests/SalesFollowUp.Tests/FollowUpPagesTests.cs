/*
 * Drives the follow-up and reminder pages end to end through a WebApp host. Each test seeds a lead
 * and its activity through _app.Db, signs in, and posts forms the way a browser would. It then
 * checks the redirect Location, the events JSON or the rendered HTML. Finally it reads the stored
 * activities back with AsNoTracking, so the assertions see what was saved rather than cached
 * entities.
 */
using System.Net;
using Microsoft.EntityFrameworkCore;
using SalesFollowUp.Domain.Entities;
using SalesFollowUp.Domain.Enums;

namespace SalesFollowUp.Tests;

public class FollowUpPagesTests : IDisposable
{
    /// <summary>
    /// Set to midnight three days after the machine's current date. Every scheduled time in these
    /// tests is built from it, because the web app runs against the real date.
    /// </summary>
    private static readonly DateTime Day = DateTime.Today.AddDays(3);
    private readonly WebApp _app = new();

    /// <summary>
    /// Adds a lead assigned to the seeded member user, found by email, with one activity at 09:00
    /// on Day, and returns both entities.
    /// </summary>
    private (Lead Lead, FollowUpActivity Activity) AddFollowUp() => _app.Db(db =>
    {
        var lead = db.Leads.Add(new Lead { CustomerName = "Ann", AssignedToUserId = db.Users.Single(u => u.Email == "member@example.com").Id }).Entity;
        return (lead, db.FollowUpActivities.Add(new FollowUpActivity { Lead = lead, ScheduledAt = Day.AddHours(9) }).Entity);
    });

    /// <summary>
    /// Ordered by Id, so index 0 is the first activity inserted and later indexes are the ones the
    /// pages added.
    /// </summary>
    private FollowUpActivity[] Activities() => _app.Db(db => db.FollowUpActivities.AsNoTracking().OrderBy(a => a.Id).ToArray());

    [Fact]
    public async Task A_scheduled_follow_up_shows_in_the_events_of_its_day()
    {
        var lead = AddFollowUp().Lead;
        var client = await _app.SignInAsync();

        // ScheduledAt uses the datetime-local form shape, yyyy-MM-ddTHH:mm. A successful save
        // redirects to the lead's details page.
        var saved = await client.PostFormAsync("/FollowUps/Create", "/FollowUps/Create", ("Input.LeadId", $"{lead.Id}"),
            ("Input.ScheduledAt", $"{Day:yyyy-MM-dd}T14:30"), ("Input.Method", "Meeting"), ("Input.Priority", "High"));
        Assert.Equal($"/Leads/Details/{lead.Id}", saved.Headers.Location!.ToString());

        // The events endpoint takes a start and end day. It returns each activity's start as a
        // local timestamp with seconds, and maps priority High to the class name fu-priority-high.
        var events = await client.GetStringAsync($"/FollowUps/Events?start={Day:yyyy-MM-dd}&end={Day.AddDays(1):yyyy-MM-dd}");
        Assert.Contains($"\"start\":\"{Day:yyyy-MM-dd}T14:30:00\"", events);
        Assert.Contains("\"classNames\":[\"fu-priority-high\"]", events);
    }

    [Fact]
    public async Task Editing_a_follow_up_saves_it()
    {
        var (lead, activity) = AddFollowUp();
        var client = await _app.SignInAsync();

        await client.PostFormAsync($"/FollowUps/Edit/{activity.Id}", $"/FollowUps/Edit/{activity.Id}", ("Input.LeadId", $"{lead.Id}"),
            ("Input.ScheduledAt", $"{Day:yyyy-MM-dd}T16:00"), ("Input.Notes", "Moved"));

        // The posted 16:00 time on Day is stored as Day plus 16 hours, and the new notes replace
        // the old ones.
        Assert.Equal((Day.AddHours(16), "Moved"), (Activities()[0].ScheduledAt, Activities()[0].Notes));
    }

    [Fact]
    public async Task Cancelling_a_follow_up_returns_to_the_given_page()
    {
        var (lead, activity) = AddFollowUp();
        var client = await _app.SignInAsync();

        // The returnUrl query value decides where the cancel redirects, which here is back to the
        // lead's details page.
        var cancelled = await client.PostFormAsync($"/Leads/Details/{lead.Id}", $"/FollowUps/Cancel/{activity.Id}?returnUrl=/Leads/Details/{lead.Id}");

        Assert.Equal($"/Leads/Details/{lead.Id}", cancelled.Headers.Location!.ToString());
        Assert.Equal(FollowUpStatus.Cancelled, Activities()[0].Status);
    }

    [Fact]
    public async Task Completing_records_history_moves_the_lead_and_schedules_the_next_one()
    {
        var (lead, activity) = AddFollowUp();
        var client = await _app.SignInAsync();

        // ScheduleNext with a NextScheduledAt both completes the activity and adds a second,
        // pending one, as the assertion on statuses below shows.
        await client.PostFormAsync($"/FollowUps/Complete/{activity.Id}", "/FollowUps/Complete", ("Input.FollowUpActivityId", $"{activity.Id}"),
            ("Input.LeadId", $"{lead.Id}"), ("Input.InteractionDate", $"{Day:yyyy-MM-dd}T09:15"), ("Input.DiscussionNotes", "Liked the demo"),
            ("Input.NewStatus", "Contacted"), ("Input.ScheduleNext", "true"), ("Input.NextScheduledAt", $"{Day.AddDays(2):yyyy-MM-dd}T10:00"));

        var details = await client.GetStringAsync($"/Leads/Details/{lead.Id}");
        Assert.Contains("Liked the demo", details);
        Assert.Contains("<tr><th>Status</th><td>Contacted</td></tr>", details);
        Assert.Equal(new[] { FollowUpStatus.Completed, FollowUpStatus.Pending }, Activities().Select(a => a.Status));
    }

    [Fact]
    public async Task An_interaction_is_logged_without_a_follow_up_and_empty_notes_are_refused()
    {
        var lead = AddFollowUp().Lead;
        var client = await _app.SignInAsync();
        var page = $"/FollowUps/Log?leadId={lead.Id}";

        // Without DiscussionNotes, the form is rendered again with the validation message instead
        // of being saved.
        var refused = await client.PostFormAsync(page, "/FollowUps/Complete", ("Input.LeadId", $"{lead.Id}"), ("Input.InteractionDate", "2026-01-05T09:00"));
        Assert.Contains("The Discussion notes field is required.", await refused.Content.ReadAsStringAsync());

        // No FollowUpActivityId is posted, so the interaction is recorded in history only, and the
        // existing activity stays Pending.
        await client.PostFormAsync(page, "/FollowUps/Complete", ("Input.LeadId", $"{lead.Id}"), ("Input.InteractionDate", "2026-01-05T09:00"),
            ("Input.DiscussionNotes", "Called in"), ("Input.NewStatus", "Contacted"));
        Assert.Contains("Called in", await client.GetStringAsync($"/History?LeadId={lead.Id}"));
        Assert.Equal(FollowUpStatus.Pending, Activities().Single().Status);
    }

    [Fact]
    public async Task Events_rejects_an_unparsable_start()
    {
        var client = await _app.SignInAsync();
        // A start value that cannot be parsed as a date gives 400 rather than an empty list.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/FollowUps/Events?start=soon&end=2026-01-01")).StatusCode);
    }

    [Fact]
    public async Task Reminder_settings_save_and_out_of_range_minutes_are_refused()
    {
        var client = await _app.SignInAsync();

        // A lead time of 2 minutes is below the allowed range, so the page is returned with the
        // range message and nothing is saved.
        var refused = await client.PostFormAsync("/Reminders", "/Reminders", ("Input.ReminderMinutesBefore", "2"), ("Input.DailyDigestHour", "8"));
        Assert.Contains("Choose between 5 minutes and 24 hours.", await refused.Content.ReadAsStringAsync());

        await client.PostFormAsync("/Reminders", "/Reminders", ("Input.EmailRemindersEnabled", "true"),
            ("Input.ReminderMinutesBefore", "45"), ("Input.DailyDigestHour", "7"));
        var page = await client.GetStringAsync("/Reminders");
        Assert.Contains("name=\"Input.ReminderMinutesBefore\" value=\"45\"", page);
        // After saving, the email reminders checkbox is rendered checked.
        Assert.Contains("checked=\"checked\" data-val=\"true\" data-val-required=\"The Send email reminders", page);
    }

    [Fact]
    public async Task A_test_email_without_an_smtp_host_reports_the_failure_and_logs_it()
    {
        var client = await _app.SignInAsync();

        // With no SMTP host configured in the test host, the send fails. The page then shows both
        // the failure notice and a logged entry that carries the error text.
        await client.PostFormAsync("/Reminders", "/Reminders/SendTest");

        var page = await client.GetStringAsync("/Reminders");
        Assert.Contains("Test email failed.", page);
        Assert.Contains("Failed: SMTP is not configured", page);
    }

    public void Dispose() => _app.Dispose();
}
