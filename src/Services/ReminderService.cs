/*
 * Sets and clears alarms for schedule entries. Both methods build the same broadcast pending
 * intent keyed by the entry ID, so a cancel matches the alarm an earlier set made.
 */
using Android.App;
using Android.Content;
using Conference.Shared.Model;
using Conference.Shared.Services;

namespace Conference.Services
{
    /// <summary>
    /// Reminders of schedule entries as alarms of the platform, one per entry's local ID, going
    /// off the entry's Reminder minutes before it starts.
    /// </summary>
    public class ReminderService : IReminderService
    {
        public const string REMINDER_ACTION = "eu.dorvonix.conference.Reminder";

        readonly Context context;

        public ReminderService(Context context)
        {
            this.context = context;
        }

        public void ScheduleNotification(Schedule schedule)
        {
            // Clears any earlier alarm first, so a changed or removed reminder leaves no stale
            // one.
            CancelNotification(schedule.ID);
            if (!schedule.Reminder.HasValue || schedule.Reminder.Value < 0 || !schedule.DateFromUnix.HasValue)
                return;

            // The start is in Unix seconds and the alarm wants milliseconds: a start of 1000000
            // with Reminder 15 gives (1000000 - 900) * 1000 = 999100000.
            var at = (schedule.DateFromUnix.Value - schedule.Reminder.Value * 60) * 1000;
            Alarms.Set(AlarmType.RtcWakeup, at, Intent(schedule.ID, schedule.Location));
        }

        public void CancelNotification(int scheduleID)
        {
            // Extras play no part in matching a pending intent, so a null text still finds the
            // alarm.
            Alarms.Cancel(Intent(scheduleID, null));
        }

        AlarmManager Alarms => (AlarmManager)context.GetSystemService(Context.AlarmService);

        PendingIntent Intent(int scheduleID, string text)
        {
            var intent = new Intent(REMINDER_ACTION);
            intent.PutExtra("ScheduleID", scheduleID);
            intent.PutExtra("Text", text);
            return PendingIntent.GetBroadcast(context, scheduleID, intent, PendingIntentFlags.UpdateCurrent);
        }
    }
}
