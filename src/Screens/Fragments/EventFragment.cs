/*
 * Shows one conference event's details and its contact and social links, loaded asynchronously
 * each time the fragment starts. OnCreate builds the EventService, OnCreateView inflates the
 * layout and caches its views, and OnStart awaits the event under a progress bar before UpdateUI
 * fills those views. OnResume attaches the tap handlers and OnPause detaches them, so they are
 * live only while the fragment is resumed. The loaded event is kept in ev and shared by UpdateUI
 * and the tap handlers.
 */
using System;
using System.Net;

using FFImageLoading.Transformations;

using Android.Views;
using Android.OS;
using Android.Widget;
using Android.Content.PM;
using Android.Content.Res;
using Android.Util;
using Android.Text.Method;
using Android.Text;

using Conference.Helpers;
using Conference.Shared.Model;
using Conference.Shared.Services;

using FFImageLoading.Views;

namespace Conference.Screens.Fragments
{
    public class EventFragment : BaseFragment
    {
        /// <summary>
        /// Holds the most recently loaded event; OnStart assigns it after each successful load, and
        /// the tap handlers read it.
        /// </summary>
        Event ev;
        EventService eventService;

        ImageViewAsync logoImage;
        ImageViewAsync locationImage;

        TextView txtLocationTitle;
        TextView txtLocationAddress;
        TextView txtEmail;
        TextView txtPhone;
        TextView txtDescription;
        ImageButton btnLinkedin;
        ImageButton btnXing;
        ImageButton btnFacebook;
        ImageButton btnTwitter;
        ImageButton btnWebsite;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // OnCreate runs before OnStart, so the service already exists when OnStart awaits it.
            eventService = new EventService(ConnectivityHelper);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Passing false for attachToRoot returns the view unattached, since the fragment
            // framework adds it to the container itself.
            var view = inflater.Inflate(Resource.Layout.fragment_event, container, false);

            logoImage = view.FindViewById<ImageViewAsync>(Resource.Id.ivLogo);
            locationImage = view.FindViewById<ImageViewAsync>(Resource.Id.imageView);

            txtLocationTitle = ((TextView)view.FindViewById(Resource.Id.txtLocationTitle));
            txtLocationAddress = ((TextView)view.FindViewById(Resource.Id.txtLocationAddress));
            txtEmail = ((TextView)view.FindViewById(Resource.Id.txtEmail));
            // The explicit casts throw InvalidCastException if these ids resolve to a view that is
            // not a TextView.
            txtPhone = ((TextView)view.FindViewById(Resource.Id.textView6));
            txtDescription = ((TextView)view.FindViewById(Resource.Id.textView4));

            btnLinkedin = view.FindViewById<ImageButton>(Resource.Id.imageButton);
            btnXing = view.FindViewById<ImageButton>(Resource.Id.ibtn_xing);
            btnFacebook = view.FindViewById<ImageButton>(Resource.Id.ibtn_fb);
            btnTwitter = view.FindViewById<ImageButton>(Resource.Id.ibtn_twitter);
            btnWebsite = view.FindViewById<ImageButton>(Resource.Id.ibtn_website);
            return view;
        }

        /// <summary>
        /// Both location text views are wired to this empty handler, so tapping them has no effect.
        /// </summary>
        private void txtLocation_Click(object sender, EventArgs e)
        {
        }

        private void txtEmail_Click(object sender, EventArgs e)
        {
            // The sender is the tapped TextView, so the address passed on is the text UpdateUI
            // copied from ev.SupportEmail.
            var txt = sender as TextView;
            SocialHelper.SendEmail(Activity, txt.Text);
        }

        private void txtPhone_Click(object sender, EventArgs e)
        {
            var txt = sender as TextView;
            SocialHelper.MakeCall(Activity, txt.Text);
        }

        /// <summary>
        /// async void: exceptions from the load are caught here, as nothing can await this
        /// override. The fragment may be stopped or its view destroyed before the await resumes,
        /// which is why UpdateUI checks IsViewDestroyed first.
        /// </summary>
        public override async void OnStart()
        {
            base.OnStart();

            // The null-conditional calls skip the progress bar and the title update when the
            // hosting activity does not expose these properties.
            ProgressBarActivity?.ShowProgressBar();

            try
            {
                ev = await eventService.EventRepo.GetEventAsync(false);

                FragmentActivity?.SetSelected(ev.Title, MenuType.Agenda);

                UpdateUI(ev);
            }
            catch (Exception ex)
            {
                ToastHelper.ShowError(Activity, ex);
            }
            finally
            {
                // Runs after success and after a caught exception alike, so the progress bar never
                // stays visible after a load attempt.
                ProgressBarActivity?.HideProgressBar();
            }
        }

