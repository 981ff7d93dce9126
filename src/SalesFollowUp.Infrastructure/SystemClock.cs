using SalesFollowUp.Application.Abstractions;

namespace SalesFollowUp.Infrastructure;

/// <summary>The machine's local wall clock; the program stores and compares local times.</summary>
public class SystemClock : IClock
{
    public DateTime Now => DateTime.Now;
}
