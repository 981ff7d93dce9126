/*
 * Signals a record that is missing or outside the caller's access.
 */
namespace SalesFollowUp.Application.Common;

public class NotFoundException : Exception
{
    public NotFoundException(string entity, object key)
        : base($"{entity} '{key}' was not found or you do not have access to it.")
    {
    }
}
