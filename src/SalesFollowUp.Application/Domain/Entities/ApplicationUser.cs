/*
 * Extends the Identity account with a display name, an active flag and the e-mail reminder and
 * daily digest settings, which are stored as extra columns of AspNetUsers.
 */
using Microsoft.AspNetCore.Identity;

namespace SalesFollowUp.Domain.Entities;

/// <summary>A sign-in account with its reminder preferences.</summary>
public class ApplicationUser : IdentityUser
{
    public string FullName { get; set; } = string.Empty;
    public bool IsActive { get; set; } = true;
    public bool EmailRemindersEnabled { get; set; }
    public int ReminderMinutesBefore { get; set; } = 30;
    public bool DailyDigestEnabled { get; set; }
    public int DailyDigestHour { get; set; } = 8;
    public DateTime? LastDigestSentOn { get; set; }
}
