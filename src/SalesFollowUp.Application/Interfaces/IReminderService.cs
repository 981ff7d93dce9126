namespace SalesFollowUp.Application.Interfaces;

/// <summary>
/// Email reminders about upcoming and missed follow-ups.
/// </summary>
public interface IReminderService
{
    /// <summary>
    /// Emails reminders for follow-ups that are due to their owners.
    /// </summary>
    /// <returns>The number of reminders delivered.</returns>
    Task<int> SendDueRemindersAsync(CancellationToken ct = default);

    /// <summary>Sends users their daily agenda. Returns digests delivered.</summary>
    Task<int> SendDailyDigestsAsync(CancellationToken ct = default);

    /// <summary>
    /// Sends a test message to the user. Returns whether the message was delivered.
    /// </summary>
    Task<bool> SendTestEmailAsync(string userId, CancellationToken ct = default);
}
