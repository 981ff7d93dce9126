/*
 * Unit tests for ReminderService and SmtpEmailService. An in-memory Outbox collects the messages
 * sent, or fails every send. SetUser edits the seeded users' reminder settings, and each service
 * is built on a fresh context and a FixedClock. The tests cover when a reminder is due, who can
 * receive one, marking and logging a sent reminder, retry limits after failures, and daily digest
 * timing.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using SalesFollowUp.Application.Abstractions;
using SalesFollowUp.Application.Models;
using SalesFollowUp.Application.Services;
using SalesFollowUp.Domain.Entities;
using SalesFollowUp.Domain.Enums;
using SalesFollowUp.Infrastructure.Email;

namespace SalesFollowUp.Tests;

public class ReminderServiceTests : IDisposable
{
    /// <summary>
    /// Collects sent messages. When fail is true, SendAsync throws straight away instead of
    /// returning a task.
    /// </summary>
    private sealed class Outbox(bool fail = false) : IEmailService
    {
        public List<EmailMessage> Sent { get; } = new();

        public Task SendAsync(EmailMessage message, CancellationToken cancellationToken = default) =>
            fail ? throw new InvalidOperationException("mail server down") : Task.Run(() => Sent.Add(message));
    }

    private readonly TestDb _db = new();
    private readonly Outbox _outbox = new();

    /// <summary>
    /// Only the composer gets AppBaseUrl, so links in the mail body are absolute. The service
    /// itself runs on default ReminderOptions.
    /// </summary>
    private ReminderService Service(DateTime now, IEmailService? email = null) =>
        new(_db.New(), email ?? _outbox, new ReminderEmailComposer(Options.Create(new ReminderOptions { AppBaseUrl = "http://app.test/" })),
            new FixedClock(now), Options.Create(new ReminderOptions()), NullLogger<ReminderService>.Instance);

    /// <summary>
    /// Loads a seeded user through its own context, applies the change and saves it, so the service
    /// later reads the updated row.
    /// </summary>
    private void SetUser(string id, Action<ApplicationUser> change)
    {
        using var db = _db.New();
        change(db.Users.Single(u => u.Id == id));
        db.SaveChanges();
    }

    /// <summary>
    /// Timing for a user whose lead time is left unchanged: 30 minutes ahead is due and 31 is not.
    /// A reminder still goes out 59 minutes after the start, but not 61.
    /// </summary>
    [Theory]
    [InlineData(31, 0)]
    [InlineData(30, 1)]
    [InlineData(-59, 1)]
    [InlineData(-61, 0)]
    public async Task A_reminder_is_due_from_the_users_lead_time_until_an_hour_late(int minutesAhead, int expected)
    {
        SetUser("m1", u => u.EmailRemindersEnabled = true);
        _db.Activity(_db.Lead("Ann", "m1").Id, TestDb.Noon.AddMinutes(minutesAhead));

        Assert.Equal(expected, await Service(TestDb.Noon).SendDueRemindersAsync());
        Assert.Equal(expected, _outbox.Sent.Count);
    }

    [Theory]
    [InlineData("off")]
    [InlineData("inactive")]
    [InlineData("no address")]
    public async Task No_reminder_for_a_user_who_cannot_receive_it(string reason)
    {
        // Each case removes exactly one condition for receiving a reminder: reminders turned off,
        // an inactive user, or no email address.
        SetUser("m1", u =>
        {
            u.EmailRemindersEnabled = reason != "off";
            u.IsActive = reason != "inactive";
            u.Email = reason == "no address" ? null : u.Email;
        });
        _db.Activity(_db.Lead("Ann", "m1").Id, TestDb.Noon.AddMinutes(10));

        Assert.Equal(0, await Service(TestDb.Noon).SendDueRemindersAsync());
        Assert.Empty(_outbox.Sent);
    }

    [Fact]
    public async Task A_sent_reminder_goes_to_the_assignee_once_and_is_logged()
    {
        SetUser("m1", u => u.EmailRemindersEnabled = true);
        var activity = _db.Activity(_db.Lead("Ann Smith", "m1").Id, TestDb.Noon.AddMinutes(10));

        await Service(TestDb.Noon).SendDueRemindersAsync();
        // The second run, a minute later, sends nothing, because the first run stamped
        // ReminderSentAt with its clock.
        await Service(TestDb.Noon.AddMinutes(1)).SendDueRemindersAsync();

        var mail = Assert.Single(_outbox.Sent);
        Assert.Equal("m1@example.com", mail.To);
        Assert.Contains("Ann Smith", mail.HtmlBody);
        Assert.Contains($"http://app.test/FollowUps/Complete/{activity.Id}", mail.HtmlBody);
        using var db = _db.New();
        Assert.Equal(TestDb.Noon, (await db.FollowUpActivities.SingleAsync()).ReminderSentAt);
        var log = await db.NotificationLogs.SingleAsync();
        Assert.Equal((true, NotificationType.FollowUpReminder, activity.Id), (log.Success, log.Type, log.FollowUpActivityId));
    }

    [Fact]
    public async Task Failed_reminders_are_logged_and_stop_after_the_maximum_attempts()
    {
        SetUser("m1", u => u.EmailRemindersEnabled = true);
        _db.Activity(_db.Lead("Ann", "m1").Id, TestDb.Noon.AddMinutes(10));

        // Every run fails. Each failed attempt is logged with the exception text, and after three
        // attempts the activity is no longer tried. The failures are not counted as sent.
        for (var i = 0; i < 5; i++)
            Assert.Equal(0, await Service(TestDb.Noon, new Outbox(fail: true)).SendDueRemindersAsync());

        using var db = _db.New();
        var logs = await db.NotificationLogs.ToListAsync();
        Assert.Equal(3, logs.Count);
        Assert.All(logs, l => Assert.Equal((false, "mail server down"), (l.Success, l.ErrorMessage)));
        Assert.Null((await db.FollowUpActivities.SingleAsync()).ReminderSentAt);
    }

    [Fact]
    public async Task The_daily_digest_goes_from_the_users_hour_once_a_day_with_overdue_and_today_apart()
    {
        // The activities are two days overdue, three hours later today, and tomorrow. Only the
        // first two go into the digest.
        SetUser("m1", u => { u.DailyDigestEnabled = true; u.DailyDigestHour = 12; });
        SetUser("m2", u => { u.DailyDigestEnabled = true; u.DailyDigestHour = 12; });
        var lead = _db.Lead("Ann", "m1").Id;
        _db.Activity(lead, TestDb.Noon.AddDays(-2));
        _db.Activity(lead, TestDb.Noon.AddHours(3));
        _db.Activity(lead, TestDb.Noon.AddDays(1));

        // At 11:59 the digest hour has not arrived. At 12:00 it is sent. At 17:00 it is not sent
        // again that day.
        Assert.Equal(0, await Service(TestDb.Noon.AddMinutes(-1)).SendDailyDigestsAsync());
        Assert.Equal(1, await Service(TestDb.Noon).SendDailyDigestsAsync());
        Assert.Equal(0, await Service(TestDb.Noon.AddHours(5)).SendDailyDigestsAsync());

        var mail = Assert.Single(_outbox.Sent);
        Assert.Equal(("m1@example.com", "Your follow-ups: 1 today, 1 overdue"), (mail.To, mail.Subject));
        // m2 has nothing due: marked as done for today, but not counted or mailed.
        Assert.All(_db.New().Users.Where(u => u.Id != "admin"), u => Assert.Equal(TestDb.Noon.Date, u.LastDigestSentOn));
    }

    [Fact]
    public async Task The_test_email_fails_without_a_log_for_a_user_without_an_address()
    {
        SetUser("m1", u => u.Email = null);
        // With no address, the test email returns false and writes no log. The page test, which
        // lacks only an SMTP host, does get a failure log.
        Assert.False(await Service(TestDb.Noon).SendTestEmailAsync("m1"));
        Assert.Empty(_db.New().NotificationLogs);
    }

    [Fact]
    public async Task Smtp_sending_fails_when_no_host_is_set()
    {
        // Sending with no host set throws InvalidOperationException.
        var smtp = new SmtpEmailService(Options.Create(new SmtpOptions { FromEmail = "app@example.com" }));
        await Assert.ThrowsAsync<InvalidOperationException>(() => smtp.SendAsync(new EmailMessage("a@example.com", null, "s", "b")));
    }

    public void Dispose() => _db.Dispose();
}
