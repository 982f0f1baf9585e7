/*
 * Shows one sponsor's details in an Android fragment. The sponsor ID travels through the fragment
 * arguments and is read in OnCreate. On each start, LoadDataAsync fetches the sponsor and the
 * user's note for it, then UpdateUI and UpdateNote fill the views that OnCreateView looked up.
 * Click handlers are attached in OnResume and removed in OnPause, so they are active only while
 * the fragment is resumed. Handlers that read the shared sponsor field guard against null, because
 * that field stays null until the first load finishes.
 */
using System;

using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using Conference.Helpers;
using FFImageLoading;
using Conference.Shared.Model;
using Conference.Shared.Services;
using System.Threading.Tasks;
using System.Net;
using Android.Content;

namespace Conference.Screens.Fragments
{
	public class SponsorFragment : BaseFragment
	{
		/// <summary>
		/// Bundle key written by NewInstance and read back by OnCreate; both sides must use this
		/// same constant.
		/// </summary>
		const string SPONSOR_ID = "SponsorID";
		/// <summary>
		/// Stays 0 when Arguments is missing or lacks the key; it is passed unchanged to
		/// GetSponsorAsync.
		/// </summary>
		int sponsorID;

		/// <summary>
		/// Null until LoadDataAsync completes, then replaced by a fresh fetch on every OnStart.
		/// </summary>
		Sponsor sponsor;
		SponsorService sponsorService;
		NoteService noteService;

		TextView txtTitle;
		TextView txtDescription;
		TextView txtNote;
		TextView txtMobile;
		Button btnAddNote;

		FFImageLoading.Views.ImageViewAsync imageLogo;
		LinearLayout badgeList;

		ImageButton btnLinkedin;
		ImageButton btnXing;
		ImageButton btnFacebook;
		ImageButton btnTwitter;
		ImageButton btnWebsite;
        LinearLayout sponsorDocuments;

        /// <summary>
        /// Five fixed slots. UpdateUI shows one per document and the handlers read indexes 0 to 4,
        /// so a sixth or later document gets no button.
        /// </summary>
        ImageButton btnSponsorDocument1;
        ImageButton btnSponsorDocument2;
        ImageButton btnSponsorDocument3;
        ImageButton btnSponsorDocument4;
        ImageButton btnSponsorDocument5;

        /// <summary>
        /// The ID is put in Arguments rather than passed to a constructor, so Android can recreate
        /// the fragment with the same bundle after a configuration change or process death.
        /// </summary>
        public static SponsorFragment NewInstance(int sponsorId)
		{
			Bundle bundle = new Bundle();
			bundle.PutInt(SPONSOR_ID, sponsorId);

			return new SponsorFragment { Arguments = bundle };
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Both services are built from the base class's ConnectivityHelper and live as long as
			// this fragment instance.
			sponsorService = new SponsorService(ConnectivityHelper);
			noteService = new NoteService(ConnectivityHelper);

			// Arguments is null when the fragment is created without NewInstance; sponsorID then
			// keeps its default of 0.
			if (Arguments != null)
				sponsorID = Arguments.GetInt(SPONSOR_ID, 0);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// attachToRoot is false because the fragment manager adds the returned view to the
			// container itself.
			var view = inflater.Inflate(Resource.Layout.Fragment_Sponsor, container, false);

			txtTitle = view.FindViewById<TextView>(Resource.Id.txtTitle);
			txtDescription = view.FindViewById<TextView>(Resource.Id.txtDescription);
			imageLogo = view.FindViewById<FFImageLoading.Views.ImageViewAsync>(Resource.Id.imageLogo);
			badgeList = view.FindViewById<LinearLayout>(Resource.Id.badgeList);
			txtMobile = view.FindViewById<TextView>(Resource.Id.txtMobile);
			txtNote = view.FindViewById<TextView>(Resource.Id.txtNote);
			btnAddNote = view.FindViewById<Button>(Resource.Id.btnAddNote);

			txtDescription.MovementMethod = new ScrollingMovementMethod();
			txtNote.MovementMethod = new ScrollingMovementMethod();

			btnLinkedin = view.FindViewById<ImageButton>(Resource.Id.btnLinkedIn);
			btnXing = view.FindViewById<ImageButton>(Resource.Id.btnXing);
			btnFacebook = view.FindViewById<ImageButton>(Resource.Id.btnFacebook);
			btnTwitter = view.FindViewById<ImageButton>(Resource.Id.btnTwitter);
			btnWebsite = view.FindViewById<ImageButton>(Resource.Id.btnWebsite);
            sponsorDocuments = view.FindViewById<LinearLayout>(Resource.Id.sponsorDocuments);

            btnSponsorDocument1 = view.FindViewById<ImageButton>(Resource.Id.btnSponsorDocument1);
            btnSponsorDocument2 = view.FindViewById<ImageButton>(Resource.Id.btnSponsorDocument2);
            btnSponsorDocument3 = view.FindViewById<ImageButton>(Resource.Id.btnSponsorDocument3);
            btnSponsorDocument4 = view.FindViewById<ImageButton>(Resource.Id.btnSponsorDocument4);
            btnSponsorDocument5 = view.FindViewById<ImageButton>(Resource.Id.btnSponsorDocument5);

            return view;
		}

