/*
 * Builds a personal conference agenda from locally stored schedule entries, presentations,
 * sessions and delegates, and keeps those entries in step with a remote schedule endpoint. An
 * entry either points at a presentation or is a meeting with a delegate that carries its own
 * times. GetScheduleAsync turns both kinds into view models for one event day, and
 * IsOverlappingAsync and GetFreeTimeAsync build on that list. Writes go to the local repository
 * first with IsDirty set and are posted when a connection exists; SyncScheduleWithServerAsync
 * later pushes what is still dirty and merges the server list back, with the reminder service
 * scheduling or cancelling notifications as entries change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Conference.Shared.Helpers;
using Conference.Shared.Infrastructure;
using Conference.Shared.Model;
using Conference.Shared.Repositories;
using Conference.Shared.ViewModel;

namespace Conference.Shared.Services
{
	public class ScheduleService
	{
		public const string TAG = "coScheduleService";
		/// <summary>
		/// Posts and full or partial fetches use this URL as is; deletes append "/" and the server
		/// ScheduleID.
		/// </summary>
		public const string URL_SCHEDULE = "https://api.events.example//api/conference/schedule";
		/// <summary>
		/// Color given to every meeting entry that GetScheduleAsync builds.
		/// </summary>
		public const string MEETING_COLOR = "#CCCCCC";

		IConnectivity connectivityManager;
		IReminderService reminderService;

		public ScheduleRepository ScheduleRepo { get; set; }
		EventRepository EventRepo { get; set; }
		PresentationRepository PresentationRepo { get; set; }
		PresentationDelegateRepository PresentationDelegateRepo { get; set; }
		DelegateRepository DelegateRepo { get; set; }
		SessionRepository SessionRepo { get; set; }

		/// <summary>
		/// Creates fresh repositories; the second constructor lets callers supply their own.
		/// </summary>
		public ScheduleService(IConnectivity connectivityManager, IReminderService reminderService) : this(connectivityManager, reminderService, new ScheduleRepository(), new EventRepository(),
			new PresentationRepository(), new PresentationDelegateRepository(), new DelegateRepository(), new SessionRepository())
		{
		}

		public ScheduleService(IConnectivity connectivityManager, IReminderService reminderService, ScheduleRepository scheduleRepo, EventRepository eventRepo, PresentationRepository presentationRepo, 
			PresentationDelegateRepository presentationDelegateRepo, DelegateRepository delegateRepo, SessionRepository sessionRepo)
		{
			this.connectivityManager = connectivityManager;
			this.reminderService = reminderService;
			this.ScheduleRepo = scheduleRepo;
			this.EventRepo = eventRepo;
			this.PresentationRepo = presentationRepo;
			this.PresentationDelegateRepo = presentationDelegateRepo;
			this.DelegateRepo = delegateRepo;
			this.SessionRepo = sessionRepo;
		}


		/// <summary>
		/// selectedDay is a zero-based offset from the event's first local day. Presentation
		/// entries are filtered by the presentation's EventDay, and meetings by their own start
		/// date. Deleted entries are dropped, and the result is sorted by DateFrom.
		/// </summary>
		public async Task<List<ScheduleViewModel>> GetScheduleAsync(int selectedDay)
		{
			// Start day plus selectedDay at midnight, so 0 gives the first event day and 1 the
			// second.
			var firstDayDate = (await EventRepo.GetEventAsync()).StartDateEventLocal;
			var scheduleDate = firstDayDate.AddDays(selectedDay).Date;

			var viewModel = new List<ScheduleViewModel>();

			// With no live entries the method returns an empty list before loading any other
			// repository.
			var schedule = (await ScheduleRepo.GetItemsAsync()).Where(x => !x.IsDeleted).ToList();
			if (schedule.Count == 0)
				return viewModel;

			var presentations = (await PresentationRepo.GetItemsAsync()).Where(x => x.EventDay == selectedDay).ToList();
			var sessions = await SessionRepo.GetItemsAsync();
			var presentationDelegates = await PresentationDelegateRepo.GetItemsAsync();
			var speakers = await DelegateRepo.GetSpeakersAsync();

			foreach (var item in presentations)
			{
				// A presentation whose SessionID matches no session keeps a null Session and is
				// skipped below.
				item.Session = sessions.FirstOrDefault(x => x.SessionID == item.SessionID);
			}

			foreach (var item in schedule)
			{
				if (item.PresentationID.HasValue)
				{
					var presentation = presentations.FirstOrDefault(x => x.PresentationID == item.PresentationID.Value);
					if (presentation != null && presentation.Session != null)
					{
						var schItem = new ScheduleViewModel
						{
							ID = item.ID,
							ScheduleID = item.ScheduleID,
							PresentationID = item.PresentationID,
							DateFrom = presentation.StartDateEventLocal,
							DateTo = presentation.EndDateEventLocal,
							Title = presentation.Title,
							Speaker = presentation.Speaker,
							Subtitle = presentation.Session.Title,
							Location = presentation.LocationTitle,
							Color = presentation.Session.Color
						};

						// Speaker starts as the presentation's own text and is replaced by the
						// main delegate's full name when that delegate is in the speaker list.
						// Each linked delegate is then appended after ", ", or with no separator
						// when Speaker is still blank, so main "X" plus co-speaker "Y" gives "X,
						// Y".
						var speaker = speakers.Where(x => x.DelegateID == presentation.DelegateID).FirstOrDefault();
						if (speaker != null)
							schItem.Speaker = speaker.FullName;

						var delegates = presentationDelegates.Where(x => x.PresentationID == item.PresentationID).ToList();
						foreach (var del in delegates)
						{
							speaker = speakers.Where(x => x.DelegateID == del.DelegateID).FirstOrDefault();
							if (speaker != null)
							{
								if (String.IsNullOrWhiteSpace(schItem.Speaker))
									schItem.Speaker += speaker.FullName;
								else
									schItem.Speaker += ", " + speaker.FullName;
							}
						}
						viewModel.Add(schItem);
					}
				}
				else if (item.DateFromEventLocal.HasValue)
				{
					if (item.DateToEventLocal.HasValue)
					{
						var dateFrom = item.DateFromEventLocal.Value;

						if (dateFrom.Date == scheduleDate.Date)
						{
							if (item.DelegateID.HasValue)
							{
								// One awaited lookup per meeting; meetings whose delegate is not
								// found are left out.
								var delegatePerson = await DelegateRepo.GetByDelegateIdAsync(item.DelegateID.Value);
								if (delegatePerson != null)
								{
									viewModel.Add(new ScheduleViewModel()
									{
										ID = item.ID,
										ScheduleID = item.ScheduleID,
										DateFrom = item.DateFromEventLocal.Value,
										DateTo = item.DateToEventLocal.Value,
										Title = delegatePerson.FullName,
										Location = item.Location,
										IsMeeting = true,
										Color = MEETING_COLOR
									});
								}
							}							
						}
					}
				}
			}
			return viewModel.OrderBy(x => x.DateFrom).ToList();
		}

		/// <summary>
		/// ValidateAsync may throw before anything is stored. The local save always happens and its
		/// id is returned. The post happens only when sendToServer is true and the device is
		/// connected; if the post fails, the entry stays dirty for the next sync.
		/// </summary>
		public async Task<int> SaveAsync(Model.Schedule schedule, bool sendToServer = true)
		{
			await ValidateAsync(schedule);

			var ev = await EventRepo.GetEventAsync();
			schedule.IsDirty = true;
			// The entry takes the event's time zone, whatever the caller set.
			schedule.TimeZoneIANA = ev.TimeZoneIANA;
			if (!schedule.Reminder.HasValue || schedule.Reminder.Value < 0)
				schedule.Reminder = null;
			
			// Saving locally before posting keeps the entry even when the post fails.
			var localId = await ScheduleRepo.SaveAsync(schedule);

			if (sendToServer && connectivityManager.IsConnected)
			{
				Model.Schedule newItem = null;
				using (var client = new ApiClient(connectivityManager))
				{
					try
					{
						newItem = await client.PostAsync<Model.Schedule>(URL_SCHEDULE, schedule, requiresUserAuth: true, useCompression: true);
					}
					catch
					{
						return localId;
					}
				}

				try
				{
					schedule.IsDirty = false;
					schedule.ScheduleID = newItem.ScheduleID;
					localId = await ScheduleRepo.SaveAsync(schedule);

					// Reached only after a successful post and re-save; errors here are logged and
					// the local id is still returned.
					reminderService.ScheduleNotification(schedule);
				}
				catch (Exception ex)
				{					
					LogService.Error(TAG, ex);
				}
			}
			return localId;
		}

        /// <summary>
        /// Only meetings, which have no PresentationID, are checked: their start day must lie
        /// within the event's first and last local days, both inclusive. Such an entry without
        /// DateFromEventLocal makes .Value throw InvalidOperationException.
        /// </summary>
        async Task ValidateAsync(Model.Schedule schedule)
        {
            var ev = await EventRepo.GetEventAsync();

            if (!schedule.PresentationID.HasValue)
            {
                if (ev.StartDateEventLocal.Date > schedule.DateFromEventLocal.Value.Date || ev.EndDateEventLocal.Date < schedule.DateFromEventLocal.Value.Date)
                {
                    throw new DateOutOfRangeException();
                }
            }

        }

		/// <summary>
		/// Checks against that day's list from GetScheduleAsync, skipping the entry whose local ID
		/// equals scheduleID so an entry being edited does not clash with itself.
		/// </summary>
		public async Task<bool> IsOverlappingAsync(DateTime dateFrom, DateTime dateTo, int scheduleID = 0)
		{
			var ev = await EventRepo.GetEventAsync();
			// Calendar days since the event's local start day, e.g. start 09:00 day one, dateFrom
			// 08:00 day three gives 2.
			var selectedDay = (dateFrom.Date - ev.StartDateEventLocal.Date).Days;

			var schedule = await GetScheduleAsync(selectedDay);
			// Existing 10:00–11:00 against new 10:30–11:30 overlaps (11:00 > 10:30 and 10:00 <
			// 11:30); new 11:00–12:00 does not, because touching ends fail the strict comparison.
			return schedule.Any(x => x.DateTo > dateFrom && x.DateFrom < dateTo && x.ID != scheduleID);
		}

		/// <summary>
		/// An entry the server never acknowledged (ScheduleID 0) is removed locally only. Otherwise
		/// it is kept as a deleted, dirty row, which hides it from GetScheduleAsync, and it is
		/// removed locally only after the server delete succeeds. On failure the row stays, and
		/// sync retries it.
		/// </summary>
		public async Task DeleteAsync(int scheduleID)
		{
			var schedule = await ScheduleRepo.FindAsync(scheduleID);
			if (schedule == null)
				return;

			if (schedule.ScheduleID == 0)
			{
				await ScheduleRepo.DeleteAsync(schedule.ID);
			}
			else
			{
				reminderService.CancelNotification(schedule.ID);
				schedule.IsDirty = true;
				schedule.IsDeleted = true;
				await ScheduleRepo.SaveAsync(schedule);

				using (var client = new ApiClient(connectivityManager))
				{
					try
					{
						await client.DeleteAsync(URL_SCHEDULE + "/" + schedule.ScheduleID.ToString(), requiresUserAuth: true);
						await ScheduleRepo.DeleteAsync(schedule.ID);
					}
					catch
					{
						return;
					}
				}
			}
		}

		/// <summary>
		/// Static, so the guard is shared by all instances: a second sync started while one runs
		/// returns false at once instead of waiting.
		/// </summary>
		static object syncLocker = new object();
		static bool isSyncing = false;

		/// <summary>
		/// Pushes dirty entries, fetches the server list (everything, or changes since lastSync),
		/// then merges it into the local rows. Returns true only when all steps finish; an
		/// exception during fetch or merge is logged and gives false.
		/// </summary>
		public async Task<bool> SyncScheduleWithServerAsync(long ? lastSync = null)
		{
			if (!connectivityManager.IsConnected)
				return false;

			lock (syncLocker)
			{
				if (isSyncing)
					return false;
				isSyncing = true;
			}

			try
			{				
				var ev = await EventRepo.GetEventAsync();

				// Loaded once and reused for the merge after the push.
				var localSchedule = await ScheduleRepo.GetItemsAsync(true);
				var items = localSchedule.Where(x => x.IsDirty).ToList();

				List<Model.Schedule> serverSchedule = null;

				using (var client = new Helpers.ApiClient(connectivityManager))
				{
					foreach (var item in items)
					{
						Model.Schedule newItem = null;

						try
						{
							if (item.IsDeleted)
							{								
								await client.DeleteAsync(URL_SCHEDULE + "/" + item.ScheduleID.ToString(), requiresUserAuth: true);
								await ScheduleRepo.SaveAsync(item);
								continue;
							}

							newItem = await client.PostAsync<Model.Schedule>(URL_SCHEDULE, item, requiresUserAuth: true, useCompression: true);
						}
						catch
						{
							// A failed push leaves the item dirty for the next sync and moves on.
							continue;
						}

						try
						{
							item.IsDirty = false;							
							item.ScheduleID = newItem.ScheduleID;
							await ScheduleRepo.SaveAsync(item);
						}
						catch (Exception ex)
						{							
							LogService.Error(TAG, ex);
						}
					}

					var url = URL_SCHEDULE;
					if (lastSync.HasValue)
					{						
						// lastSync is passed as the lastChange query parameter.
						url += string.Format("?lastChange={0}", lastSync.Value);
					}

					serverSchedule = await client.GetAsync<List<Model.Schedule>>(url, requiresUserAuth: true);

				}

				foreach (var item in localSchedule)
				{
					// Local and server rows are paired by ScheduleID. For active server rows only
					// the start and end times are copied onto the local row.
					var updatedSchedule = serverSchedule.Where(x => x.ScheduleID == item.ScheduleID).FirstOrDefault();
					if (updatedSchedule != null)
					{
						if (updatedSchedule.Status == RecordStatus.Active)
						{
							item.IsDirty = false;
							item.DateFromUnix = updatedSchedule.DateFromUnix;
							item.DateToUnix = updatedSchedule.DateToUnix;
							// Removing the matched row keeps the final loop from saving it again
							// as a new entry.
							serverSchedule.Remove(updatedSchedule);
							await ScheduleRepo.SaveAsync(item);
							reminderService.ScheduleNotification(item);
						}
						else
						{
							// Any status other than Active removes the local row and its reminder.
							await ScheduleRepo.DeleteAsync(item.ID);							
							reminderService.CancelNotification(item.ID);
						}
					}
				}

				// What remains are server rows with no local match, plus deleted rows that
				// matched. The Deleted check skips both kinds of deleted row, and the others are
				// stored as clean entries in the event's time zone.
				foreach (var item in serverSchedule)
				{
					if (item.Status == RecordStatus.Deleted)
						continue;

					item.TimeZoneIANA = ev.TimeZoneIANA;
					item.IsDirty = false;
					await ScheduleRepo.SaveAsync(item);
					reminderService.ScheduleNotification(item);
				}

				return true;
			}
			catch (Exception ex)
			{
				LogService.Error(this, ex);
				return false;
			}
			finally
			{
				// Reset in finally so a failed sync does not block later ones.
				isSyncing = false;
			}
		}

		/// <summary>
		/// IsScheduled is set on the passed object even when an entry for that presentation already
		/// exists and nothing is saved.
		/// </summary>
		public async Task ScheduleAsync(Presentation presentation)
		{
			presentation.IsScheduled = true;
			var schedules = await ScheduleRepo.GetItemsAsync();
			if (schedules.Where(x => x.PresentationID.HasValue && x.PresentationID.Value == presentation.PresentationID).Any())
				return;

			var schedule = new Model.Schedule()
			{
				PresentationID = presentation.PresentationID
			};
			await SaveAsync(schedule);
		}

		/// <summary>
		/// Removes the first entry linked to the presentation through DeleteAsync, so server rules
		/// for deletion apply.
		/// </summary>
		public async Task UnscheduleAsync(Presentation presentation)
		{
			presentation.IsScheduled = false;
			var schedules = await ScheduleRepo.GetItemsAsync();
			var schedule = schedules.Where(x => x.PresentationID.HasValue && x.PresentationID.Value == presentation.PresentationID).FirstOrDefault();
			if (schedule == null)
				return;

			await DeleteAsync(schedule.ID);
		}


		/// <summary>
		/// The window runs from the start of the day's earliest-starting presentation to the end of
		/// the one that starts last. No presentations gives an empty list; an empty schedule gives
		/// the whole window as one slot.
		/// </summary>
		public async Task<List<FreeTimeViewModel>> GetFreeTimeAsync(int selectedDay)
		{
			var viewModel = new List<FreeTimeViewModel>();

			var presentations = (await PresentationRepo.GetItemsAsync()).Where(x => x.EventDay == selectedDay).OrderBy(x => x.StartDateUnix).ToList();
			if (presentations.Count == 0)
				return viewModel;

			var firstPresentation = presentations.FirstOrDefault();
			var lastPresentation = presentations.LastOrDefault();

			var schedule = await GetScheduleAsync(selectedDay);
			if (schedule.Count == 0)
			{
				viewModel.Add(new FreeTimeViewModel()
				{
					DateFrom = firstPresentation.StartDateEventLocal,
					DateTo = lastPresentation.EndDateEventLocal,
				});
				return viewModel;
			}

			// The latest end so far: an entry inside a longer one leaves that one's time busy.
			var busyTo = DateTime.MinValue;
			for (var i = 0; i < schedule.Count; i++)
			{
				busyTo = schedule[i].DateTo > busyTo ? schedule[i].DateTo : busyTo;
				if (i == 0)
				{
					// A gap before the first entry is added only when that entry starts after the
					// window opens.
					var firstItemMinutes = (schedule[i].DateFrom - firstPresentation.StartDateEventLocal).TotalMinutes;
					if (firstItemMinutes > 0)
					{
						viewModel.Add(new FreeTimeViewModel()
						{
							DateFrom = firstPresentation.StartDateEventLocal,
							DateTo = schedule[i].DateFrom
						});
					}
				}

				if (i == schedule.Count - 1)
				{
					// The last gap runs from the latest end seen so far to the window's close.
					var lastItemMinutes = (lastPresentation.EndDateEventLocal - busyTo).TotalMinutes;
					if (lastItemMinutes > 0)
					{
						viewModel.Add(new FreeTimeViewModel()
						{
							DateFrom = busyTo,
							DateTo = lastPresentation.EndDateEventLocal
						});
					}
				}
				else
				{
					// Relies on the DateFrom ordering from GetScheduleAsync. For entries
					// 09:00–11:00, 09:30–10:00 and 11:30–12:00, busyTo stays 11:00 after the
					// second entry, so the gap is 11:00–11:30 and not 10:00–11:30.
					var nextItemsMinutes = (schedule[i + 1].DateFrom - busyTo).TotalMinutes;
					if (nextItemsMinutes > 0)
					{
						viewModel.Add(new FreeTimeViewModel()
						{
							DateFrom = busyTo,
							DateTo = schedule[i + 1].DateFrom
						});
					}
				}
			}
			return viewModel;
		}

		/// <summary>
		/// Cancels by local ID, only for entries that carry a Reminder value.
		/// </summary>
		public async Task CancelAllRemindersAsync()
		{
			var schedules = await ScheduleRepo.GetItemsAsync();
			foreach (var schedule in schedules)
			{
				if (schedule.Reminder.HasValue)
				{
					reminderService.CancelNotification(schedule.ID);
				}
			}
		}
	}
}
