/*
 * Registers the application-layer services with the dependency injection container, as an
 * extension method that returns the same collection so registrations can be chained.
 */
using SalesFollowUp.Application.Interfaces;
using SalesFollowUp.Application.Services;
using Microsoft.Extensions.DependencyInjection;

namespace SalesFollowUp.Application;

public static class DependencyInjection
{
    public static IServiceCollection AddApplication(this IServiceCollection services)
    {
        // Scoped services get one instance per container scope, such as one web request.
        services.AddScoped<ILeadService, LeadService>();
        services.AddScoped<IFollowUpService, FollowUpService>();
        services.AddScoped<IHistoryService, HistoryService>();
        services.AddScoped<IDashboardService, DashboardService>();
        services.AddScoped<IUserLookupService, UserLookupService>();
        services.AddScoped<IReminderSettingsService, ReminderSettingsService>();
        services.AddScoped<IReminderService, ReminderService>();
        // The composer is one instance for the container's whole life, so it must not take any of
        // the scoped services above as a dependency.
        services.AddSingleton<IReminderEmailComposer, ReminderEmailComposer>();
        return services;
    }
}
