namespace SalesFollowUp.Application.Abstractions;

/// <summary>
/// Source of the current time. Injecting this keeps time-dependent behaviour
/// deterministic and testable.
/// </summary>
public interface IClock
{
    /// <summary>
    /// All scheduling and due checks should read this rather than the system clock.
    /// </summary>
    DateTime Now { get; }
}
