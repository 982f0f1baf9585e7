/*
 * Shows the detail screen for one presentation, whose int ID is passed in the fragment's argument
 * bundle. OnCreate reads that ID and builds the services, OnCreateView finds the views and sets up
 * two recycler lists, and OnStart starts LoadData without awaiting it. OnResume and OnPause attach
 * and detach the click handlers in matching pairs. LoadData fills the presentation, speaker,
 * booked-delegate and note data, which UpdateUI and UpdateNote then copy into the views. The
 * button handlers read the same presentation field, and schedule changes go through a confirmation
 * dialog before the schedule button text is refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Conference.Adapters;
using Conference.Helpers;
using Conference.Services;
using Conference.Shared.Model;
using Conference.Shared.Services;
using Conference.Shared.ViewModel;
using FFImageLoading.Views;
using SQLite.Net.Async;
using Delegate = Conference.Shared.Model.Delegate;

namespace Conference.Screens.Fragments
{
    public class PresentationFragment : BaseFragment
    {
        /// <summary>
        /// Bundle key under which NewInstance stores the presentation ID and OnCreate reads it
        /// back.
        /// </summary>
        private const string PRESENTATION_ID = "PresentationID";

        /// <summary>
        /// Stays 0 when the fragment has no arguments, because OnCreate reads it only when
        /// Arguments is non-null.
        /// </summary>
        private int presentationID;
        
        // Services
        private PresentationService presentationService;
        private ScheduleService scheduleService;
        private DelegateService delegateService;
        private NoteService noteService;

        /// <summary>
        /// Set by LoadData and null until the first load completes, so every handler that reads it
        /// depends on that load having finished.
        /// </summary>
        private Presentation presentation;
        private List<Delegate> speakers;
        /// <summary>
        /// Delegates who booked a seat. LoadData resets it on every load and fills it only for
        /// network opportunities; delegateList displays it.
        /// </summary>
        private List<Delegate> scheduledDelegates;

        // Layout
        private TextView txtTime;
        private TextView txtDate;
        private TextView txtLocation;
        private TextView txtDescription;
        private TextView txtName;
        private TextView txtCompany;
        private TextView txtJobTitle;
        private TextView txtAbout;
        private TextView txtNote;
        private TextView txtSeatsAvailable;
        private LinearLayout descriptionPanel;
        private LinearLayout notePanel;
        private LinearLayout buttonFirstRow;
        private LinearLayout buttonSecondRow;
        private Button btnAddNote;
        private Button btnAddToSchedule;
        private Button btnQuestion;
        private Button btnPoll;
        private Button btnFile;
        private ImageViewAsync pictureImage;
        private ImageButton btnLocation;
        private PresentationSpeakerAdapter speakerAdapter;
        private PresentationSpeakerAdapter delegateAdapter;
        private RecyclerView speakerList;
        private RecyclerView delegateList;
        private View viewSeatsAvailableDivider;
        private RelativeLayout seatsAvailable;


        /// <summary>
        /// The ID is kept in Arguments rather than passed to a constructor, so it stays in the
        /// bundle Android reuses when it recreates the fragment.
        /// </summary>
        public static PresentationFragment NewInstance(int presentationId)
        {
            var bundle = new Bundle();
            bundle.PutInt(PRESENTATION_ID, presentationId);

            return new PresentationFragment { Arguments = bundle };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Highlights the agenda menu straight away. UpdateUI later replaces the title and menu
            // type once the presentation has loaded.
            FragmentActivity?.SetSelected(Resource.String.menuAgenda, MenuType.Agenda);
            presentationService = new PresentationService(ConnectivityHelper);
            delegateService = new DelegateService(ConnectivityHelper);
            noteService = new NoteService(ConnectivityHelper);
            // The schedule service gets a ReminderService bound to the hosting activity.
            scheduleService = new ScheduleService(ConnectivityHelper, new ReminderService(Activity));
            
            if (Arguments != null)
            {
                presentationID = Arguments.GetInt(PRESENTATION_ID);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.PresentationDetails, container, false);

            txtTime = view.FindViewById<TextView>(Resource.Id.txtTime);
            txtDate = view.FindViewById<TextView>(Resource.Id.txtDate);
            txtLocation = view.FindViewById<TextView>(Resource.Id.txtLocation);
            txtDescription = view.FindViewById<TextView>(Resource.Id.txtDescription);
            descriptionPanel = view.FindViewById<LinearLayout>(Resource.Id.descriptionPanel);

            pictureImage = view.FindViewById<ImageViewAsync>(Resource.Id.pictureImage);
            txtName = view.FindViewById<TextView>(Resource.Id.txtName);
            txtCompany = view.FindViewById<TextView>(Resource.Id.txtCompany);
            txtJobTitle = view.FindViewById<TextView>(Resource.Id.txtJobTitle);
            txtAbout = view.FindViewById<TextView>(Resource.Id.txtAbout);

            btnAddToSchedule = view.FindViewById<Button>(Resource.Id.btnAddToSchedule);
            btnAddNote = view.FindViewById<Button>(Resource.Id.btnAddNote);
            btnQuestion = view.FindViewById<Button>(Resource.Id.btnQuestion);
            btnPoll = view.FindViewById<Button>(Resource.Id.btnPoll);
            btnFile = view.FindViewById<Button>(Resource.Id.btnFile);
            buttonFirstRow = view.FindViewById<LinearLayout>(Resource.Id.buttonFirstRow);
            buttonSecondRow = view.FindViewById<LinearLayout>(Resource.Id.buttonSecondRow);

            // Four action buttons get a top icon tinted with the primary colour; btnFile gets none
            // here.
            btnAddToSchedule.SetTopDrawable(Resource.Drawable.ic_schedule_add, Resource.Color.primary);
            btnAddNote.SetTopDrawable(Resource.Drawable.ic_note_add, Resource.Color.primary);
            btnQuestion.SetTopDrawable(Resource.Drawable.ic_question, Resource.Color.primary);
            btnPoll.SetTopDrawable(Resource.Drawable.ic_poll, Resource.Color.primary);

            btnLocation = view.FindViewById<ImageButton>(Resource.Id.btnLocation);
            btnLocation.SetImageDrawable(Resources.GetTintedDrawable(Activity, Resource.Drawable.ic_location, Resource.Color.primary));

            notePanel = view.FindViewById<LinearLayout>(Resource.Id.notePanel);
            txtNote = view.FindViewById<TextView>(Resource.Id.txtNote);
            
            seatsAvailable = view.FindViewById<RelativeLayout>(Resource.Id.seatsAvailable);
            txtSeatsAvailable = view.FindViewById<TextView>(Resource.Id.txtSeatsAvailable);
            viewSeatsAvailableDivider = view.FindViewById<View>(Resource.Id.viewSeatsAvailableDivider);

            // Speakers and booked delegates use separate lists with their own adapter instances.
            // Both adapters share one click handler, which works out which list was tapped.
            speakerList = view.FindViewById<RecyclerView>(Resource.Id.speakerList);
            speakerAdapter = new PresentationSpeakerAdapter();
            var speakerLm = new LinearLayoutManager(Activity);
            speakerList.SetLayoutManager(speakerLm);
            speakerList.SetAdapter(speakerAdapter);

            delegateList = view.FindViewById<RecyclerView>(Resource.Id.delegateList);
            delegateAdapter = new PresentationSpeakerAdapter();
            var delegateLm = new LinearLayoutManager(Activity);
            delegateList.SetLayoutManager(delegateLm);
            delegateList.SetAdapter(delegateAdapter);
            
            return view;
        }

        private void btnLocation_Click(object sender, EventArgs e)
        {
            FragmentActivity?.StartFragment(MapFragment.NewInstance());
        }

        public override void OnStart()
        {
            base.OnStart();
            // Runs on every start, so the presentation and note are fetched again and the views
            // refreshed each time the fragment becomes visible.
            LoadData().Forget();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Each handler added here is removed in OnPause with the same method reference, so
            // every resume and pause cycle leaves one subscription per event.
            btnAddToSchedule.Click += btnAddToSchedule_Click;
            btnAddNote.Click += btnAddNote_Click;
            btnQuestion.Click += btnQuestion_Click;
            btnPoll.Click += btnPoll_Click;
            btnFile.Click += btnFile_Click;
            btnLocation.Click += btnLocation_Click;
            speakerAdapter.OnItemClick += speakerAdapter_OnItemClick;
            delegateAdapter.OnItemClick += speakerAdapter_OnItemClick;
        }

        public override void OnPause()
        {
            base.OnPause();
            btnAddToSchedule.Click -= btnAddToSchedule_Click;
            btnAddNote.Click -= btnAddNote_Click;
            btnQuestion.Click -= btnQuestion_Click;
            btnPoll.Click -= btnPoll_Click;
            btnFile.Click -= btnFile_Click;
            btnLocation.Click -= btnLocation_Click;
            speakerAdapter.OnItemClick -= speakerAdapter_OnItemClick;
            delegateAdapter.OnItemClick -= speakerAdapter_OnItemClick;
        }

        /// <summary>
        /// Each step depends on the one before: the presentation by ID, then its speakers, then the
        /// note keyed by its PresentationID. An exception from any step is logged and shown as a
        /// toast, and the progress bar is hidden in finally either way.
        /// </summary>
        private async Task LoadData()
        {
            ProgressBarActivity?.ShowProgressBar();

            try
            {
                // Cleared before the awaits, so a reload starts from an empty list instead of
                // adding to the delegates from the previous load.
                scheduledDelegates = new List<Delegate>();
                presentation = await presentationService.GetByPresentationIdAsync(presentationID);
                speakers = await presentationService.GetSpeakersAsync(presentation);
                var note = await noteService.NoteRepo.FindByTypeAsync(presentation.PresentationID, NoteType.Presentation);
                
                // For network opportunities a fresh copy comes from the server. Only its capacity
                // and booking list are copied onto the locally loaded presentation.
                if(presentation.IsNetworkOpportunity)
                {
                    var freshPresentation = await presentationService.GetFromServer(presentationID);
                    presentation.Capacity = freshPresentation.Capacity;
                    presentation.ScheduledDelegates = freshPresentation.ScheduledDelegates;

                    if(presentation.ScheduledDelegates != null)
                    foreach (var delegateSchedule in presentation.ScheduledDelegates)
                    {
                        // Booked delegates are fetched one at a time, in the order of the booking
                        // list, and added in that order.
                        var del = await delegateService.GetDelegateAsync(delegateSchedule.DelegateID, false);
                        scheduledDelegates.Add(del);
                    }
                }

                // The visit is logged before the view check, so it is recorded even when the view
                // has already gone.
                LogVisit(ModuleType.Presentation, RecordType.Presentation, presentation.PresentationID);
                // The awaits above can finish after the view is destroyed. Returning here stops
                // writes to views that are no longer shown.
                if (IsViewDestroyed)
                    return;

                UpdateUI();
                UpdateNote(note);
            }
            catch (Exception ex)
            {
                Shared.Services.LogService.Error(this, ex);
                ToastHelper.ShowError(Activity, ex);
            }
            finally
            {
                ProgressBarActivity?.HideProgressBar();
            }
        }

        /// <summary>
        /// Visibility follows the presentation type. A network opportunity shows the seats row and
        /// keeps one button row. A break empties both lists and hides both button rows and the file
        /// button. Any other presentation keeps both rows.
        /// </summary>
        private void UpdateUI()
        {
            if(presentation.IsNetworkOpportunity)
            {
                // For example, a Capacity of 20 with 5 booked delegates reads "15 out of 20". A
                // Capacity of 0 or less shows 0 as the available count.
                txtSeatsAvailable.Text = $"{((presentation.Capacity > 0) ? presentation.Capacity - presentation.ScheduledDelegates?.Count() : 0).ToString()} out of {presentation.Capacity.ToString()}";
                seatsAvailable.Visibility = ViewStates.Visible;
                viewSeatsAvailableDivider.Visibility = ViewStates.Visible;
                FragmentActivity?.SetSelected(presentation.Title, MenuType.NetworkOpportunity);
            }
            else
            {
                seatsAvailable.Visibility = ViewStates.Gone;
                viewSeatsAvailableDivider.Visibility = ViewStates.Gone;
                FragmentActivity?.SetSelected(presentation.Title, MenuType.Agenda);
            }

            txtTime.Text = presentation.TimeFormatted;
            txtDate.Text = presentation.StartDateEventLocal.ToShortDateString();
            txtLocation.Text = presentation.LocationTitle;
            txtDescription.Text = presentation.Description;
            descriptionPanel.Visibility = string.IsNullOrWhiteSpace(presentation.Description) ? ViewStates.Gone : ViewStates.Visible;
            // Shown only when an attached file URL exists, though the break branch below hides it
            // again.
            btnFile.Visibility = string.IsNullOrWhiteSpace(presentation.AttachedFileUrl) ? ViewStates.Gone : ViewStates.Visible;
            
            // A break shows neither speakers nor booked delegates and offers none of the action
            // buttons.
            if(presentation.IsBreak)
            {
                speakerAdapter.Items = new List<Delegate>();
                delegateAdapter.Items = new List<Delegate>();
                buttonFirstRow.Visibility = ViewStates.Gone;
                buttonSecondRow.Visibility = ViewStates.Gone;
                btnFile.Visibility = ViewStates.Gone;
            }
            else 
            {
                if (presentation.IsNetworkOpportunity)
                {
                    // Network opportunities keep only the first button row.
                    buttonSecondRow.Visibility = ViewStates.Gone;
                }

                speakerAdapter.Items = speakers;
                delegateAdapter.Items = scheduledDelegates;
            }

            // Runs last, so the schedule button text matches presentation.IsScheduled after the
            // load.
            UpdateScheduleButton();
        }

        /// <summary>
        /// A null note means no note is saved: the panel is hidden and the button reads as add.
        /// Otherwise the content is shown and the button reads as edit.
        /// </summary>
        private void UpdateNote(Note note)
        {
            if (note == null)
            {
                notePanel.Visibility = ViewStates.Gone;
                txtNote.Visibility = ViewStates.Gone;
                btnAddNote.Text = GetString(Resource.String.details_add_note_button);
            }
            else
            {
                notePanel.Visibility = ViewStates.Visible;
                txtNote.Visibility = ViewStates.Visible;
                txtNote.Text = note.Content;
                btnAddNote.Text = GetString(Resource.String.details_edit_note_button);
            }

        }

        private void btnQuestion_Click(object sender, EventArgs e)
        {
            // Same target as btnPoll_Click, but with 0 instead of 1 as the last argument.
            FragmentActivity?.StartFragment(PollAndFeedbackTabsFragment.NewInstance(presentation.PresentationID, presentation.Title, presentation.IsPanel, 0));
        }

        private void btnPoll_Click(object sender, EventArgs e)
        {
            FragmentActivity?.StartFragment(PollAndFeedbackTabsFragment.NewInstance(presentation.PresentationID, presentation.Title, presentation.IsPanel, 1));
        }

        private void btnFile_Click(object sender, EventArgs e)
        {
            // Opens the attached file URL in a web fragment. The button is visible only when that
            // URL is non-blank.
            FragmentActivity?.StartFragment(WebFragment.NewInstance(presentation.AttachedFileUrl));
        }

        private void btnAddNote_Click(object sender, EventArgs e)
        {
            FragmentActivity?.StartFragment(NoteFragment.NewInstance(presentation.PresentationID, NoteType.Presentation, presentation.Title));
        }

        /// <summary>
        /// The dialog text depends on whether the presentation is already scheduled and whether it
        /// is a network opportunity. For a regular presentation that is not scheduled, the overlap
        /// check is awaited before the dialog opens. For network opportunities the dialog only
        /// shows a message, and no positive handler is attached here.
        /// </summary>
        private async void btnAddToSchedule_Click(object sender, EventArgs e)
        {
            AlertDialogFragment alert = null;
            var isScheduled = presentation.IsScheduled;
            if (isScheduled)
            {
                if(presentation.IsNetworkOpportunity)
                {
                    alert = AlertDialogFragment.NewInstance(GetString(Resource.String.remove_network_dialog_message));
                }
                else
                {
                    alert = AlertDialogFragment.NewInstance(GetRemoveMessage(presentation), GetString(Resource.String.dialog_ok_button), null, true);
                }
            }
            else
            {
                if(presentation.IsNetworkOpportunity)
                {
                    alert = AlertDialogFragment.NewInstance(GetString(Resource.String.add_network_dialog_message));
                }
                else
                {
                    alert = AlertDialogFragment.NewInstance(await GetAddMessageAsync(presentation), GetString(Resource.String.program_AlertDialogAddTitle), null, false);
                }
            }

            if (!presentation.IsNetworkOpportunity)
            {
                alert.OnPositive += async delegate
                {
                    try
                    {
                        // IsScheduled as read when the dialog opened, so the action is the one the
                        // dialog offered.
                        if (isScheduled)
                        {
                            await scheduleService.UnscheduleAsync(presentation);
                        }
                        else
                        {
                            await scheduleService.ScheduleAsync(presentation);
                        }

                        // Runs only if the schedule call succeeds. On failure the error is logged
                        // and shown, and the button text stays as it was.
                        UpdateScheduleButton();
                    }
                    catch (Exception ex)
                    {
                        Shared.Services.LogService.Error(this, ex);
                        ToastHelper.ShowError(Activity, ex);
                    }
                };
            }
            alert.Show(Activity.SupportFragmentManager, "dialog");
        }

        /// <summary>
        /// The sender is the tapped row view. If it is a direct child of delegateList, the delegate
        /// list and its adapter are used; otherwise the speaker list is used. For example, tapping
        /// the third row of the delegate list gives position 2 and opens delegateAdapter.Items[2].
        /// </summary>
        private void speakerAdapter_OnItemClick(object sender, EventArgs e)
        {
            var isDelegate = delegateList.IndexOfChild((View)sender) >= 0;
            var index = (isDelegate ? delegateList : speakerList).GetChildAdapterPosition((View)sender);
            var speaker = (isDelegate ? delegateAdapter : speakerAdapter).Items[index];
            FragmentActivity?.StartFragment(PersonDetailFragment.NewInstance(speaker.DelegateID));
        }

        /// <summary>
        /// Starts from the base add message and appends the overlap message when the presentation's
        /// local start and end times overlap an existing schedule entry. The combined string is
        /// then formatted with the title.
        /// </summary>
        private async Task<string> GetAddMessageAsync(Presentation pres)
        {
            string message = GetString(Resource.String.dialog_add_message);
            var isOverlapping = await scheduleService.IsOverlappingAsync(pres.StartDateEventLocal, pres.EndDateEventLocal);

            if (isOverlapping)
                message += " " + GetString(Resource.String.dialog_add_overlapping_message);

            return String.Format(message, presentation.Title);
        }

        private string GetRemoveMessage(Presentation pres)
        {
            return String.Format(GetString(Resource.String.dialog_remove_message), pres.Title);
        }

        /// <summary>
        /// Also called from the dialog callback after an await, when the view may already be
        /// destroyed, hence the guard.
        /// </summary>
        private void UpdateScheduleButton()
        {
            if (IsViewDestroyed)
                return;

            if (presentation.IsScheduled)
            {
                btnAddToSchedule.Text = presentation.IsNetworkOpportunity ? GetString(Resource.String.details_network_remove_from_schedule_button) : GetString(Resource.String.details_remove_from_schedule_button);
            }
            else
            {
                btnAddToSchedule.Text = presentation.IsNetworkOpportunity ? GetString(Resource.String.details_network_add_to_schedule_button) : GetString(Resource.String.details_add_to_schedule_button);
            }
        }
    }
}
