/*
 * Holds reminder settings with defaults; SectionName gives the configuration section they belong
 * to.
 */
namespace SalesFollowUp.Application.Models;

public class ReminderOptions
{
    public const string SectionName = "Reminders";

    public bool Enabled { get; set; } = true;

    /// <summary>
    /// The default of 60 means a check once a minute.
    /// </summary>
    public int CheckIntervalSeconds { get; set; } = 60;
    public string AppBaseUrl { get; set; } = "https://localhost:5001";
    public int MaxAttemptsPerFollowUp { get; set; } = 3;
}
