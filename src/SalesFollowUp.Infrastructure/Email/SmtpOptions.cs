namespace SalesFollowUp.Infrastructure.Email;

/// <summary>Outgoing mail server, bound from the "Smtp" section. No Host means e-mail is not configured.</summary>
public class SmtpOptions
{
    public const string SectionName = "Smtp";

    public string? Host { get; set; }
    public int Port { get; set; } = 25;
    public string? UserName { get; set; }
    public string? Password { get; set; }
    public bool EnableSsl { get; set; }
    public string? FromEmail { get; set; }
    public string? FromName { get; set; } = "Sales Follow-up";
}
