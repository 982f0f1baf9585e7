using System.Threading.Tasks;
using Conference.Helpers;
using Conference.Shared.Model;

namespace Conference.Screens.Activities
{
    /// <summary>
    /// An activity that hosts the app's screens as fragments, with a side menu.
    /// </summary>
    public interface IFragmentActivity
    {
        void StartFragment(Android.Support.V4.App.Fragment fragment, string name = null, bool clearBackStack = false, string title = null, bool addToBackStack = true, bool fadeAnimation = false, string tag = null);

        void SetSelected(int resId, MenuType type);

        void SetSelected(string title, MenuType type);

        void CloseDrawer();
    }

    public interface IAgendaActivity
    {
        void HideDropdownPicker();
    }

    public interface IProgressBarActivity
    {
        void ShowProgressBar();

        void HideProgressBar();
    }

    public interface IUserActivity
    {
        /// <summary>
        /// Reloads the signed-in user from the server.
        /// </summary>
        Task<User> UpdateUserAsync();

        void HandleLogout();
    }
}
