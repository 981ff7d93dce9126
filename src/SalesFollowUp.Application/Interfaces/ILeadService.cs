/*
 * Declares lead operations, covering paged filtered listing, details and edit prefill, and
 * creating, changing and deleting leads by integer id.
 */
using SalesFollowUp.Application.Common;
using SalesFollowUp.Application.Models;
using SalesFollowUp.Domain.Enums;

namespace SalesFollowUp.Application.Interfaces;

/// <summary>
/// Lead management.
/// </summary>
public interface ILeadService
{
    Task<PagedResult<LeadListItemDto>> GetLeadsAsync(LeadFilter filter, CancellationToken ct = default);

    Task<LeadDetailsDto> GetDetailsAsync(int id, CancellationToken ct = default);

    /// <summary>
    /// Returns the same LeadInput type that CreateAsync and UpdateAsync take, so an edit form can
    /// reuse it.
    /// </summary>
    Task<LeadInput> GetForEditAsync(int id, CancellationToken ct = default);

    Task<int> CreateAsync(LeadInput input, CancellationToken ct = default);

    Task UpdateAsync(int id, LeadInput input, CancellationToken ct = default);

    /// <summary>
    /// Takes just an id and a LeadStatus, not a whole LeadInput.
    /// </summary>
    Task UpdateStatusAsync(int id, LeadStatus status, CancellationToken ct = default);

    Task DeleteAsync(int id, CancellationToken ct = default);

    /// <summary>Leads as lookup items.</summary>
    Task<IReadOnlyList<LookupItem>> GetLeadLookupAsync(CancellationToken ct = default);
}
