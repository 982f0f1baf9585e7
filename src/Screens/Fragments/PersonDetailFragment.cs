/*
 * Shows one delegate's profile, picked by the id in the fragment arguments. Each start runs
 * LoadDataAsync, which fetches the delegate, their tags, the user's note on them and their map
 * position. UpdateUI and UpdateNote then fill the views from the results. Click handlers are
 * attached in OnResume and detached in OnPause; they read person, so they depend on a completed
 * load. For delegates marked as leads, an options menu offers copying the person into the device
 * contacts or removing the lead.
 */
using System;
using Android.Views;
using Android.OS;
using Android.Widget;
using Android.Provider;
using FFImageLoading.Views;
using System.Threading.Tasks;
using FFImageLoading;
using FFImageLoading.Transformations;
using Conference.Helpers;
using Conference.Screens.Views;
using Conference.Shared.Services;
using System.Collections.Generic;
using Conference.Shared.Model;
using Conference.Shared.ViewModel;
using Shared = Conference.Shared.Model;
using Conference.Shared;
using Android.Content;

namespace Conference.Screens.Fragments
{
    public class PersonDetailFragment : BaseFragment
    {
        private const string DELEGATE_ID = "DelegateID";
        private const float alpha = 0.3f;
        /// <summary>
        /// Null until LoadDataAsync succeeds; the menu and every click handler read it.
        /// </summary>
        Shared.Model.Delegate person;
        List<DelegateTagViewModel> tags;
        /// <summary>
        /// Null when no position is known; in that case the localize button is hidden.
        /// </summary>
        PositionViewModel position;
        NoteService noteService;
        DelegateService delegateService;
        DelegateTagService delegateTagService;        

        private int delegateID;

        private ImageViewAsync pictureImage;
        private TextView txtName;
        private TextView txtCompanyName;
        private TextView txtJobTitle;
        private TextView txtEmail;
        private TextView txtPhone;
        private TextView txtTagsTitle;
        private TextView txtAboutMe;
        private TextView txtNote;
        private ImageButton btnLinkedin;
        private ImageButton btnXing;        
        private ImageButton btnTwitter;
        private ImageButton btnFacebook;
        private ImageButton btnWebsite;
        
        private LinearLayout viewNote;
        private DelegateTagView userTags;
        private Button btnAddNote;
        private Button btnWriteMe;
        private Button btnLocalize;

        public static PersonDetailFragment NewInstance(int delegateId)
        {
            var bundle = new Bundle();
            bundle.PutInt(DELEGATE_ID, delegateId);
            return new PersonDetailFragment { Arguments = bundle };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            HasOptionsMenu = true;

            delegateService = new DelegateService(this.ConnectivityHelper);
            delegateTagService = new DelegateTagService();
            noteService = new NoteService(this.ConnectivityHelper);

            if (Arguments != null)
            {
                // GetInt without a default returns 0 when the key is missing.
                this.delegateID = Arguments.GetInt(DELEGATE_ID);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_person_detail, container, false);

            pictureImage = view.FindViewById<ImageViewAsync>(Resource.Id.pictureImage);
            txtName = view.FindViewById<TextView>(Resource.Id.txtName);
            txtCompanyName = view.FindViewById<TextView>(Resource.Id.txtCompanyName);
            txtJobTitle = view.FindViewById<TextView>(Resource.Id.txtJobTitle);
            txtEmail = view.FindViewById<TextView>(Resource.Id.txtEmail);
            txtPhone = view.FindViewById<TextView>(Resource.Id.txtPhone);
            btnLinkedin = view.FindViewById<ImageButton>(Resource.Id.btnLinkedin);
            btnXing = view.FindViewById<ImageButton>(Resource.Id.btnXing);
            btnTwitter = view.FindViewById<ImageButton>(Resource.Id.btnTwitter);
            btnFacebook = view.FindViewById<ImageButton>(Resource.Id.btnFacebook);
            btnWebsite = view.FindViewById<ImageButton>(Resource.Id.btnWebsite);
            txtTagsTitle = view.FindViewById<TextView>(Resource.Id.txtTagsTitle);
            userTags = view.FindViewById<DelegateTagView>(Resource.Id.userTags);
            btnWriteMe = view.FindViewById<Button>(Resource.Id.btnWriteMe);
            btnLocalize = view.FindViewById<Button>(Resource.Id.btnLocalize);
            btnAddNote = view.FindViewById<Button>(Resource.Id.btnAddNote);
            txtAboutMe = view.FindViewById<TextView>(Resource.Id.txtAboutMe);
            txtNote = view.FindViewById<TextView>(Resource.Id.txtNote);
            viewNote = view.FindViewById<LinearLayout>(Resource.Id.viewNote);

            return view;
        }

