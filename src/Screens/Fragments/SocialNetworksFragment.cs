/*
 * Shows the event's social network links as four image buttons and opens the matching network when
 * one is tapped. OnCreate builds the event service and logs the visit, and OnCreateView finds the
 * buttons and dividers, loads their icons and starts loading the event without awaiting it. Once
 * the event arrives, any button whose handle is blank is hidden along with its divider. Click
 * handlers are attached in OnResume and detached in OnPause. They read the shared ev field, which
 * stays null until loading succeeds, so the null-conditional reads pass null to SocialHelper
 * before that.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Conference.Shared.Model;
using Conference.Shared.Services;
using Conference.Helpers;
using FFImageLoading;
using FFImageLoading.Views;
using FFImageLoading.Work;
using System.Threading.Tasks;

namespace Conference.Screens.Fragments
{
    public class SocialNetworksFragment : BaseFragment
    {
        /// <summary>
        /// Set only by LoadDataAsync, so it is null until the event has loaded and stays null if
        /// loading throws.
        /// </summary>
        Event ev;
        EventService eventService;
        /// <summary>
        /// Dividers are hidden together with their button; Facebook has no divider of its own.
        /// </summary>
        View twitterDivider;
        View linkedinDivider;
        View xingDivider;

        private ImageViewAsync btnLinkedin;
        private ImageViewAsync btnXing;
        private ImageViewAsync btnFacebook;
        private ImageViewAsync btnTwitter;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            eventService = new EventService(ConnectivityHelper);
            LogVisit(ModuleType.SocialNetworks);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var v = inflater.Inflate(Resource.Layout.fragment_socialnetworks, container, false);

            twitterDivider = v.FindViewById<View>(Resource.Id.TwitterDivider);
            linkedinDivider = v.FindViewById<View>(Resource.Id.LinkedInDivider);
            xingDivider = v.FindViewById<View>(Resource.Id.XingDivider);

            btnLinkedin = v.FindViewById<ImageViewAsync>(Resource.Id.btnLinkedin);
            btnXing = v.FindViewById<ImageViewAsync>(Resource.Id.btnXing);
            btnFacebook = v.FindViewById<ImageViewAsync>(Resource.Id.btnFacebook);
            btnTwitter = v.FindViewById<ImageViewAsync>(Resource.Id.btnTwitter);

            ImageService.Instance.LoadCompiledResource("soc_linkedin").Into(btnLinkedin);
            ImageService.Instance.LoadCompiledResource("soc_xing").Into(btnXing);
            ImageService.Instance.LoadCompiledResource("soc_facebook").Into(btnFacebook);
            ImageService.Instance.LoadCompiledResource("soc_twitter").Into(btnTwitter);

            // Runs without awaiting, so the view is returned at once and the buttons only collapse
            // after the event arrives.
            LoadDataAsync().Forget();

            return v;
        }

        public override void OnStart()
        {
            base.OnStart();

            FragmentActivity?.SetSelected(GetString(Resource.String.mainmenu_social_media), MenuType.SocialMedia);
        }

        public override void OnResume()
        {
            base.OnResume();

            // Attached here and removed in OnPause, so each resume/pause pair adds and removes
            // exactly one handler per button and no tap is handled while paused.
            btnLinkedin.Click += btnLinkedin_Click;
            btnXing.Click += btnXing_Click;
            btnFacebook.Click += btnFacebook_Click;
            btnTwitter.Click += btnTwitter_Click;
        }

        public override void OnPause()
        {
            base.OnPause();

            btnLinkedin.Click -= btnLinkedin_Click;
            btnXing.Click -= btnXing_Click;
            btnFacebook.Click -= btnFacebook_Click;
            btnTwitter.Click -= btnTwitter_Click;
        }

        async Task LoadDataAsync()
        {
            ProgressBarActivity?.ShowProgressBar();

            try
            {
                // Event
                ev = await eventService.EventRepo.GetEventAsync(false);

                // The await can finish after the fragment's view has been torn down; returning
                // here avoids changing views that are no longer shown.
                if (IsViewDestroyed)
                {
                    return;
                }

                // Blank or whitespace-only handles count as missing, so a value of "  " also hides
                // the button.
                if (string.IsNullOrWhiteSpace(ev.LinkedIn))
                {
                    btnLinkedin.Visibility = ViewStates.Gone;
                    linkedinDivider.Visibility = ViewStates.Gone;
                }

                if (string.IsNullOrWhiteSpace(ev.Xing))
                {
                    btnXing.Visibility = ViewStates.Gone;
                    xingDivider.Visibility = ViewStates.Gone;
                }

                if (string.IsNullOrWhiteSpace(ev.Facebook))
                {
                    btnFacebook.Visibility = ViewStates.Gone;
                }

                if (string.IsNullOrWhiteSpace(ev.Twitter))
                {
                    btnTwitter.Visibility = ViewStates.Gone;
                    twitterDivider.Visibility = ViewStates.Gone;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the service call, is shown to the user and logged rather
                // than thrown, since nothing awaits this task.
                ToastHelper.ShowError(Activity, ex);
                LogService.Error(this, ex);
            }
            finally
            {
                // Runs on every path, including the early return for a destroyed view, so the
                // progress bar is never left showing.
                ProgressBarActivity?.HideProgressBar();
            }
        }

        void btnLinkedin_Click(object sender, EventArgs e)
        {
            SocialHelper.OpenLinkedin(Activity, ev?.LinkedIn, ev?.LinkedInUri);
        }

        void btnXing_Click(object sender, EventArgs e)
        {
            // Xing is opened from its handle alone; no URI is passed.
            SocialHelper.OpenXing(Activity, ev?.Xing, null);
        }

        void btnFacebook_Click(object sender, EventArgs e)
        {
            SocialHelper.OpenFacebook(Activity, ev?.Facebook, ev?.FacebookUri);
        }

        void btnTwitter_Click(object sender, EventArgs e)
        {
            SocialHelper.OpenTwitter(Activity, ev?.Twitter, ev?.TwitterUri);
        }
    }
}
