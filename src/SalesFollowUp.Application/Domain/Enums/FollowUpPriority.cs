/*
 * Urgency of a follow-up, stored as an integer in FollowUpActivities.Priority.
 */
namespace SalesFollowUp.Domain.Enums;

public enum FollowUpPriority
{
    Low,
    Normal,
    High
}