        /// <summary>
        /// On first creation person is usually still null, so no menu appears; UpdateUI invalidates
        /// the menu for leads so this runs again with person set.
        /// </summary>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            if (!IsAdded)
                return;

            base.OnCreateOptionsMenu(menu, inflater);
            if (person != null && person.IsLead)
            {
                inflater.Inflate(Resource.Menu.toolbar_person, menu);
                var item = menu.FindItem(Resource.Id.mAdd);
                // The add item's star icon is tinted white.
                item.SetIcon(Resources.GetTintedDrawable(this.Activity, Resource.Drawable.star, Android.Resource.Color.White));
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.mAdd:
                    this.HandleCreateContact();
                    return true;
                case Resource.Id.mFav:
                    // Not awaited; HandleRemoveLead catches its own errors and reports them with a
                    // toast.
                    this.HandleRemoveLead().Forget();
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        private async Task HandleRemoveLead()
        {
            this.ProgressBarActivity?.ShowProgressBar();
            try
            {
                // On success the screen is left with a back press; the finally block hides the
                // progress bar either way.
                await this.delegateService.RemoveLeadAsync(person.UserID);
                this.Activity?.OnBackPressed();
            }
            catch (Exception ex)
            {
                ToastHelper.ShowError(this.Activity, ex);
            }
            finally { this.ProgressBarActivity?.HideProgressBar(); }
        }

        /// <summary>
        /// Opens the system contact editor, prefilled from person through ContactsContract insert
        /// extras. Any exception is ignored, for example when no app handles the intent, and the
        /// tap then does nothing.
        /// </summary>
        private void HandleCreateContact()
        {
            try
            {
                var contactIntent = new Intent(Intent.ActionInsert);
                contactIntent.SetType(ContactsContract.Contacts.ContentType);
                contactIntent.PutExtra(ContactsContract.Intents.Insert.Name, this.person.FullName);
                contactIntent.PutExtra(ContactsContract.Intents.Insert.Company, this.person.CompanyName);
                contactIntent.PutExtra(ContactsContract.Intents.Insert.JobTitle, this.person.JobTitle);
                contactIntent.PutExtra(ContactsContract.Intents.Insert.Phone, this.person.Phone);
                contactIntent.PutExtra(ContactsContract.Intents.Insert.Email, this.person.Email);
                this.Activity?.StartActivity(contactIntent);
            }
            catch {}
        }

        private void btnWriteMe_Click(object sender, EventArgs e)
        {
            // Active users get an in-app message screen; inactive ones get an email dialog
            // instead.
            if (this.person.IsActive)
            {
                var fragmentNew = MessageNewFragment.NewInstance(this.person.UserID);
                FragmentActivity?.StartFragment(fragmentNew);
            }
            else
            {
                EmailFragment.NewInstance(this.person.UserID).Show(this.Activity.SupportFragmentManager, "email");
            }
        }

        private void btnLocalize_Click(object sender, EventArgs e)
        {
            // The button is hidden when position is null, so this normally runs with a known
            // position.
            FragmentActivity?.StartFragment(MapFragment.NewInstance(this.person.UserID, this.person.FullName, position));
        }

        private void btnAddNote_Click(object sender, EventArgs e)
        {
            // The note is keyed by DelegateID and NoteType.Delegate, the same pair LoadDataAsync
            // uses to look it up.
            FragmentActivity?.StartFragment(NoteFragment.NewInstance(this.person.DelegateID, NoteType.Delegate, this.person.FullName));
        }

        public override void OnStart()
        {
            base.OnStart();
            FragmentActivity?.SetSelected(Resource.String.menu_people, MenuType.Delegate);
            // Runs on every start, so the profile and note are fetched again each time the
            // fragment starts.
            this.LoadDataAsync().Forget();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Every handler attached here is removed in OnPause, so none is attached twice across
            // pause and resume cycles.
            btnWriteMe.Click += this.btnWriteMe_Click;
            btnLocalize.Click += this.btnLocalize_Click;
            btnAddNote.Click += this.btnAddNote_Click;

            btnLinkedin.Click += this.btnLinkedin_Click;
            btnXing.Click += this.btnXing_Click;
            btnFacebook.Click += this.btnFacebook_Click;
            btnTwitter.Click += this.btnTwitter_Click;
            btnWebsite.Click += this.btnWebsite_Click;
            txtEmail.Click += this.txtEmail_Click;
        }

        public override void OnPause()
        {
            base.OnPause();
            btnWriteMe.Click -= this.btnWriteMe_Click;
            btnLocalize.Click -= this.btnLocalize_Click;
            btnAddNote.Click -= this.btnAddNote_Click;

            btnLinkedin.Click -= this.btnLinkedin_Click;
            btnXing.Click -= this.btnXing_Click;
            btnFacebook.Click -= this.btnFacebook_Click;
            btnTwitter.Click -= this.btnTwitter_Click;
            btnWebsite.Click -= this.btnWebsite_Click;
            txtEmail.Click -= this.txtEmail_Click;
        }

        private async Task LoadDataAsync()
        {
            this.ProgressBarActivity?.ShowProgressBar();
            try
            {
                this.person = await this.delegateService.GetDelegateAsync(this.delegateID, true);
                // A missing delegate is logged and the user is sent to the people tabs instead.
                if (this.person == null)
                {
                    LogService.Error(this, "person is null");
                    this.FragmentActivity.StartFragment(new PersonTabsFragment());
                    return;
                }

                // Tags and the note are looked up by DelegateID, while the position and the
                // screens opened from here use UserID.
                this.tags = await this.delegateTagService.GetDelegateTagsViewModel(this.person.DelegateID, true);
                var note = await this.noteService.NoteRepo.FindByTypeAsync(this.person.DelegateID, NoteType.Delegate);
                this.position = await this.delegateService.GetDelegatePositionAsync(this.person.UserID);

                // If the view was destroyed during the awaits, nothing is updated; the progress
                // bar is still hidden in finally.
                if (this.IsViewDestroyed)
                {
                    return;
                }
                if(this.btnLocalize != null)
                {
                    // Localize is offered only when a position was found.
                    this.btnLocalize.Visibility = this.position == null ? ViewStates.Gone : ViewStates.Visible;
                }
                else
                {
                    LogService.Error(this, "btnLocalize is null");
                }

                // The visit is logged only after a successful load, before the views are filled.
                this.LogVisit(ModuleType.Delegate, RecordType.Delegate, this.person.DelegateID);

                // UpdateUI reads the tags stored above, and UpdateNote takes the note fetched in
                // this call.
                this.UpdateUI();
                this.UpdateNote(note);
            }
            catch (Exception ex)
            {
                LogService.Error(this, ex);
                ToastHelper.ShowError(this.Activity, ex);
            }
            finally
            {
                this.ProgressBarActivity?.HideProgressBar();
            }
        }

        private void UpdateUI()
        {
            FragmentActivity?.SetSelected(person.FullName, MenuType.Delegate);

            // Each social button is shown only when its field has non-blank text.
            btnLinkedin.Visibility = string.IsNullOrWhiteSpace(person.LinkedIn) ? ViewStates.Gone : ViewStates.Visible;
            btnXing.Visibility = string.IsNullOrWhiteSpace(person.Xing) ? ViewStates.Gone : ViewStates.Visible;
            btnFacebook.Visibility = string.IsNullOrWhiteSpace(person.Facebook) ? ViewStates.Gone : ViewStates.Visible;
            btnTwitter.Visibility = string.IsNullOrWhiteSpace(person.Twitter) ? ViewStates.Gone : ViewStates.Visible;
            btnWebsite.Visibility = string.IsNullOrWhiteSpace(person.Website) ? ViewStates.Gone : ViewStates.Visible;
            
            // The label tells whether tapping will write in the app or by email, matching the
            // branch in btnWriteMe_Click.
            if (person.IsActive)
                btnWriteMe.Text = GetString(Resource.String.Action_Write_to);
            else
                btnWriteMe.Text = GetString(Resource.String.Action_Write_to_noactive);

            // A person cannot write to or take notes on their own profile, so both buttons are
            // hidden.
            if(this.person.IsCurrentUser)
            {
                this.btnWriteMe.Visibility = ViewStates.Gone;
                this.btnAddNote.Visibility = ViewStates.Gone;
            }
            else
            {
                this.btnWriteMe.Visibility = ViewStates.Visible;
                this.btnAddNote.Visibility = ViewStates.Visible;
            }

            // A local picture is downsampled to 200 by 200 dip and cropped to a circle, with the
            // "head" resource as the circular placeholder. Without a picture, "head" is shown
            // cropped the same way.
            if (!string.IsNullOrWhiteSpace(this.person.PictureLocalPath))
            {
                ImageService.Instance.LoadFile(this.person.PictureLocalPath)
                    .DownSampleInDip(200, 200)
                    .LoadingPlaceholder("head", FFImageLoading.Work.ImageSource.CompiledResource)
                    .TransformPlaceholders(true)
                    .Transform(new CircleTransformation())
                    .Into(this.pictureImage);
            }
            else
            {
                ImageService.Instance.LoadCompiledResource("head")
                    .Transform(new CircleTransformation())
                    .Into(this.pictureImage);
            }

            // Rebuilds the options menu now that person is set, so the lead menu appears.
            if (this.person.IsLead)
                this.Activity?.SupportInvalidateOptionsMenu();
            txtName.Text = this.person.FullName;
            txtCompanyName.Text = this.person.CompanyName;
            txtJobTitle.Text = this.person.JobTitle;
            txtAboutMe.Text = this.person.About;
            txtEmail.Text = this.person.Email;
            txtPhone.Text = this.person.Phone;
            txtEmail.Visibility = string.IsNullOrWhiteSpace(this.person.Email) ? ViewStates.Gone : ViewStates.Visible;
            txtPhone.Visibility = string.IsNullOrWhiteSpace(this.person.Phone) ? ViewStates.Gone : ViewStates.Visible;

            // The tags section and its title are hidden together when there are no tags.
            if (this.tags != null && this.tags.Count > 0)
            {
                userTags.Visibility = txtTagsTitle.Visibility = ViewStates.Visible;
                userTags.PopulateTags(this.tags, false);
            }
            else
            {
                userTags.Visibility = txtTagsTitle.Visibility = ViewStates.Gone;
            }
        }        

        private void UpdateNote(Note note)
        {
            // With a note, its text is shown and the button offers to modify it; without one, the
            // note area is hidden and the button offers to add one.
            if(note != null)
            {
                this.viewNote.Visibility = ViewStates.Visible;
                this.txtNote.Text = note.Content;
                this.btnAddNote.Text = this.GetString(Resource.String.Action_Modify_note);
            }
            else
            {
                this.viewNote.Visibility = ViewStates.Gone;
                this.btnAddNote.Text = this.GetString(Resource.String.Action_Add_note);
            }
        }

        private void txtEmail_Click(object sender, EventArgs e)
        {
            // The social handlers pass the raw fields to SocialHelper; Xing is the only one passed
            // null as its second link.
            SocialHelper.SendEmail(this.Activity, this.person.Email);
        }

        private void btnLinkedin_Click(object sender, EventArgs e)
        {
            SocialHelper.OpenLinkedin(this.Activity, this.person.LinkedIn, this.person.LinkedInUri);
        }

        private void btnXing_Click(object sender, EventArgs e)
        {
            SocialHelper.OpenXing(this.Activity, this.person.Xing, null);
        }

        private void btnFacebook_Click(object sender, EventArgs e)
        {
            SocialHelper.OpenFacebook(this.Activity, this.person.Facebook, person.FacebookUri);
        }

        private void btnTwitter_Click(object sender, EventArgs e)
        {
            SocialHelper.OpenTwitter(this.Activity, this.person.Twitter, person.TwitterUri);
        }

        private void btnWebsite_Click(object sender, EventArgs e)
        {
            SocialHelper.OpenWebsite(this.Activity, this.person.Website);
        }
    }
}
