using SalesFollowUp.Application.Models;

namespace SalesFollowUp.Application.Interfaces;

/// <summary>Data for the main dashboard.</summary>
public interface IDashboardService
{
    /// <summary>
    /// Takes no user argument, so scoping comes from the injected current user.
    /// </summary>
    Task<DashboardDto> GetDashboardAsync(CancellationToken ct = default);
}
