/*
 * Builds a MailMessage from an EmailMessage and sends it through a new SmtpClient on every call.
 * Host, port, SSL and optional credentials come from SmtpOptions, which are read once when the
 * service is constructed.
 */
using System.Net;
using System.Net.Mail;
using Microsoft.Extensions.Options;
using SalesFollowUp.Application.Abstractions;

namespace SalesFollowUp.Infrastructure.Email;

/// <summary>Sends each message as HTML over SMTP; any failure surfaces as an exception.</summary>
public class SmtpEmailService : IEmailService
{
    private readonly SmtpOptions _options;

    public SmtpEmailService(IOptions<SmtpOptions> options) { _options = options.Value; }

    public async Task SendAsync(EmailMessage message, CancellationToken cancellationToken = default)
    {
        // Checked on every send, so the application runs without SMTP settings and only the
        // sending fails.
        if (string.IsNullOrWhiteSpace(_options.Host) || string.IsNullOrWhiteSpace(_options.FromEmail))
            throw new InvalidOperationException("SMTP is not configured: set Smtp:Host and Smtp:FromEmail.");

        // The using declarations dispose the message and the client once the method completes.
        using var mail = new MailMessage
        {
            From = new MailAddress(_options.FromEmail, _options.FromName),
            Subject = message.Subject,
            Body = message.HtmlBody,
            IsBodyHtml = true
        };
        mail.To.Add(new MailAddress(message.To, message.ToName));

        using var client = new SmtpClient(_options.Host, _options.Port) { EnableSsl = _options.EnableSsl };
        // With no UserName set, the connection is made without credentials.
        if (!string.IsNullOrEmpty(_options.UserName))
            client.Credentials = new NetworkCredential(_options.UserName, _options.Password);
        await client.SendMailAsync(mail, cancellationToken);
    }
}
