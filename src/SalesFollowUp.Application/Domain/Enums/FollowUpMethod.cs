/*
 * How a contact is made. It is stored as an integer, so the order of the members must not change.
 */
namespace SalesFollowUp.Domain.Enums;

public enum FollowUpMethod
{
    Call,
    Email,
    Meeting
}
