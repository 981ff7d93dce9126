using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SalesFollowUp.Application.Interfaces;
using SalesFollowUp.Application.Models;

namespace SalesFollowUp.Infrastructure;

/// <summary>
/// The background reminder pass: every CheckIntervalSeconds, in a scope of its own, due reminders
/// are sent and then daily digests. A failed pass is logged and the next one runs as usual.
/// </summary>
public class ReminderHostedService : BackgroundService
{
    private readonly IServiceScopeFactory _scopes;
    private readonly ReminderOptions _options;
    private readonly ILogger<ReminderHostedService> _logger;

    public ReminderHostedService(IServiceScopeFactory scopes, IOptions<ReminderOptions> options,
        ILogger<ReminderHostedService> logger)
    {
        _scopes = scopes;
        _options = options.Value;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        if (!_options.Enabled) return;

        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(_options.CheckIntervalSeconds));
        while (await timer.WaitForNextTickAsync(stoppingToken))
        {
            try
            {
                using var scope = _scopes.CreateScope();
                var reminders = scope.ServiceProvider.GetRequiredService<IReminderService>();
                await reminders.SendDueRemindersAsync(stoppingToken);
                await reminders.SendDailyDigestsAsync(stoppingToken);
            }
            catch (Exception ex) when (!stoppingToken.IsCancellationRequested)
            {
                _logger.LogError(ex, "Reminder pass failed");
            }
        }
    }
}
