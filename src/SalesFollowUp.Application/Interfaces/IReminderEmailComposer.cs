using SalesFollowUp.Application.Abstractions;
using SalesFollowUp.Application.Models;
using SalesFollowUp.Domain.Entities;

namespace SalesFollowUp.Application.Interfaces;

/// <summary>
/// Builds the outbound reminder emails.
/// </summary>
public interface IReminderEmailComposer
{
    /// <summary>A reminder for a single follow-up.</summary>
    EmailMessage ComposeReminder(FollowUpActivity activity, string recipientName);

    /// <summary>A day's agenda — today's plan plus anything overdue.</summary>
    EmailMessage ComposeDigest(
        string recipientEmail,
        string recipientName,
        IReadOnlyList<FollowUpItemDto> dueToday,
        IReadOnlyList<FollowUpItemDto> overdue);

    /// <summary>A test message.</summary>
    EmailMessage ComposeTest(string recipientEmail, string recipientName);
}
