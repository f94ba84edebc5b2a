/*
 * Severity levels passed to LogHelper.Write, including one for community API errors.
 */
namespace Shared.Helpers
{
    public enum eLogLevel
    {
        Verbose,
        Info,
        Error,
        CommunityAPIError
    }
}
