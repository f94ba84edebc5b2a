/*
 * Declares the members a community service implements: pre-graphics startup, session token, user
 * id, release.
 */
namespace Shared.API
{
    public interface ICommunityAPI
    {
        string CommunityID { get; }
        bool PreGraphicsInit();
        void Free();
        string GetSessionToken();
        string GetUserGameId();
        bool ShouldSkipLauncher();
    }
}