		/// <summary>
		/// The sender is txtMobile, whose text UpdateUI set to sponsor.Mobile, so the number
		/// dialled is exactly the text shown.
		/// </summary>
		private void txtMobile_Click(object sender, EventArgs e)
		{
			var textView = (TextView)sender;
			SocialHelper.MakeCall(Activity, textView.Text);
		}

		public override void OnStart()
		{
			base.OnStart();

			// Forget drops the task without awaiting it, so OnStart returns at once. LoadDataAsync
			// handles its own exceptions. Because this runs on every start, coming back to the
			// fragment refetches both the sponsor and the note.
			LoadDataAsync().Forget();
		}

		public override void OnResume()
		{
			base.OnResume();

			// Each handler added here is removed in OnPause. Adding without removing would stack
			// one more subscription on every resume, so each click would run its handler several
			// times.
			txtMobile.Click += txtMobile_Click;
			btnAddNote.Click += btnAddNote_Click;

			btnLinkedin.Click += btnLinkedin_Click;
			btnXing.Click += btnXing_Click;
			btnFacebook.Click += btnFacebook_Click;
			btnTwitter.Click += btnTwitter_Click;
			btnWebsite.Click += btnWebsite_Click;

            btnSponsorDocument1.Click += btnSponsorDocument1_Click;
            btnSponsorDocument2.Click += btnSponsorDocument2_Click;
            btnSponsorDocument3.Click += btnSponsorDocument3_Click;
            btnSponsorDocument4.Click += btnSponsorDocument4_Click;
            btnSponsorDocument5.Click += btnSponsorDocument5_Click;
        }

		public override void OnPause()
		{
			base.OnPause();

			txtMobile.Click -= txtMobile_Click;
			btnAddNote.Click -= btnAddNote_Click;

			btnLinkedin.Click -= btnLinkedin_Click;
			btnXing.Click -= btnXing_Click;
			btnFacebook.Click -= btnFacebook_Click;
			btnTwitter.Click -= btnTwitter_Click;
			btnWebsite.Click -= btnWebsite_Click;

            btnSponsorDocument1.Click -= btnSponsorDocument1_Click;
            btnSponsorDocument2.Click -= btnSponsorDocument2_Click;
            btnSponsorDocument3.Click -= btnSponsorDocument3_Click;
            btnSponsorDocument4.Click -= btnSponsorDocument4_Click;
            btnSponsorDocument5.Click -= btnSponsorDocument5_Click;
        }

        private void btnSponsorDocument1_Click(object sender, EventArgs e)
        {
            // The ?? 0 turns a sponsor that has not loaded yet into a count of zero, so early
            // clicks do nothing. The other document handlers follow the same pattern: button N
            // needs at least N documents and opens entry N-1.
            if ((sponsor?.SponsorDocuments.Count ?? 0) == 0)
            {
                return;
            }

            // The document URL is a fixed base address followed by the document's FilePath, opened
            // through SocialHelper.OpenWebsite.
            SocialHelper.OpenWebsite(Activity, "https://api.files.example/" + sponsor.SponsorDocuments[0].FilePath);
        }

