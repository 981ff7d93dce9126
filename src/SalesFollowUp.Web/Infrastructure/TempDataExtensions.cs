using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace SalesFollowUp.Web.Infrastructure;

/// <summary>One-time messages that the layout shows after a redirect.</summary>
public static class TempDataExtensions
{
    public static void Success(this ITempDataDictionary tempData, string message) => tempData["Success"] = message;

    public static void Error(this ITempDataDictionary tempData, string message) => tempData["Error"] = message;
}
