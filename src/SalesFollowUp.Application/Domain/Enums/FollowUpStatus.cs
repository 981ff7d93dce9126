/*
 * Lifecycle of a follow-up. Pending is the first member, so it is stored as 0.
 */
namespace SalesFollowUp.Domain.Enums;

public enum FollowUpStatus
{
    Pending,
    Completed,
    Cancelled
}