        public override void OnResume()
        {
            base.OnResume();

            // Each += here is matched by a -= in OnPause using the same method, so every resume
            // leaves exactly one subscription per view. Without the removal, each pause and resume
            // cycle would add another, and one tap would run the handler several times.
            txtLocationTitle.Click += txtLocation_Click;
            txtLocationAddress.Click += txtLocation_Click;
            txtEmail.Click += txtEmail_Click;
            txtPhone.Click += txtPhone_Click;

            btnLinkedin.Click += btnLinkedin_Click;
            btnXing.Click += btnXing_Click;
            btnFacebook.Click += btnFacebook_Click;
            btnTwitter.Click += btnTwitter_Click;
            btnWebsite.Click += btnWebsite_Click;
        }

        public override void OnPause()
        {
            base.OnPause();

            txtLocationTitle.Click -= txtLocation_Click;
            txtLocationAddress.Click -= txtLocation_Click;
            txtEmail.Click -= txtEmail_Click;
            txtPhone.Click -= txtPhone_Click;

            btnLinkedin.Click -= btnLinkedin_Click;
            btnXing.Click -= btnXing_Click;
            btnFacebook.Click -= btnFacebook_Click;
            btnTwitter.Click -= btnTwitter_Click;
            btnWebsite.Click -= btnWebsite_Click;
        }

        void UpdateUI(Event ev)
        {
            // Stops here when the view is gone, so no cached view references from a destroyed
            // layout are touched.
            if (IsViewDestroyed)
                return;

            // An image is loaded only when its path is non-blank; otherwise the view keeps
            // whatever it showed before.
            if (!string.IsNullOrWhiteSpace(ev.LogoLocalPath))
            {
                // The file is downsampled to about 300×300 density-independent pixels before
                // display, which limits bitmap memory; the location picture uses 500×500.
                FFImageLoading.ImageService.Instance.LoadFile(ev.LogoLocalPath)
                    .DownSampleInDip(300, 300)
                    .Into(logoImage);
            }

            if (!string.IsNullOrWhiteSpace(ev.LocationPictureLocalPath))
            {
                FFImageLoading.ImageService.Instance.LoadFile(ev.LocationPictureLocalPath)
                    .DownSampleInDip(500, 500)
                    .Into(locationImage);
            }

            // These texts are assigned even when empty; the email and phone views are hidden below
            // when blank.
            txtLocationTitle.Text = ev.LocationTitle;
            txtLocationAddress.Text = ev.LocationAddress;
            txtEmail.Text = ev.SupportEmail;
            txtPhone.Text = ev.Phone;

            // The description is HTML-decoded before parsing, so entity-encoded markup such as
            // &lt;a&gt; turns into real tags; LinkMovementMethod then makes its links tappable.
            txtDescription.TextFormatted = Html.FromHtml(WebUtility.HtmlDecode(ev.Description));
            txtDescription.MovementMethod = LinkMovementMethod.Instance;

            // Gone removes the view from the layout rather than leaving a blank gap; for example,
            // a Phone of "  " counts as blank and hides txtPhone.
            txtEmail.Visibility = string.IsNullOrWhiteSpace(ev.SupportEmail) ? ViewStates.Gone : ViewStates.Visible;
            txtPhone.Visibility = string.IsNullOrWhiteSpace(ev.Phone) ? ViewStates.Gone : ViewStates.Visible;

            // Each social button is shown only when its handle is non-blank, so the visible
            // buttons are the ones with a value to open.
            btnLinkedin.Visibility = string.IsNullOrWhiteSpace(ev.LinkedIn) ? ViewStates.Gone : ViewStates.Visible;
            btnXing.Visibility = string.IsNullOrWhiteSpace(ev.Xing) ? ViewStates.Gone : ViewStates.Visible;
            btnFacebook.Visibility = string.IsNullOrWhiteSpace(ev.Facebook) ? ViewStates.Gone : ViewStates.Visible;
            btnTwitter.Visibility = string.IsNullOrWhiteSpace(ev.Twitter) ? ViewStates.Gone : ViewStates.Visible;
            btnWebsite.Visibility = string.IsNullOrWhiteSpace(ev.Website) ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// These handlers read ev, which is set only after the load in OnStart; a tap before it
        /// finishes, or after it failed, finds it unset and does nothing.
        /// </summary>
        void btnLinkedin_Click(object sender, EventArgs e)
        {
            SocialHelper.OpenLinkedin(Activity, ev?.LinkedIn, ev?.LinkedInUri);
        }

        void btnXing_Click(object sender, EventArgs e)
        {
            // Unlike the other handlers, no URI field is read for Xing, and null is passed in its
            // place.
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

        void btnWebsite_Click(object sender, EventArgs e)
        {
            SocialHelper.OpenWebsite(Activity, ev?.Website);
        }
    }
}
