// Stand-in for the maker's Codice.Client.Common.Authentication: what the sign-in operations drive.
namespace Codice.Client.Common.Authentication
{
    public interface IAuthenticationProgressControls
    {
        void ShowProgress(string message);
        void HideProgress();
    }
}
