/*
 * Lets the user create, edit or delete a meeting with one person. The form holds a person picked
 * from an autocomplete list, a date, start and end times, a location, a note and a reminder. The
 * fragment arguments choose the mode: an existing schedule ID, a schedule serialized into a
 * message, or an optional day and time range for a new meeting. OnCreate reads those arguments,
 * OnStart loads the data and fills the form, and OnResume and OnPause attach and detach the input
 * handlers. The save action validates the form, builds a Schedule with UTC Unix times and hands it
 * to the schedule service; the delete action removes it. Both then return to the schedule tabs.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;
using Conference.Adapters;
using Conference.Helpers;
using Conference.Services;
using Conference.Shared.Helpers;
using Conference.Shared.Infrastructure;
using Conference.Shared.Model;
using Conference.Shared.Services;
using Conference.Shared.ViewModel;
using Newtonsoft.Json;
using Delegate = Conference.Shared.Model.Delegate;
using JsonConvert = Newtonsoft.Json.JsonConvert;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Conference.Screens.Fragments
{
    public class MeetingFragment : BaseFragment
    {
        /// <summary>
        /// Keys into a Bundle. DELEGATE_ID and REMINDER are written to saved instance state, and
        /// the rest are fragment arguments.
        /// </summary>
        private const string DELEGATE_ID = "DelegateID";
        private const string REMINDER = "Reminder";
        private const string DATE_FROM = "DateFrom";
        private const string DATE_TO = "DateTo";
        private const string SELECTED_DAY = "SelectedDay";
        private const string DATA_MESSAGE = "DataMessage";

        public const string SCHEDULE_ID = "ScheduleID";
        /// <summary>
        /// Used as the end time when no end argument is given, and to push the other bound when the
        /// picked times cross.
        /// </summary>
        private const int defaultMeetingLengthInMinutes = 30;

        /// <summary>
        /// IANA zone of the event. It is empty until GetTimezoneAsync loads and caches it during
        /// LoadDataAsync.
        /// </summary>
        private string timezone;
        /// <summary>
        /// Raw Unix arguments, where 0 means not supplied. They are separate from DateFrom and
        /// DateTo, which hold the working event-local times.
        /// </summary>
        private long dateFrom;
        private long dateTo;

        /// <summary>
        /// Working start and end that the pickers adjust and show. HandleSave reads the text fields
        /// through GetStartDate and GetEndDate instead of these fields.
        /// </summary>
        private DateTime DateFrom;
        private DateTime DateTo;
        /// <summary>
        /// Passed to the presentations query and back to the schedule tabs when leaving.
        /// </summary>
        private int selectedDay;
        /// <summary>
        /// 0 means a new meeting. Any other value edits that schedule and shows the delete menu
        /// item.
        /// </summary>
        private int scheduleID;
        /// <summary>
        /// Null until loaded, restored or picked. A set value is one of reminderAdapter.Values.
        /// </summary>
        private int? reminder;

        /// <summary>
        /// Null when no message was given or its JSON could not be deserialized.
        /// </summary>
        private Schedule scheduleFromMessage;

        private AutoCompleteTextView acPerson;
        private EditText etDate;
        private EditText etStartTime;
        private EditText etEndTime;
        private EditText etLocation;
        private EditText etNote;
        private Spinner spReminder;
        private TextView txtDate;
        private TextView txtDuration;

        private EventService eventService;
        private DelegateService delegateService;
        private PresentationService presentationService;
        private ScheduleService scheduleService;

        /// <summary>
        /// Must be non-null to pass IsValid. It is set by an autocomplete click, or by matching an
        /// ID against the loaded people in LoadDataAsync.
        /// </summary>
        private Delegate selectedPerson;
        private ReminderAdapter reminderAdapter;
        /// <summary>
        /// Delegate ID from saved state or from the message. LoadDataAsync resolves it to
        /// selectedPerson.
        /// </summary>
        private int delegateID;

        /// <summary>
        /// Stores the raw message Data string; OnCreate deserializes it.
        /// </summary>
        public static MeetingFragment NewInstance(MessageViewModel message)
        {
            var args = new Bundle();
            args.PutString(DATA_MESSAGE, message.Data);
            return new MeetingFragment() { Arguments = args };
        }

        /// <summary>
        /// Writes only the non-null values, so the 0 defaults read in OnCreate mark the missing
        /// ones.
        /// </summary>
        public static MeetingFragment NewInstance(int? scheduleId = null, int? selectedDay = null, long? dateFrom = null, long? dateTo = null)
        {
            var args = new Bundle();
            if (scheduleId != null)
                args.PutInt(SCHEDULE_ID, scheduleId.Value);
            if (selectedDay != null)
                args.PutInt(SELECTED_DAY, selectedDay.Value);
            if (dateFrom != null)
                args.PutLong(DATE_FROM, dateFrom.Value);
            if (dateTo != null)
                args.PutLong(DATE_TO, dateTo.Value);
            return new MeetingFragment() { Arguments = args };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            HasOptionsMenu = true;

            eventService = new EventService(ConnectivityHelper);
            delegateService = new DelegateService(ConnectivityHelper);
            presentationService = new PresentationService(ConnectivityHelper);
            // The schedule service also gets a reminder service bound to the hosting activity.
            scheduleService = new ScheduleService(ConnectivityHelper, new ReminderService(Activity));

            if (Arguments != null)
            {
                var messageData = Arguments.GetString(DATA_MESSAGE, null);
                if (messageData != null)
                {
                    // Errors are swallowed. A malformed payload leaves scheduleFromMessage null,
                    // and because a message instance carries no schedule ID, LoadDataAsync then
                    // treats it as a new meeting.
                    try
                    {
                        scheduleFromMessage = JsonConvert.DeserializeObject<Schedule>(messageData);
                    }
                    catch
                    {
                    }
                }
                // A missing key yields 0, which LoadDataAsync reads as not supplied.
                dateFrom = Arguments.GetLong(DATE_FROM, 0);
                dateTo = Arguments.GetLong(DATE_TO, 0);
                selectedDay = Arguments.GetInt(SELECTED_DAY, 0);
                scheduleID = Arguments.GetInt(SCHEDULE_ID, 0);
            }

            LogVisit(ModuleType.Meeting);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Views are kept in fields, and their event handlers are attached later in OnResume.
            var view = inflater.Inflate(Resource.Layout.FragmentMeeting, container, false);
            acPerson = view.FindViewById<AutoCompleteTextView>(Resource.Id.autocomplete);
            acPerson.SetLeftDrawable(Resource.Drawable.ic_person_black, Resource.Color.Link);

            etDate = view.FindViewById<EditText>(Resource.Id.etDate);
            etStartTime = view.FindViewById<EditText>(Resource.Id.etStartTime);
            etEndTime = view.FindViewById<EditText>(Resource.Id.etEndTime);
            etLocation = view.FindViewById<EditText>(Resource.Id.etLocation);
            etLocation.SetLeftDrawable(Resource.Drawable.ic_location_black, Resource.Color.DarkGrayText);
            etNote = view.FindViewById<EditText>(Resource.Id.etNote);
            etNote.SetLeftDrawable(Resource.Drawable.ic_note, Resource.Color.DarkGrayText);

            var imgLocation = view.FindViewById<ImageView>(Resource.Id.imgLocation);
            imgLocation.SetImageDrawable(Resources.GetTintedDrawable(Activity, Resource.Drawable.ic_place_black, Resource.Color.DarkGrayText));
            var imgDate = view.FindViewById<ImageView>(Resource.Id.imgDate);
            imgDate.SetImageDrawable(Resources.GetTintedDrawable(Activity, Resource.Drawable.ic_calendar, Resource.Color.Link));
            
            txtDate = view.FindViewById<TextView>(Resource.Id.txtDate);
            txtDuration = view.FindViewById<TextView>(Resource.Id.txtDuration);

            spReminder = view.FindViewById<Spinner>(Resource.Id.spReminder);

            // The adapter's Values list maps a spinner position to a reminder value, in the order
            // of Schedule.Reminders.
            reminderAdapter = new ReminderAdapter(Schedule.Reminders);
            spReminder.Adapter = reminderAdapter;

            // Not focusable, so a tap raises Click and opens a picker instead of starting text
            // entry.
            etDate.Focusable = false;
            etStartTime.Focusable = false;
            etEndTime.Focusable = false;

            return view;
        }

        private void spReminder_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // Converts the chosen position into its reminder value.
            reminder = reminderAdapter.Values[e.Position];
        }

        private void etDate_Click(object sender, EventArgs e)
        {
            DatePickerFragment dateFragment = null;
            // The picker starts at the date already in etDate, converted from the event zone to a
            // UTC Unix time, or at its own default if that text does not parse.
            var date = GetDate();
            if (date != null)
                dateFragment = DatePickerFragment.NewInstance(TimeZoneHelper.ConvertToUTC(date.Value, timezone).FromDateTimeToUnixTime(true), timezone);
            else
                dateFragment = DatePickerFragment.NewInstance();
            dateFragment.Show(Activity.SupportFragmentManager, "datepicker");
            // Every click creates a new picker, and each picker gets its own subscription.
            dateFragment.OnDatePicked += dateFragment_OnDatePicked;
        }

        private void dateFragment_OnDatePicked(DateTime date)
        {
            // Moves both bounds to the picked day and keeps their times of day. If DateFrom was
            // 09:30, it becomes 09:30 on the new day.
            DateFrom = date.Add(DateFrom.TimeOfDay);
            DateTo = date.Add(DateTo.TimeOfDay);

            // etDate is the text that GetDate later parses for validation and saving.
            etDate.Text = date.ToShortDateFormat();
            txtDate.Text = DateHelper.DateFormatted(date, timezone);
        }

        /// <summary>
        /// Returns the cached zone. Otherwise it loads the event info once and caches its IANA
        /// zone.
        /// </summary>
        private async Task<string> GetTimezoneAsync()
        {
            if (!string.IsNullOrWhiteSpace(timezone))
                return timezone;
            var eventInfo = await eventService.EventRepo.GetEventAsync();
            timezone = eventInfo.TimeZoneIANA;
            return timezone;
        }

        private void etStartTime_Click(object sender, EventArgs e)
        {
            TimePickerFragment timeFragment = null;
            // The picker starts from the date and start-time text fields, not from DateFrom.
            var date = GetStartDate();
            if (date != null)
                timeFragment = TimePickerFragment.NewInstance(date.Value.FromDateTimeToUnixTime(true));
            else
                timeFragment = TimePickerFragment.NewInstance();
            timeFragment.Show(Activity.SupportFragmentManager, "timepicker");
            timeFragment.OnTimePicked += startTimeFragment_OnTimePicked;
        }

        private void startTimeFragment_OnTimePicked(int hour, int minute)
        {
            // Rebuilds the start on DateFrom's calendar day using the picked hour and minute.
            DateFrom = DateFrom.Date.AddHours(hour).AddMinutes(minute);
            // If the start now passes the end, the end becomes the start plus 30 minutes. For
            // example, a start of 11:00 against an end of 10:30 gives an end of 11:30.
            if (DateFrom > DateTo)
            {
                DateTo = DateFrom.AddMinutes(defaultMeetingLengthInMinutes);
                etEndTime.Text = DateTo.ToShortTimeFormat();
            }
            etStartTime.Text = DateFrom.ToShortTimeFormat();
            txtDuration.Text = DateHelper.Duration(DateFrom, DateTo);
        }

        private void etEndTime_Click(object sender, EventArgs e)
        {
            TimePickerFragment timeFragment = null;
            var date = GetEndDate();
            if (date != null)
                timeFragment = TimePickerFragment.NewInstance(date.Value.FromDateTimeToUnixTime(true));
            else
                timeFragment = TimePickerFragment.NewInstance();
            timeFragment.Show(Activity.SupportFragmentManager, "timepicker");
            timeFragment.OnTimePicked += endTimeFragment_OnTimePicked;
        }

        private void endTimeFragment_OnTimePicked(int hour, int minute)
        {
            // This mirrors the start handler. An end of 09:00 against a start of 09:30 moves the
            // start to 08:30.
            DateTo = DateTo.Date.AddHours(hour).AddMinutes(minute);
            if (DateFrom > DateTo)
            {
                DateFrom = DateTo.AddMinutes(-defaultMeetingLengthInMinutes);
                etStartTime.Text = DateFrom.ToShortTimeFormat();
            }
            etEndTime.Text = DateTo.ToShortTimeFormat();
            txtDuration.Text = DateHelper.Duration(DateFrom, DateTo);
        }

        private void acPerson_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var personAdapter = acPerson.Adapter as PersonAutocompleteAdapter;
            // Matches is indexed by the clicked position. LoadDataAsync sets this adapter.
            selectedPerson = personAdapter.Matches[e.Position];
        }
        
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            if (savedInstanceState != null)
            {
                delegateID = savedInstanceState.GetInt(DELEGATE_ID, 0);
                // GetInt defaults to 0, so when no reminder was saved this sets reminder to 0
                // rather than leaving it null.
                reminder = savedInstanceState.GetInt(REMINDER, 0);
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            // Only values that are set get saved. The person is stored by ID and resolved again
            // once people load.
            if (selectedPerson != null)
                outState.PutInt(DELEGATE_ID, selectedPerson.DelegateID);
            if (reminder != null)
                outState.PutInt(REMINDER, reminder.Value);
        }

        public override void OnStart()
        {
            base.OnStart();

            FragmentActivity?.SetSelected(Resource.String.meeting, MenuType.ScheduleMeeting);

            // The load is not awaited and runs each time the fragment starts. Because it fills
            // only empty fields, a repeated run keeps the text already shown.
            LoadDataAsync().Forget();
        }

        public override void OnResume()
        {
            base.OnResume();
            // Handlers are attached only while the fragment is resumed and removed in OnPause, so
            // a repeated resume does not add them twice.
            etDate.Click += etDate_Click;
            etStartTime.Click += etStartTime_Click;
            etEndTime.Click += etEndTime_Click;
            acPerson.ItemClick += acPerson_ItemClick;
            spReminder.ItemSelected += spReminder_ItemSelected;
        }

        public override void OnPause()
        {
            base.OnPause();
            etDate.Click -= etDate_Click;
            etStartTime.Click -= etStartTime_Click;
            etEndTime.Click -= etEndTime_Click;
            acPerson.ItemClick -= acPerson_ItemClick;
            spReminder.ItemSelected -= spReminder_ItemSelected;
        }

        private async Task LoadDataAsync()
        {
            ProgressBarActivity?.ShowProgressBar();

            // The zone must be known before message times are converted and before the date label
            // is formatted.
            timezone = await GetTimezoneAsync();

            string personName = string.Empty;
            string location = string.Empty;
            string note = string.Empty;

            // People feed the autocomplete and the ID matching. The presentations for selectedDay
            // supply a default start time.
            var people = await delegateService.GetPeopleAsync();
            var presentations = await presentationService.GetPresentationsAsync(selectedDay, false);

            // There are three modes, checked in order: an existing schedule by ID, a schedule from
            // a message, and a new meeting from the arguments or defaults.
            if (scheduleID != 0)
            {
                var schedule = await scheduleService.ScheduleRepo.FindAsync(scheduleID);
                // A schedule that is missing or has no event-local times shows an error, hides the
                // progress bar and leaves the screen.
                if (schedule?.DateFromEventLocal != null && schedule?.DateToEventLocal != null)
                {
                    DateFrom = schedule.DateFromEventLocal.Value;
                    DateTo = schedule.DateToEventLocal.Value;
                    location = schedule.Location;
                    note = schedule.Note;
                    reminder = schedule.Reminder;
                    if (schedule.DelegateID != null)
                    {
                        selectedPerson = people.FirstOrDefault(x => x.DelegateID == schedule.DelegateID.Value);
                        if (selectedPerson != null)
                            personName = selectedPerson.FullName;
                    }
                }
                else
                {
                    ToastHelper.ShowError(Activity, GetString(Resource.String.error_load_schedules));
                    ProgressBarActivity?.HideProgressBar();
                    Activity?.OnBackPressed();
                    return;
                }
            }
            else if (scheduleFromMessage != null)
            {
                // A message fixes the person, so the autocomplete is disabled. Its UTC Unix times
                // are converted into the event zone.
                acPerson.Enabled = false;
                if (scheduleFromMessage.DateFromUnix != null)
                    DateFrom = TimeZoneHelper.ConvertToTimeZone(scheduleFromMessage.DateFromUnix.Value, timezone);
                if (scheduleFromMessage.DateToUnix != null)
                    DateTo = TimeZoneHelper.ConvertToTimeZone(scheduleFromMessage.DateToUnix.Value, timezone);
                if (scheduleFromMessage.DelegateID != null)
                    delegateID = scheduleFromMessage.DelegateID.Value;
                location = scheduleFromMessage.Location;
            }
            else
            {
                // The start for a new meeting comes from the DATE_FROM argument, else the first
                // presentation of the day, else 08:00 today. The end comes from DATE_TO, else the
                // start plus 30 minutes. For example, with no arguments and a first presentation
                // at 09:00, the meeting runs 09:00 to 09:30.
                var firstPresentation = presentations.FirstOrDefault();

                if (dateFrom == 0)
                {
                    if (firstPresentation != null)
                        DateFrom = firstPresentation.StartDateEventLocal;
                    else
                        DateFrom = DateTime.Now.Date.AddHours(8);
                }
                else
                {
                    DateFrom = dateFrom.FromUnixToDateTime(true);
                }

                if (dateTo == 0)
                {
                    DateTo = DateFrom.AddMinutes(defaultMeetingLengthInMinutes);
                }
                else
                {
                    DateTo = dateTo.FromUnixToDateTime(true);
                }
            }

            // Covers the delegate ID from the message or from restored state. The name is written
            // straight into acPerson.
            if (delegateID != 0)
            {
                selectedPerson = people.FirstOrDefault(x => x.DelegateID == delegateID);
                if (selectedPerson != null)
                    acPerson.Text = selectedPerson.FullName;
            }

            // Awaits have run by now. The method stops before touching views if the view is
            // already gone.
            if (IsViewDestroyed)
                return;

            var personAutoComplete = new PersonAutocompleteAdapter(people);
            acPerson.Adapter = personAutoComplete;

            // Rebuilds the menu so the delete item's visibility matches scheduleID.
            Activity?.SupportInvalidateOptionsMenu();

            // Only empty fields are filled, so text the user typed or Android restored survives a
            // later run.
            if (string.IsNullOrWhiteSpace(acPerson.Text))
                acPerson.Text = personName;
            if (string.IsNullOrWhiteSpace(etLocation.Text))
                etLocation.Text = location;
            if (string.IsNullOrWhiteSpace(etNote.Text))
                etNote.Text = note;
            if (string.IsNullOrWhiteSpace(etDate.Text))
                etDate.Text = DateFrom.ToShortDateFormat();
            if (string.IsNullOrWhiteSpace(etStartTime.Text))
                etStartTime.Text = DateFrom.ToShortTimeFormat();
            if (string.IsNullOrWhiteSpace(etEndTime.Text))
                etEndTime.Text = DateTo.ToShortTimeFormat();

            if (string.IsNullOrWhiteSpace(txtDate.Text))
                txtDate.Text = DateHelper.DateFormatted(DateFrom, timezone);
            if (string.IsNullOrWhiteSpace(txtDuration.Text))
                txtDuration.Text = DateHelper.Duration(DateFrom, DateTo);

            // Selects the saved reminder's position in the adapter. A null or unknown value
            // selects the first entry.
            int reminderPosition = 0;
            if (reminder != null)
            {
                reminderPosition = reminderAdapter.Values.IndexOf(reminder.Value);
                if (reminderPosition < 0)
                    reminderPosition = 0;
            }
            spReminder.SetSelection(reminderPosition, false);

            ProgressBarActivity?.HideProgressBar();
        }
        
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Skips building the menu when the fragment is not attached.
            if (!IsAdded)
                return;

            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.menu_schedule, menu);
            // A new meeting has nothing to delete yet.
            if (scheduleID == 0)
                menu.FindItem(Resource.Id.action_delete).SetVisible(false);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.action_save:
                    // The save runs asynchronously and is not awaited.
                    HandleSave().Forget();
                    return true;
                case Resource.Id.action_delete:
                    HandleDelete();
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        private async Task HandleSave()
        {
            // IsValid ensures that the date and time text parses, so GetStartDate and GetEndDate
            // return values below.
            if (!IsValid())
                return;
            
            ProgressBarActivity?.ShowProgressBar();

            // An edit loads the stored schedule, and fields not assigned below keep their stored
            // values.
            Schedule schedule = null;
            if (scheduleID == 0)
                schedule = new Schedule();
            else
            {
                schedule = await scheduleService.ScheduleRepo.FindAsync(scheduleID);
            }

            var dateStart = GetStartDate().Value;
            var dateEnd = GetEndDate().Value;

            schedule.TimeZoneIANA = timezone;
            // Times come from the text fields, interpreted in the event zone, converted to UTC and
            // then to Unix time.
            schedule.DateFromUnix = TimeZoneHelper.ConvertToUTC(dateStart, timezone).FromDateTimeToUnixTime(true);
            schedule.DateToUnix = TimeZoneHelper.ConvertToUTC(dateEnd, timezone).FromDateTimeToUnixTime(true);
            schedule.Location = etLocation.Text;
            schedule.Note = etNote.Text;
            // selectedPerson is non-null here because IsValid checked it.
            schedule.DelegateID = selectedPerson.DelegateID;
            schedule.Reminder = reminder;
            // Copied from the message. It is null when the meeting did not come from one.
            schedule.SourceScheduleID = scheduleFromMessage?.SourceScheduleID;

            // The check receives the schedule's event-local range and its ID. On overlap, a dialog
            // asks the user, and only its positive button saves.
            var isOverlapping = await scheduleService.IsOverlappingAsync(schedule.DateFromEventLocal.Value,
                schedule.DateToEventLocal.Value, schedule.ID);
            if (isOverlapping)
            {
                ProgressBarActivity?.HideProgressBar();
                var dialog = AlertDialogFragment.NewInstance(GetString(Resource.String.alert_event_overlapping_title), GetString(Resource.String.alert_event_overlapping_description), null, false);
                dialog.OnPositive += async () => await SaveMeetingAsync(schedule);
                dialog.Show(Activity.SupportFragmentManager, "dialog");
            }
            else
            {
                await SaveMeetingAsync(schedule);
            }
        }

        private async Task SaveMeetingAsync(Schedule schedule)
        {
            // Shown again because the overlap path hid the progress bar before opening the dialog.
            ProgressBarActivity?.ShowProgressBar();

            try
            {
                // On success the screen returns to the schedule tabs. An out-of-range date gets
                // its own message, other errors are logged and shown, and the progress bar is
                // hidden in every case.
                await scheduleService.SaveAsync(schedule, true);
                StartScheduleFragment();
            }
            catch (DateOutOfRangeException)
            {
                ToastHelper.ShowError(Activity, GetString(Resource.String.error_date_is_out_of_conference));
            }
            catch (Exception e)
            {
                LogService.Error(this, e);
                ToastHelper.ShowError(Activity, e);
            }
            finally
            {
                ProgressBarActivity?.HideProgressBar();
            }
        }

        /// <summary>
        /// Runs the checks in order and stops at the first failure, focusing that field.
        /// </summary>
        private bool IsValid()
        {
            if (selectedPerson == null)
            {
                acPerson.RequestFocus();
                acPerson.SetError(GetString(Resource.String.error_empty_person), ContextCompat.GetDrawable(Activity, Android.Resource.Drawable.IcDialogAlert));
                return false;
            }
            else if (!DateTime.TryParse(etDate.Text, out DateTime selectedDate))
            {
                etDate.RequestFocus();
                ToastHelper.ShowError(Activity, GetString(Resource.String.error_schedule_date));
                return false;
            }
            else if (!DateTime.TryParse(etStartTime.Text, out DateTime selectedStart))
            {
                etStartTime.RequestFocus();
                ToastHelper.ShowError(Activity, GetString(Resource.String.error_start_date));
                return false;
            }
            else if (!DateTime.TryParse(etEndTime.Text, out DateTime selectedEnd))
            {
                etEndTime.RequestFocus();
                ToastHelper.ShowError(Activity, GetString(Resource.String.error_end_date));
                return false;
            }
            else if (selectedStart > selectedEnd)
            {
                etEndTime.RequestFocus();
                ToastHelper.ShowError(Activity, GetString(Resource.String.error_start_bigger_than_end));
                return false;
            }
            else if (string.IsNullOrWhiteSpace(etLocation.Text))
            {
                etLocation.RequestFocus();
                etLocation.SetError(GetString(Resource.String.error_empty_location), ContextCompat.GetDrawable(Activity, Android.Resource.Drawable.IcDialogAlert));
                return false;
            }

            return true;
        }

        private void HandleDelete()
        {
            // Asks for confirmation, and the deletion runs only from the positive button.
            var dialog = AlertDialogFragment.NewInstance(GetString(Resource.String.delete_title), GetString(Resource.String.delete_message), null, true);
            dialog.OnPositive += async () => await DeleteMeetingAsync();
            dialog.Show(Activity.SupportFragmentManager, "dialog");
        }

        private async Task DeleteMeetingAsync()
        {
            ProgressBarActivity?.ShowProgressBar();

            try
            {
                // Deletes by scheduleID. The delete item is reachable only when scheduleID is
                // non-zero, because the menu hides it otherwise.
                await scheduleService.DeleteAsync(scheduleID);
                StartScheduleFragment();
            }
            catch(Exception e)
            {
                LogService.Error(this, e);
                ToastHelper.ShowError(Activity, e);
            }
            finally
            {
                ProgressBarActivity?.HideProgressBar();
            }
        }

        private void StartScheduleFragment()
        {
            // Opens the schedule tabs on the same day and adds them to the back stack.
            var scheduleFragment = ScheduleTabsFragment.NewInstance(selectedDay);
            FragmentActivity?.StartFragment(scheduleFragment, null, false, addToBackStack:true);
        }

        /// <summary>
        /// Parses etDate with DateTime.TryParse in the current culture. It returns null when the
        /// text is empty or does not parse.
        /// </summary>
        private DateTime? GetDate()
        {
            if (DateTime.TryParse(etDate.Text, out DateTime date))
                return date;
            return null;
        }

        /// <summary>
        /// Adds the parsed hour and minute of the start text to the parsed date and drops any
        /// seconds. For example, "10:45" gives that date at 10:45. It returns null if either text
        /// fails to parse.
        /// </summary>
        private DateTime? GetStartDate()
        {
            var date = GetDate();
            if (date == null)
                return null;
            if (!DateTime.TryParse(etStartTime.Text, out DateTime time))
                return null;
            return date.Value.AddHours(time.Hour).AddMinutes(time.Minute);
        }

        /// <summary>
        /// Builds the end the same way from etEndTime, on the same date as the start.
        /// </summary>
        private DateTime? GetEndDate()
        {
            var date = GetDate();
            if (date == null)
                return null;
            if (!DateTime.TryParse(etEndTime.Text, out DateTime time))
                return null;
            return date.Value.AddHours(time.Hour).AddMinutes(time.Minute);
        }

    }
}
