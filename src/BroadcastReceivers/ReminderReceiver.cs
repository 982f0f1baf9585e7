/*
 * Turns each REMINDER_ACTION broadcast into a notification whose text is the intent's "Text"
 * extra. All reminders share one tag and are keyed by the "ScheduleID" extra. A second reminder
 * for the same schedule entry therefore replaces the first, and intents without the extra all
 * share ID 0.
 */
using Android.App;
using Android.Content;
using Android.Support.V4.App;
using Conference.Services;

namespace Conference.BroadcastReceivers
{
    /// <summary>
    /// Shows that a schedule entry starts soon when its reminder's alarm, set by ReminderService,
    /// goes off.
    /// </summary>
    [BroadcastReceiver]
    [IntentFilter(new[] { ReminderService.REMINDER_ACTION })]
    public class ReminderReceiver : BroadcastReceiver
    {
        private const string REMINDER_NOTIFICATION_TAG = "ReminderNotification";

        public override void OnReceive(Context context, Intent intent)
        {
            var builder = new NotificationCompat.Builder(context);
            builder.SetColor(context.Resources.GetColor(Resource.Color.md_orange_50));
            builder.SetSmallIcon(Resource.Drawable.ic_calendar);
            builder.SetContentTitle(context.GetString(Resource.String.reminder_notification_title));
            builder.SetContentText(intent.GetStringExtra("Text"));
            // The time shown is when the broadcast was received, not when the entry starts.
            builder.SetWhen(Java.Lang.JavaSystem.CurrentTimeMillis());

            var notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            notificationManager.Notify(REMINDER_NOTIFICATION_TAG, intent.GetIntExtra("ScheduleID", 0), builder.Build());
        }
    }
}
