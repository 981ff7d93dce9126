namespace SalesFollowUp.Application.Abstractions;

/// <summary>A single outbound email, independent of the sending technology.</summary>
public sealed record EmailMessage(string To, string? ToName, string Subject, string HtmlBody);