        private void btnSponsorDocument2_Click(object sender, EventArgs e)
        {
            if ((sponsor?.SponsorDocuments.Count ?? 0) < 2)
            {
                return;
            }

            SocialHelper.OpenWebsite(Activity, "https://api.files.example/" + sponsor.SponsorDocuments[1].FilePath);
        }

        private void btnSponsorDocument3_Click(object sender, EventArgs e)
        {
            if ((sponsor?.SponsorDocuments.Count ?? 0) < 3)
            {
                return;
            }

            SocialHelper.OpenWebsite(Activity, "https://api.files.example/" + sponsor.SponsorDocuments[2].FilePath);
        }

        private void btnSponsorDocument4_Click(object sender, EventArgs e)
        {
            if ((sponsor?.SponsorDocuments.Count ?? 0) < 4)
            {
                return;
            }

            SocialHelper.OpenWebsite(Activity, "https://api.files.example/" + sponsor.SponsorDocuments[3].FilePath);
        }

        private void btnSponsorDocument5_Click(object sender, EventArgs e)
        {
            if ((sponsor?.SponsorDocuments.Count ?? 0) < 5)
            {
                return;
            }

            SocialHelper.OpenWebsite(Activity, "https://api.files.example/" + sponsor.SponsorDocuments[4].FilePath);
        }

        private void btnAddNote_Click(object sender, EventArgs e)
        {
            // The note is keyed by sponsor ID plus NoteType.Sponsor, matching the lookup in
            // LoadDataAsync; before the sponsor has loaded there is nothing to key it by.
            if (sponsor != null)
                FragmentActivity?.StartFragment(NoteFragment.NewInstance(sponsor.SponsorID, NoteType.Sponsor, sponsor.Title));
        }

        private async Task LoadDataAsync()
        {
            // The null-conditional call skips the progress bar when ProgressBarActivity is null.
            // The finally block hides it on every exit path, including the early return and any
            // exception.
            ProgressBarActivity?.ShowProgressBar();
            try
            {
                sponsor = await sponsorService.GetSponsorAsync(sponsorID);
                // The visit is logged as soon as the sponsor arrives and before the note lookup,
                // so it is recorded even if a later step fails.
                LogVisit(ModuleType.Sponsor, RecordType.Sponsor, sponsor.SponsorID);

                // The note is looked up by the loaded sponsor's own ID together with
                // NoteType.Sponsor, the same key btnAddNote_Click passes on.
                var note = await noteService.NoteRepo.FindByTypeAsync(sponsor.SponsorID, NoteType.Sponsor);

                // Both awaits can finish after the user has left and the view is destroyed.
                // Writing to the view fields then would touch views that are no longer shown, so
                // the method stops before any UI update.
                if (IsViewDestroyed)
                {
                    return;
                }

                UpdateUI();
                UpdateNote(note);
            }
            catch (Exception ex)
            {
                // Any failure in fetching, logging or updating is logged and shown as an error
                // toast instead of propagating, since the caller never awaits this task.
                LogService.Error(this, ex);
                ToastHelper.ShowError(Activity, ex);
            }
            finally
            {
                ProgressBarActivity?.HideProgressBar();
            }
        }

