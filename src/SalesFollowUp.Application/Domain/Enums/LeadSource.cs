/*
 * Where a lead came from, stored as an integer in Leads.Source.
 */
namespace SalesFollowUp.Domain.Enums;

public enum LeadSource
{
    Website,
    Referral,
    Other
}
