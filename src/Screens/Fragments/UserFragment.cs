/*
 * Shows the signed-in user's profile: picture, contact details, social links, tags and two
 * industry lists, with actions to edit, export data and log out. OnCreate builds the services and
 * OnCreateView binds the views. OnStart loads the user, then that user's delegate record, and, if
 * one exists, the delegate's tags and industries, and UpdateUI then fills the screen. Button
 * handlers are attached in OnResume and detached in OnPause, and the social handlers read the user
 * field that OnStart set. A progress bar covers both the load and the export request.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using Conference.Helpers;
using Conference.Screens.Views;
using Conference.Shared;
using Conference.Shared.Model;
using Conference.Shared.Services;
using Conference.Shared.ViewModel;
using FFImageLoading;
using FFImageLoading.Transformations;
using FFImageLoading.Views;

using Exception = System.Exception;
using Delegate = Conference.Shared.Model.Delegate;

namespace Conference.Screens.Fragments
{
    public class UserFragment : BaseFragment
    {
        /// <summary>
        /// Opacity for social buttons whose link is blank, so they look dimmed while staying
        /// clickable; their handlers ignore such clicks.
        /// </summary>
        private const float alpha = 0.3f;

        private ImageViewAsync pictureImage;
        private TextView txtName;
        private TextView txtCompanyName;
        private TextView txtJobTitle;
        private TextView txtEmail;
        private TextView txtPhone;
        private TextView industriesIamLabel;
        private TextView industriesIamInterestedLabel;
        private ImageButton btnLinkedin;
        private ImageButton btnTwitter;
        private ImageButton btnXing;
        private ImageButton btnFacebook;
        private ImageButton btnWebsite;
        private Button btnExportData;
        private Button btnLogout;
        private Button btnEmptyTag;
        private DelegateTagView userTags;
        private DelegateIndustryView userIndustriesIam;
        private DelegateIndustryView userIndustriesIamInterested;

        private DelegateService delegateService = null;
        private DelegateTagService delegateTagService = null;
        private DelegateIndustryService delegateIndustryService = null;
        private UserService userService = null;

        /// <summary>
        /// Loaded in OnStart and read by UpdateUI and the social click handlers.
        /// </summary>
        private User user;
        /// <summary>
        /// Delegate record linked to the user; when it is null no tags or industries are fetched
        /// and the lists stay empty.
        /// </summary>
        private Delegate del;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Lets Android call OnCreateOptionsMenu so the edit item appears.
            this.HasOptionsMenu = true;

            delegateService = new DelegateService(ConnectivityHelper);
            delegateTagService = new DelegateTagService();
            delegateIndustryService = new DelegateIndustryService();
            userService = new UserService(ConnectivityHelper);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_user, container, false);

            pictureImage = view.FindViewById<ImageViewAsync>(Resource.Id.pictureImage);
            txtName = view.FindViewById<TextView>(Resource.Id.txtName);
            txtCompanyName = view.FindViewById<TextView>(Resource.Id.txtCompanyName);
            txtJobTitle = view.FindViewById<TextView>(Resource.Id.txtJobTitle);
            txtEmail = view.FindViewById<TextView>(Resource.Id.txtEmail);
            txtPhone = view.FindViewById<TextView>(Resource.Id.txtPhone);
            btnLinkedin = view.FindViewById<ImageButton>(Resource.Id.btnLinkedin);
            btnTwitter = view.FindViewById<ImageButton>(Resource.Id.btnTwitter);
            btnXing = view.FindViewById<ImageButton>(Resource.Id.btnXing);
            btnFacebook = view.FindViewById<ImageButton>(Resource.Id.btnFacebook);
            btnWebsite = view.FindViewById<ImageButton>(Resource.Id.btnWebsite);
            userTags = view.FindViewById<DelegateTagView>(Resource.Id.userTags);
            userIndustriesIam = view.FindViewById<DelegateIndustryView>(Resource.Id.userIndustriesIam);
            userIndustriesIamInterested = view.FindViewById<DelegateIndustryView>(Resource.Id.userIndustriesIamInterested);
            btnEmptyTag = view.FindViewById<Button>(Resource.Id.btnEmptyTag);
            btnExportData = view.FindViewById<Button>(Resource.Id.btnExportData);
            btnLogout = view.FindViewById<Button>(Resource.Id.btnLogout);
            industriesIamLabel = view.FindViewById<TextView>(Resource.Id.industriesIamLabel);
            industriesIamInterestedLabel = view.FindViewById<TextView>(Resource.Id.industriesIamInterestedLabel);

            // StateListAnimator exists only from Lollipop (API 21) on; setting it to null removes
            // the default press animation on these three buttons.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                btnEmptyTag.StateListAnimator = null;
                btnExportData.StateListAnimator = null;
                btnLogout.StateListAnimator = null;
            }

            return view;
        }

        /// <summary>
        /// Lifecycle overrides must return void, so the help image call is awaited inside an async
        /// void method.
        /// </summary>
        public override async void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            await CreateHelpImage("Profile");
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Skips inflating the menu when the fragment is not attached to an activity.
            if (!this.IsAdded)
            {
                return;
            }

            base.OnCreateOptionsMenu(menu, inflater);

            inflater.Inflate(Resource.Menu.edit, menu);
        }

        /// <summary>
        /// Runs on every start, so the profile is read again after the user returns from the edit
        /// screen.
        /// </summary>
        public override async void OnStart()
        {
            base.OnStart();

            FragmentActivity?.SetSelected(GetString(Resource.String.menuUser), MenuType.User);

            ProgressBarActivity?.ShowProgressBar();

            try
            {
                // The delegate lookup needs the user's ID, so these two awaits must run in this
                // order.
                user = await userService.UserRepo.GetUserAsync();
                del = await delegateService.GetDelegateByUserIDAsync(user.UserID);

                // Empty lists are the defaults, so UpdateUI can check Count without null checks
                // when no delegate exists.
                var tags = new System.Collections.Generic.List<DelegateTagViewModel>();
                var industriesIam = new System.Collections.Generic.List<DelegateIndustryViewModel>();
                var industriesIamInterested = new System.Collections.Generic.List<DelegateIndustryViewModel>();

                if (del != null)
                {
                    // All three queries are keyed on the delegate ID found above.
                    tags = await delegateTagService.GetDelegateTagsViewModel(del.DelegateID, true);
                    industriesIam = await delegateIndustryService.GetDelegateIndustriesViewModel(del.DelegateID, DelegateIndustryType.Iam, true);
                    industriesIamInterested = await delegateIndustryService.GetDelegateIndustriesViewModel(del.DelegateID, DelegateIndustryType.IamInterestedIn, true);
                }

                // The awaits may outlast the view, so updating destroyed views is skipped; the
                // finally block still hides the progress bar.
                if (IsViewDestroyed)
                {
                    return;
                }

                UpdateUI(user, tags, industriesIam, industriesIamInterested);
            }
            catch (Exception ex)
            {
                // Errors are only logged, not toasted, so a failed load leaves the screen as it
                // was.
                LogService.Error(this, ex);
            }
            finally
            {
                // Runs on success, on failure and on the early return alike.
                ProgressBarActivity?.HideProgressBar();
            }
        }

        public override void OnResume()
        {
            base.OnResume();

            // Each += here is paired with a -= in OnPause, so each button has one handler attached
            // at a time.
            btnLinkedin.Click += btnLinkedin_Click;
            btnXing.Click += btnXing_Click;
            btnFacebook.Click += btnFacebook_Click;
            btnTwitter.Click += btnTwitter_Click;
            btnWebsite.Click += btnWebsite_Click;
            btnExportData.Click += btnExportData_Click;
            btnLogout.Click += btnLogout_Click;
            btnEmptyTag.Click += BtnEmptyTag_Click;
        }

        public override void OnPause()
        {
            base.OnPause();

            btnLinkedin.Click -= btnLinkedin_Click;
            btnXing.Click -= btnXing_Click;
            btnFacebook.Click -= btnFacebook_Click;
            btnTwitter.Click -= btnTwitter_Click;
            btnWebsite.Click -= btnWebsite_Click;
            btnExportData.Click -= btnExportData_Click;
            btnLogout.Click -= btnLogout_Click;
            btnEmptyTag.Click -= BtnEmptyTag_Click;
        }

        private void UpdateUI(User user, System.Collections.Generic.List<DelegateTagViewModel> tags, System.Collections.Generic.List<DelegateIndustryViewModel> industriesIam, System.Collections.Generic.List<DelegateIndustryViewModel> industriesIamInterested)
        {
            // A stored local picture is loaded downsampled to 200 by 200 dip, with the head
            // resource as placeholder; without one, the head resource itself is shown. Both images
            // are cropped to a circle.
            if (!string.IsNullOrWhiteSpace(user.PictureLocalPath))
				ImageService.Instance
                    .LoadFile(user.PictureLocalPath)
					.DownSampleInDip(200, 200)
                    .LoadingPlaceholder("head", FFImageLoading.Work.ImageSource.CompiledResource)
                    .TransformPlaceholders(true)
					.Transform(new CircleTransformation())
					.Into(pictureImage);
			else
				ImageService.Instance
					.LoadCompiledResource("head")
					.Transform(new CircleTransformation())
					.Into(pictureImage);

            // Name
            txtName.Text = user.FullName;

            // Company
            txtCompanyName.Text = user.CompanyName;

            // Job Title
            txtJobTitle.Text = user.JobTitle;

            // Email
            txtEmail.Text = user.Email;

            // Phone
            txtPhone.Text = user.Phone;
            // Only the phone row is hidden when blank; the other text fields are shown even when
            // empty.
            txtPhone.Visibility = string.IsNullOrWhiteSpace(user.Phone) ? ViewStates.Gone : ViewStates.Visible;

            // Socials
            btnLinkedin.Alpha = string.IsNullOrWhiteSpace(user.LinkedIn) ? alpha : 1.0f;
            btnXing.Alpha = string.IsNullOrWhiteSpace(user.Xing) ? alpha : 1.0f;
            btnFacebook.Alpha = string.IsNullOrWhiteSpace(user.Facebook) ? alpha : 1.0f;
            btnTwitter.Alpha = string.IsNullOrWhiteSpace(user.Twitter) ? alpha : 1.0f;
            btnWebsite.Alpha = string.IsNullOrWhiteSpace(user.Website) ? alpha : 1.0f;

            // Tags
            if (tags.Count > 0)
            {
                btnEmptyTag.Visibility = ViewStates.Gone;
                userTags.PopulateTags(tags);
            }
            else
            {
                // The empty-tag button shows only when there are no tags and leads to the edit
                // screen through BtnEmptyTag_Click.
                btnEmptyTag.Visibility = ViewStates.Visible;
            }

            // Industries
            if (industriesIam.Count > 0)
            {
                // Each industry label is shown only when its list is non-empty, and the list view
                // is only populated in that case.
                industriesIamLabel.Visibility = ViewStates.Visible;
                userIndustriesIam.PopulateIndustries(industriesIam);
            }
            else
            {
                industriesIamLabel.Visibility = ViewStates.Gone;
            }

            if (industriesIamInterested.Count > 0)
            {
                industriesIamInterestedLabel.Visibility = ViewStates.Visible;
                userIndustriesIamInterested.PopulateIndustries(industriesIamInterested);
            }
            else
            {
                industriesIamInterestedLabel.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Only the edit item is handled here; any other item goes to the base class.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.menuEdit:
                    HandleEdit();
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        private void HandleEdit()
        {
            // Opens the edit screen; this is also reached from the empty-tag button.
            FragmentActivity?.StartFragment(new UserEditFragment(), null, false);
        }

        /// <summary>
        /// Depends on OnStart having loaded user; a click before loading finishes, or after it
        /// failed, finds it unset and does nothing.
        /// </summary>
        private void btnLinkedin_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(user?.LinkedIn))
            {
                SocialHelper.OpenLinkedin(Activity, user.LinkedIn, user.LinkedInUri);
            }
        }

        private void btnXing_Click(object sender, EventArgs e)
        {
            // Same guard as the LinkedIn handler; Xing is opened from the stored value alone, with
            // no separate URI.
            if (!string.IsNullOrWhiteSpace(user?.Xing))
            {
                SocialHelper.OpenXing(Activity, user.Xing);
            }
        }

        private void btnFacebook_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(user?.Facebook))
            {
                SocialHelper.OpenFacebook(Activity, user.Facebook, user.FacebookUri);
            }
        }

        private void btnTwitter_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(user?.Twitter))
            {
                SocialHelper.OpenTwitter(Activity, user.Twitter, user.TwitterUri);
            }
        }

        private void btnGooglePlus_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(user?.GooglePlus))
            {
                SocialHelper.OpenGooglePlus(Activity, user.GooglePlus);
            }
        }

        private void btnWebsite_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(user?.Website))
            {
                SocialHelper.OpenWebsite(Activity, user.Website);
            }
        }

        private void BtnEmptyTag_Click(object sender, EventArgs e)
        {
            HandleEdit();
        }

        /// <summary>
        /// Fetches the export link from the user service and opens it in a WebFragment. A failure
        /// shows a toast, and the progress bar is hidden either way.
        /// </summary>
        private async void btnExportData_Click(object sender, EventArgs e)
        {
            ProgressBarActivity?.ShowProgressBar();

            try
            {
                var link = await userService.GetExportDataLink();

                FragmentActivity?.StartFragment(WebFragment.NewInstance(link), null, false);
            }
            catch (Exception ex)
            {
                ToastHelper.ShowError(Activity, ex);
            }
            finally
            {
                ProgressBarActivity?.HideProgressBar();
            }
        }

        private void btnLogout_Click(object sender, EventArgs e)
        {
            // Logout is handed to the hosting activity; when UserActivity is null the click does
            // nothing.
            UserActivity?.HandleLogout();
        }
    }
}
