using Android.OS;
using Android.Views;
using Android.Widget;

namespace Conference.Screens.Fragments
{
    /// <summary>
    /// Shown once, after the first sync: what the app offers, and the way to the agenda.
    /// </summary>
    public class IntroFragment : BaseFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_intro, container, false);
            view.FindViewById<Button>(Resource.Id.btnIntroStart).Click += (sender, e) => FragmentActivity?.StartFragment(new AgendaTabsFragment(), clearBackStack: true);
            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            MainActivity?.SetTitle(GetString(Resource.String.intro_title));
        }
    }
}
