namespace SalesFollowUp.Application.Abstractions;

/// <summary>
/// The signed-in user, as seen by the application layer.
/// </summary>
public interface ICurrentUserService
{
    /// <summary>The current user's id, or <see langword="null"/> if unauthenticated.</summary>
    string? UserId { get; }

    /// <summary>
    /// Only meaningful alongside a non-null UserId.
    /// </summary>
    bool IsAdmin { get; }
}
