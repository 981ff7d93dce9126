/*
 * A scheduled call, e-mail or meeting with one lead, which every activity must have through
 * LeadId. A new activity starts Pending, and CompletedAt and ReminderSentAt are nullable
 * timestamps left unset at creation.
 */
using SalesFollowUp.Domain.Enums;

namespace SalesFollowUp.Domain.Entities;

public class FollowUpActivity
{
    public int Id { get; set; }
    public int LeadId { get; set; }
    public Lead Lead { get; set; } = null!;
    public DateTime ScheduledAt { get; set; }
    public FollowUpMethod Method { get; set; }
    public FollowUpPriority Priority { get; set; }
    public FollowUpStatus Status { get; set; } = FollowUpStatus.Pending;
    public string? Notes { get; set; }
    /// <summary>
    /// No navigation or foreign key is configured for CreatedByUserId, so it is only a plain text
    /// column.
    /// </summary>
    public string? CreatedByUserId { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? CompletedAt { get; set; }
    public DateTime? ReminderSentAt { get; set; }
}
