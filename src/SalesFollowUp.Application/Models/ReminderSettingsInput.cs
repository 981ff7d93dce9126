/*
 * Holds user-editable reminder preferences; Display attributes give the labels and Range
 * attributes bound the numbers.
 */
using System.ComponentModel.DataAnnotations;

namespace SalesFollowUp.Application.Models;

public class ReminderSettingsInput
{
    [Display(Name = "Send email reminders before each follow-up")]
    public bool EmailRemindersEnabled { get; set; }

    [Display(Name = "Send a daily digest of today's and overdue follow-ups")]
    public bool DailyDigestEnabled { get; set; }

    /// <summary>
    /// Accepts 5 minutes up to 1440, which is a full day.
    /// </summary>
    [Range(5, 1440, ErrorMessage = "Choose between 5 minutes and 24 hours.")]
    [Display(Name = "Remind me this many minutes before")]
    public int ReminderMinutesBefore { get; set; } = 30;

    /// <summary>
    /// An hour of the day, from 0 for midnight to 23.
    /// </summary>
    [Range(0, 23)]
    [Display(Name = "Daily digest hour")]
    public int DailyDigestHour { get; set; } = 8;
}