        void UpdateUI()
        {
            // Media partners pass MenuType.Media to SetSelected and all other sponsors pass
            // MenuType.Sponsor; both pass the sponsor title.
            if (sponsor.IsMediaPartner)
            {
                FragmentActivity?.SetSelected(sponsor.Title, MenuType.Media);
            }
            else
            {
                FragmentActivity?.SetSelected(sponsor.Title, MenuType.Sponsor);
            }

            if (!string.IsNullOrWhiteSpace(sponsor.LogoLocalPath))
            {
                // The logo is read from a local file path and downsampled to 300 by 300 dip. With
                // no path, the image view is left as it was.
                ImageService.Instance.LoadFile(sponsor.LogoLocalPath)
                    .DownSampleInDip(300, 300)
                    .Into(imageLogo);
            }

            // The badges are cleared first because UpdateUI runs after every load; without this,
            // each restart would append another copy of every badge. Session badges are added
            // first, then category badges.
            badgeList.RemoveAllViews();

            if (sponsor.Sessions != null)
            {
                foreach (var session in sponsor.Sessions)
                {
                    var sessionView = BadgeHelper.Create(Activity, session.Title, session.Color);
                    badgeList.AddView(sessionView);
                }
            }

            if (sponsor.SponsorCategories != null)
            {
                foreach (var category in sponsor.SponsorCategories)
                {
                    var categoryView = BadgeHelper.Create(Activity, category.Title, category.Color);
                    badgeList.AddView(categoryView);
                }
            }

            // All five buttons are hidden first, then the first Count buttons are shown with an
            // icon for their file type. For example, with 2 documents, buttons 1 and 2 show and
            // buttons 3 to 5 stay gone. A null list hides the whole row, while an empty list shows
            // the row with no buttons.
            if(sponsor.SponsorDocuments != null)
            {
                sponsorDocuments.Visibility = ViewStates.Visible;
                btnSponsorDocument1.Visibility = ViewStates.Gone;
                btnSponsorDocument2.Visibility = ViewStates.Gone;
                btnSponsorDocument3.Visibility = ViewStates.Gone;
                btnSponsorDocument4.Visibility = ViewStates.Gone;
                btnSponsorDocument5.Visibility = ViewStates.Gone;

                if (sponsor.SponsorDocuments.Count > 0)
                {
                    btnSponsorDocument1.Visibility = ViewStates.Visible;
                    btnSponsorDocument1.SetImageResource(GetImageResource(sponsor.SponsorDocuments[0].FileType));
                }

                if (sponsor.SponsorDocuments.Count > 1)
                {
                    btnSponsorDocument2.Visibility = ViewStates.Visible;
                    btnSponsorDocument2.SetImageResource(GetImageResource(sponsor.SponsorDocuments[1].FileType));
                }

                if (sponsor.SponsorDocuments.Count > 2)
                {
                    btnSponsorDocument3.Visibility = ViewStates.Visible;
                    btnSponsorDocument3.SetImageResource(GetImageResource(sponsor.SponsorDocuments[2].FileType));
                }

                if (sponsor.SponsorDocuments.Count > 3)
                {
                    btnSponsorDocument4.Visibility = ViewStates.Visible;
                    btnSponsorDocument4.SetImageResource(GetImageResource(sponsor.SponsorDocuments[3].FileType));
                }

                if (sponsor.SponsorDocuments.Count > 4)
                {
                    btnSponsorDocument5.Visibility = ViewStates.Visible;
                    btnSponsorDocument5.SetImageResource(GetImageResource(sponsor.SponsorDocuments[4].FileType));
                }
            }
            else
            {
                sponsorDocuments.Visibility = ViewStates.Gone;
            }

            txtTitle.Text = sponsor.Title;
			// The description is HTML-decoded and then parsed, so "&lt;b&gt;Hi&lt;/b&gt;" becomes
			// "<b>Hi</b>" and renders as bold "Hi".
			txtDescription.TextFormatted = Html.FromHtml(WebUtility.HtmlDecode(sponsor.Description));
			// LinkMovementMethod makes links in the parsed HTML tappable. It replaces the
			// scrolling movement method set in OnCreateView.
			txtDescription.MovementMethod = Android.Text.Method.LinkMovementMethod.Instance;

			txtMobile.Text = sponsor.Mobile;
			// A value that is empty or only whitespace hides its matching view. Description is
			// tested on its raw value, before any decoding.
			txtMobile.Visibility = string.IsNullOrWhiteSpace(sponsor.Mobile) ? ViewStates.Gone : ViewStates.Visible;
			txtDescription.Visibility = string.IsNullOrWhiteSpace(sponsor.Description) ? ViewStates.Gone : ViewStates.Visible;

			btnLinkedin.Visibility = string.IsNullOrWhiteSpace(sponsor.LinkedIn) ? ViewStates.Gone : ViewStates.Visible;
			btnXing.Visibility = string.IsNullOrWhiteSpace(sponsor.Xing) ? ViewStates.Gone : ViewStates.Visible;
			btnFacebook.Visibility = string.IsNullOrWhiteSpace(sponsor.Facebook) ? ViewStates.Gone : ViewStates.Visible;
			btnTwitter.Visibility = string.IsNullOrWhiteSpace(sponsor.Twitter) ? ViewStates.Gone : ViewStates.Visible;
			btnWebsite.Visibility = string.IsNullOrWhiteSpace(sponsor.Website) ? ViewStates.Gone : ViewStates.Visible;

			// The phone number sits 10 dp below the social buttons when at least one of them is
			// visible. When all five are hidden, the top margin is zero so no empty gap is left;
			// this follows the same five visibility checks made above.
			var param = txtMobile.LayoutParameters as ViewGroup.MarginLayoutParams;

			if (string.IsNullOrWhiteSpace(sponsor.LinkedIn)
				&& string.IsNullOrWhiteSpace(sponsor.Xing)
				&& string.IsNullOrWhiteSpace(sponsor.Facebook)
				&& string.IsNullOrWhiteSpace(sponsor.Twitter)
				&& string.IsNullOrWhiteSpace(sponsor.Website))
			{
				param.TopMargin = 0;
			}
			else
			{
				param.TopMargin = DimensionHelper.DpToPx(10);
			}
		}

