/*
 * Lists the presentations whose IDs arrive as an int array in the argument bundle. OnCreate reads
 * the IDs and creates the services and the adapter, OnCreateView attaches that adapter to the
 * list, and OnStart loads the presentations. OnResume and OnPause add and remove the adapter's two
 * event subscriptions in pairs. Tapping an item opens PresentationFragment for its ID. Tapping an
 * item's schedule button opens a confirmation dialog, then schedules or unschedules the
 * presentation and animates that button.
 */
using System.Threading.Tasks;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Conference.Adapters;
using Conference.Helpers;
using Conference.Services;
using Conference.Shared.Model;
using Conference.Shared.Services;
using Conference.Shared.ViewModel;

namespace Conference.Screens.Fragments
{
    public class ProgramFragment : BaseFragment
    {
        private const string PRESENTATIONS = "Presentations";

        /// <summary>
        /// Presentation IDs from the arguments. Null when the fragment has no arguments.
        /// </summary>
        private int[] presentations;
        private RecyclerView programList;
        private PresentationService presentationService;
        private ScheduleService scheduleService;
        private AgendaTimeAdapter agendaTimeAdapter;

        public static ProgramFragment NewInstance(int[] presentations)
        {
            var bundle = new Bundle();
            bundle.PutIntArray(PRESENTATIONS, presentations);

            return new ProgramFragment { Arguments = bundle };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
		   
            presentationService = new PresentationService(ConnectivityHelper);
            scheduleService = new ScheduleService(ConnectivityHelper, new ReminderService(Activity));
            // Created here rather than in OnCreateView, so the same adapter instance is attached
            // again whenever the view is recreated.
            agendaTimeAdapter = new AgendaTimeAdapter();

            if (Arguments != null)
            {
                presentations = Arguments.GetIntArray(PRESENTATIONS);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.ProgramFragment, container, false);

            programList = view.FindViewById<RecyclerView>(Resource.Id.programList);
            var lm = new LinearLayoutManager(Activity);
            programList.SetLayoutManager(lm);
            programList.AddItemDecoration(new SpacesItemDecoration(8));
            programList.SetAdapter(agendaTimeAdapter);

            return view;
        }

        private void agendaAdapter_OnItemClick(Presentation presentation)
        {
            var fragment = PresentationFragment.NewInstance(presentation.PresentationID);
            FragmentActivity?.StartFragment(fragment);
        }

        public override void OnStart()
        {
            base.OnStart();
            // Sets the agenda header and menu on every start, before the data finishes loading.
            FragmentActivity?.SetSelected(GetString(Resource.String.menu_AgendaHeader), MenuType.Agenda);
            // Reloads on every start, so schedule state changed on the detail screen shows here
            // when returning.
            LoadDataAsync().Forget();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Added here and removed in OnPause with the same handlers, keeping one subscription
            // per event.
            agendaTimeAdapter.OnChangeSchedule += adapter_OnChangeSchedule;
            agendaTimeAdapter.OnItemClick += agendaAdapter_OnItemClick;
        }

        public override void OnPause()
        {
            base.OnPause();
            agendaTimeAdapter.OnChangeSchedule -= adapter_OnChangeSchedule;
            agendaTimeAdapter.OnItemClick -= agendaAdapter_OnItemClick;
        }

        private async Task LoadDataAsync()
        {
            ProgressBarActivity?.ShowProgressBar();

            try
            {
                // This local shadows the field. The field, reached through this, is the ID array
                // passed to the service.
                var presentations = await presentationService.GetPresentationsAsync(this.presentations);
                agendaTimeAdapter.Items = presentations;
            }
            catch (System.Exception ex)
            {
                ToastHelper.ShowError(Activity, ex);
                Shared.Services.LogService.Error(this, ex);
            }
            finally
            {
                ProgressBarActivity?.HideProgressBar();
            }
        }

        /// <summary>
        /// The sender is the tapped schedule button. It is passed back to the adapter so that only
        /// this button animates.
        /// </summary>
        private async void adapter_OnChangeSchedule(ImageButton sender, Presentation presentation)
        {
            AlertDialogFragment alert = null;
            var isScheduled = presentation.IsScheduled;
            if (isScheduled)
            {
                alert = AlertDialogFragment.NewInstance(GetRemoveMessage(presentation), GetString(Resource.String.dialog_ok_button), null, true);
            }
            else
            {
                // For a presentation not yet scheduled, the overlap check is awaited before the
                // dialog is built.
                alert = AlertDialogFragment.NewInstance(await GetAddMessageAsync(presentation), GetString(Resource.String.program_AlertDialogAddTitle), null, false);
            }

            // As on the detail screen, a failure is shown and logged, and the button animates
            // only after the schedule call completes.
            alert.OnPositive += async delegate
            {
                try
                {
                    // IsScheduled as read when the dialog opened, so the action is the one the
                    // dialog offered.
                    if (isScheduled)
                    {
                        await scheduleService.UnscheduleAsync(presentation);
                        agendaTimeAdapter.AnimateScheduleButtonToAdd(sender);
                    }
                    else
                    {
                        await scheduleService.ScheduleAsync(presentation);
                        agendaTimeAdapter.AnimateScheduleButtonToRemove(sender);
                    }
                }
                catch (System.Exception ex)
                {
                    ToastHelper.ShowError(Activity, ex);
                    Shared.Services.LogService.Error(this, ex);
                }
            };
            // The dialog is shown under the "dialog" tag on the activity's support fragment
            // manager.
            alert.Show(Activity.SupportFragmentManager, "dialog");
        }

        /// <summary>
        /// Appends the overlap message when the presentation's local start and end times overlap an
        /// existing schedule entry, then formats the result with the title.
        /// </summary>
        private async Task<string> GetAddMessageAsync(Presentation presentation)
        {
            string message = GetString(Resource.String.dialog_add_message);
            var isOverlapping = await scheduleService.IsOverlappingAsync(presentation.StartDateEventLocal, presentation.EndDateEventLocal);

            if (isOverlapping)
                message += " " + GetString(Resource.String.dialog_add_overlapping_message);

            return string.Format(message, presentation.Title);
        }

        private string GetRemoveMessage(Presentation presentation)
        {
            return string.Format(GetString(Resource.String.dialog_remove_message), presentation.Title);
        }
    }
}
