/*
 * Logs each e-mail attempt with its recipient, subject, type and result. UserId and
 * FollowUpActivityId are optional links, and ErrorMessage is capped at 1000 characters by the
 * model.
 */
using SalesFollowUp.Domain.Enums;

namespace SalesFollowUp.Domain.Entities;

/// <summary>One e-mail send attempt and its outcome.</summary>
public class NotificationLog
{
    public int Id { get; set; }
    public string? UserId { get; set; }
    public int? FollowUpActivityId { get; set; }
    public NotificationType Type { get; set; }
    public string Recipient { get; set; } = string.Empty;
    public string Subject { get; set; } = string.Empty;
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    public DateTime SentAt { get; set; }
}
