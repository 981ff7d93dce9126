/*
 * Registers the infrastructure services in the container: the SQLite context, options bound from
 * configuration, SMTP mail, a singleton clock and a hosted reminder service. Within one scope,
 * callers get the same context instance whether they ask for its concrete type or for
 * IApplicationDbContext.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SalesFollowUp.Application.Abstractions;
using SalesFollowUp.Application.Models;
using SalesFollowUp.Infrastructure.Email;
using SalesFollowUp.Infrastructure.Persistence;

namespace SalesFollowUp.Infrastructure;

/// <summary>
/// Registers the database context, e-mail, the clock and the background reminder pass.
/// </summary>
public static class DependencyInjection
{
    public static IServiceCollection AddInfrastructure(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddDbContext<ApplicationDbContext>(options =>
            options.UseSqlite(configuration.GetConnectionString("DefaultConnection")));
        // Resolves the context that is already registered instead of building a second one, so
        // both service types share one change tracker in each scope.
        services.AddScoped<IApplicationDbContext>(sp => sp.GetRequiredService<ApplicationDbContext>());

        // Binding a missing section gives default options rather than a start-up error;
        // SmtpEmailService checks this when it sends.
        services.Configure<SmtpOptions>(configuration.GetSection(SmtpOptions.SectionName));
        services.Configure<ReminderOptions>(configuration.GetSection(ReminderOptions.SectionName));
        services.AddScoped<IEmailService, SmtpEmailService>();
        services.AddSingleton<IClock, SystemClock>();
        // The host starts this service along with the application.
        services.AddHostedService<ReminderHostedService>();
        return services;
    }
}
