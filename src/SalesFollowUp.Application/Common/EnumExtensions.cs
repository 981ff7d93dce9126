using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace SalesFollowUp.Application.Common;

public static class EnumExtensions
{
    /// <summary>
    /// Display name from the enum's [Display] attribute, falling back to
    /// the member name.
    /// </summary>
    public static string GetDisplayName(this Enum value)
    {
        // This falls back to the member name when there is no Display attribute or when the value
        // matches no declared member.
        var member = value.GetType().GetMember(value.ToString()).FirstOrDefault();
        var name = member?.GetCustomAttribute<DisplayAttribute>()?.GetName();
        return name ?? value.ToString();
    }
}
