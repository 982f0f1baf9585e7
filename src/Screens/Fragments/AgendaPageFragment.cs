/*
 * Shows one agenda page as a list in one of three layouts, chosen by an integer stored in the
 * fragment arguments: 0 lists presentations by time, 1 groups them by session, 2 groups them by
 * stream. NewInstance stores that integer, OnCreate reads it and builds only the matching adapter,
 * and OnCreateView attaches that adapter to the list. Data arrives from outside through
 * LoadDataAsync, which fills the adapter directly or after a grouping call on the presentation
 * service. Adapter events are attached in OnResume and detached in OnPause. Taps open a
 * presentation or a program page, and the schedule button opens a dialog that asks the user to
 * confirm adding or removing the presentation.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Conference.Adapters;
using Conference.Helpers;
using Conference.Services;
using Conference.Shared;
using Conference.Shared.Model;
using Conference.Shared.Services;
using Conference.Shared.ViewModel;

namespace Conference.Screens.Fragments
{
	public class AgendaPageFragment : BaseFragment
	{
		/// <summary>
		/// Bundle key under which NewInstance stores the layout type and OnCreate reads it back.
		/// </summary>
		private const string TABLE_TYPE = "TableType";

		/// <summary>
		/// Layout selector: 0 is time, 1 is session, 2 is stream; any other value leaves every
		/// adapter null and the list without an adapter.
		/// </summary>
		private int tableType;
		private RecyclerView agendaList;

		private PresentationService presentationService = null;
		private ScheduleService scheduleService = null;

		/// <summary>
		/// Only the adapter that matches tableType is created and the other two stay null, which
		/// the null checks in OnResume and OnPause depend on.
		/// </summary>
		private AgendaTimeAdapter agendaTimeAdapter;
		private AgendaSessionAdapter agendaSessionAdapter;
		private AgendaStreamAdapter agendaStreamAdapter;

		public static AgendaPageFragment NewInstance(int tableType)
		{
			var bundle = new Bundle();
			bundle.PutInt(TABLE_TYPE, tableType);
			// Passing the type through Arguments rather than a field lets Android hand it back
			// when it recreates the fragment.
			return new AgendaPageFragment { Arguments = bundle };
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			this.hideDropdownPicker = false; //in order to show the dropdown picker with the corresponding filers

			if (Arguments != null)
			{
				// A missing key falls back to 0, the time layout.
				tableType = Arguments.GetInt(TABLE_TYPE, 0);
			}

			presentationService = new PresentationService(ConnectivityHelper);
			scheduleService = new ScheduleService(ConnectivityHelper, new ReminderService(Activity));

			// The adapter is built here rather than in OnCreateView, so the same instance and its
			// items are reattached when the view is rebuilt.
			switch (tableType)
			{
				case 0:
					agendaTimeAdapter = new AgendaTimeAdapter();
					break;
				case 1:
					agendaSessionAdapter = new AgendaSessionAdapter();
					break;
				case 2:
					agendaStreamAdapter = new AgendaStreamAdapter();
					break;
				default:
					break;
			}
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = (ViewGroup)inflater.Inflate(Resource.Layout.fragment_agenda_page, container, false);

			agendaList = view.FindViewById<RecyclerView>(Resource.Id.agendaList);
			agendaList.SetLayoutManager(new LinearLayoutManager(Activity));

			switch (tableType)
			{
				case 0:
					agendaList.SetAdapter(agendaTimeAdapter);
					break;
				case 1:
					agendaList.SetAdapter(agendaSessionAdapter);
					break;
				case 2:
					agendaList.SetAdapter(agendaStreamAdapter);
					break;
				default:
					break;
			}

			agendaList.AddItemDecoration(new SpacesItemDecoration(16));

			return view;
		}

		/// <summary>
		/// Handles a tap in the time layout by opening the detail page for that one presentation,
		/// found by its ID.
		/// </summary>
		private void agendaAdapter_OnItemClick(Presentation presentation)
		{
			var toFragment = PresentationFragment.NewInstance(presentation.PresentationID);
			FragmentActivity.StartFragment(toFragment, null, false);
		}

		public override void OnStart()
		{
			base.OnStart();
			FragmentActivity.SetSelected(Resource.String.menuAgenda, MenuType.Agenda);
		}

		public override void OnResume()
		{
			base.OnResume();

			// Each += here is matched by a -= in OnPause, so handlers do not pile up when the
			// fragment is resumed repeatedly.
			if (agendaTimeAdapter != null)
			{
				agendaTimeAdapter.OnChangeSchedule += adapter_OnChangeSchedule;
				agendaTimeAdapter.OnItemClick += agendaAdapter_OnItemClick;
			}

			if (agendaSessionAdapter != null)
			{
				agendaSessionAdapter.OnItemClick += session_ItemClick;
			}

			if (agendaStreamAdapter != null)
			{
				agendaStreamAdapter.OnItemClick += stream_ItemClick;
			}
		}

		public override void OnPause()
		{
			base.OnPause();

			if (agendaTimeAdapter != null)
			{
				agendaTimeAdapter.OnChangeSchedule -= adapter_OnChangeSchedule;
				agendaTimeAdapter.OnItemClick -= agendaAdapter_OnItemClick;
			}

			if (agendaSessionAdapter != null)
			{
				agendaSessionAdapter.OnItemClick -= session_ItemClick;
			}

			if (agendaStreamAdapter != null)
			{
				agendaStreamAdapter.OnItemClick -= stream_ItemClick;
			}
		}

		/// <summary>
		/// Called by the page's owner with the flat list of presentations; layouts 1 and 2 group
		/// the list asynchronously before it reaches the adapter. A failure, including one from
		/// grouping, is logged and shown as a toast instead of being thrown to the caller.
		/// </summary>
		public async Task LoadDataAsync(List<Presentation> timeItems)
		{
			try
			{
				switch (tableType)
				{
					case 0:
						agendaTimeAdapter.Items = timeItems;
						break;
					case 1:
						agendaSessionAdapter.Items = await presentationService.GetGroupedPresentationsBySessionAsync(timeItems);
						break;
					case 2:
						agendaStreamAdapter.Items = await presentationService.GetGroupedPresentationsByStreamsAsync(timeItems);
						break;
					default:
						break;
				}
			}
			catch (Exception ex)
			{
				LogService.Error(this, ex);
				ToastHelper.ShowError(Activity, ex);
			}
		}

		/// <summary>
		/// Runs when a time row's schedule button is pressed and builds a delete or an add
		/// confirmation from the presentation's current state. The add text first awaits an overlap
		/// check, so that dialog appears only after the query returns.
		/// </summary>
		private async void adapter_OnChangeSchedule(ImageButton sender, Presentation presentation)
		{
			AlertDialogFragment dialog = null;
			var isScheduled = presentation.IsScheduled;
			if (isScheduled)
			{
				dialog = AlertDialogFragment.NewInstance(
					GetRemoveMessage(presentation),
					GetString(Resource.String.program_AlertDialogDeleteTitle),
					null,
					true);
			}
			else
			{
				dialog = AlertDialogFragment.NewInstance(
					await GetAddMessageAsync(presentation),
					GetString(Resource.String.program_AlertDialogAddTitle),
					null,
					false);
			}

			// On confirm, the service call runs first and the button animates only after it
			// succeeds; if the call throws, the button keeps its old look and the error is
			// toasted.
			dialog.OnPositive += async () =>
			{
				try
				{
					// The state read when the dialog opened, so the action is the one the dialog
					// offered even if another dialog changed it meanwhile.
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
				catch (Exception ex)
				{
					LogService.Error(this, ex);
					ToastHelper.ShowError(Activity, ex);
				}
			};

			dialog.Show(Activity.SupportFragmentManager, "dialog");
		}

		private void session_ItemClick(object sender, EventArgs args)
		{
			// Maps the tapped row view back to its adapter position to find its group, whose
			// Presentations values are passed as an int array to the program page.
			var childPosition = agendaList.GetChildAdapterPosition((View)sender);
			StartProgramFragment(agendaSessionAdapter.Items[childPosition].Presentations.ToArray());
		}

		private void stream_ItemClick(object sender, EventArgs args)
		{
			var childPosition = agendaList.GetChildAdapterPosition((View)sender);
			StartProgramFragment(agendaStreamAdapter.Items[childPosition].Presentations.ToArray());
		}

		private void StartProgramFragment(int[] presentations)
		{
			var toFragment = ProgramFragment.NewInstance(presentations);
			FragmentActivity.StartFragment(toFragment, null, false);
		}

		/// <summary>
		/// Starts from the add body text and appends the overlap warning when the schedule service
		/// reports an overlap for the presentation's local start and end. Formatting happens after
		/// the append, so the title goes in as argument 0 of the combined text.
		/// </summary>
		private async Task<string> GetAddMessageAsync(Presentation presentation)
		{
			var overlapping = await scheduleService.IsOverlappingAsync(presentation.StartDateEventLocal, presentation.EndDateEventLocal);
			var msg = GetString(Resource.String.program_AlertDialogAddBody);
			if (overlapping)
			{
				msg += " " + GetString(Resource.String.program_AlertDialogAddOverlapping);
			}

			return string.Format(msg, presentation.Title);
		}

		private string GetRemoveMessage(Presentation presentation)
		{
			return string.Format(GetString(Resource.String.program_AlertDialogDeleteBody), presentation.Title);
		}
	}
}
