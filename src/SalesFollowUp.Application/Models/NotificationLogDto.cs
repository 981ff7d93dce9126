/*
 * Reports the outcome of one notification attempt, optionally linked to a follow-up activity.
 */
using SalesFollowUp.Domain.Enums;

namespace SalesFollowUp.Application.Models;

public sealed record NotificationLogDto(
    int Id,
    NotificationType Type,
    string Recipient,
    string Subject,
    bool Success,
    string? ErrorMessage,
    DateTime SentAt,
    int? FollowUpActivityId);