        /// <summary>
        /// Maps a document FileType string to a drawable. The string switch is exact and
        /// case-sensitive, so "PDF" or "jpg" fall through to the generic icon.
        /// </summary>
        private int GetImageResource(string fileType)
        {
            switch (fileType)
            {
                case "doc":
                    return Resource.Drawable.icon_document_word;
                case "jpeg":
                    return Resource.Drawable.icon_jpg;
                case "pdf":
                    return Resource.Drawable.icon_pdf;
                case "png":
                    return Resource.Drawable.icon_png;
                case "ppt":
                    return Resource.Drawable.icon_powerpoint;
                case "xlsx":
                    return Resource.Drawable.icon_excel;
                default:
                    return Resource.Drawable.icon_common;
            }
        }

		/// <summary>
		/// A null note means none has been saved for this sponsor: the note text is hidden and the
		/// button uses the add label. Otherwise the content is shown and the button uses the edit
		/// label.
		/// </summary>
		void UpdateNote(Note note)
		{
			if (note != null)
			{
				txtNote.Visibility = ViewStates.Visible;
				txtNote.Text = note.Content;
				btnAddNote.Text = GetString(Resource.String.edit_note_button);
			}
			else
			{
				txtNote.Visibility = ViewStates.Gone;
				btnAddNote.Text = GetString(Resource.String.add_note_button);
			}
		}

		void btnLinkedin_Click(object sender, EventArgs e)
		{
			// Before the first load finishes, the null-conditional reads pass null for both the
			// handle and the URI.
			SocialHelper.OpenLinkedin(Activity, sponsor?.LinkedIn, sponsor?.LinkedInUri);
		}

		void btnXing_Click(object sender, EventArgs e)
		{
			// Only the Xing handle is read from the sponsor; the URI argument is always null here.
			SocialHelper.OpenXing(Activity, sponsor?.Xing, null);
		}

		void btnFacebook_Click(object sender, EventArgs e)
		{
			SocialHelper.OpenFacebook(Activity, sponsor?.Facebook, sponsor?.FacebookUri);
		}

		void btnTwitter_Click(object sender, EventArgs e)
		{
			SocialHelper.OpenTwitter(Activity, sponsor?.Twitter, sponsor?.TwitterUri);
		}

		void btnWebsite_Click(object sender, EventArgs e)
		{
			// Only the website string is passed, with no separate URI value.
			SocialHelper.OpenWebsite(Activity, sponsor?.Website);
		}
	}
}
