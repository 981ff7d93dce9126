using SalesFollowUp.Application.Models;

namespace SalesFollowUp.Application.Interfaces;

/// <summary>
/// Follow-up scheduling, completion and lifecycle management.
/// </summary>
public interface IFollowUpService
{
    Task<FollowUpItemDto> GetAsync(int id, CancellationToken ct = default);

    Task<FollowUpInput> GetForEditAsync(int id, CancellationToken ct = default);

    /// <summary>
    /// Returns the new activity's id.
    /// </summary>
    Task<int> ScheduleAsync(FollowUpInput input, CancellationToken ct = default);

    Task UpdateAsync(int id, FollowUpInput input, CancellationToken ct = default);

    /// <summary>
    /// Cancelling is separate from completing, so no outcome is recorded.
    /// </summary>
    Task CancelAsync(int id, CancellationToken ct = default);

    /// <summary>
    /// Resolves the prefill for completing a follow-up, either from an existing
    /// activity id or from a lead id.
    /// </summary>
    Task<CompleteFollowUpInput> PrepareCompletionAsync(int? activityId = null, int? leadId = null, CancellationToken ct = default);

    /// <summary>
    /// Returns an int id, which callers can use to link to the recorded outcome.
    /// </summary>
    Task<int> CompleteAsync(CompleteFollowUpInput input, CancellationToken ct = default);

    /// <summary>Follow-ups within a date range.</summary>
    Task<IReadOnlyList<FollowUpItemDto>> GetForRangeAsync(DateTime start, DateTime end, CancellationToken ct = default);
}
