/*
 * Kind of e-mail recorded in a NotificationLog, saved by its integer value.
 */
namespace SalesFollowUp.Domain.Enums;

public enum NotificationType
{
    FollowUpReminder,
    DailyDigest,
    TestEmail
}
