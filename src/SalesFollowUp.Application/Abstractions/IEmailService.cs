namespace SalesFollowUp.Application.Abstractions;

/// <summary>
/// Sends outbound email.
/// </summary>
public interface IEmailService
{
    /// <summary>
    /// Completes without a return value; a failed delivery can only surface as an exception.
    /// </summary>
    Task SendAsync(EmailMessage message, CancellationToken cancellationToken = default);
}
