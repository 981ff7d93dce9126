using SalesFollowUp.Domain.Enums;

namespace SalesFollowUp.Web.Infrastructure;

public static class Ui
{
    /// <summary>The symbol the calendar shows beside a follow-up.</summary>
    public static string MethodIcon(FollowUpMethod method) => method switch
    {
        FollowUpMethod.Call => "📞",
        FollowUpMethod.Email => "✉️",
        FollowUpMethod.Meeting => "🤝",
        _ => "•"
    };
}
