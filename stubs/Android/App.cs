// Stands in for the Android platform: the application, activities and their lifecycle, services,
// dialogs, notifications and alarms (Android.App).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.Content.Res;
using Android.Host;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }

        public string Label { get; set; }

        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
        }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public enum StartCommandResult
    {
        NotSticky = 2
    }

    [Flags]
    public enum StartCommandFlags
    {
        None = 0
    }

    public class Application : ContextWrapper
    {
        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public virtual void OnCreate()
        {
        }

        public virtual void OnLowMemory()
        {
        }

        /// <summary>The running application.</summary>
        public static Context Context => Device.Application;
    }

    public abstract class Service : ContextWrapper
    {
        internal int StartId;

        public virtual void OnCreate()
        {
        }

        /// <summary>
        /// Here the base method returns NotSticky, while Android's base implementation returns a
        /// sticky result, so a service that does not override this is not restarted here after
        /// being killed.
        /// </summary>
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.NotSticky;

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy()
        {
        }

        /// <summary>Stops the service on the UI thread, as Android does.</summary>
        public void StopSelf()
        {
            Device.Post(() =>
            {
                if (Device.Services.Remove(GetType()))
                    OnDestroy();
            });
        }
    }

    public class Activity : ContextThemeWrapper
    {
        private Menu menu;
        private Action<Result, Intent> onResult;

        public Activity()
        {
            Root = new FrameLayout(this) { Id = Android.Resource.Id.Content };
        }

        public Intent Intent { get; set; }

        public virtual MenuInflater MenuInflater => new MenuInflater();

        public bool IsFinishing { get; private set; }

        internal FrameLayout Root { get; }

        internal bool IsResumed { get; private set; }

        public void SetContentView(int layoutResID)
        {
            Root.RemoveAllViews();
            LayoutInflater.From(this).Inflate(layoutResID, Root, true);
        }

        public View FindViewById(int id) => Root.FindViewById(id);

        /// <summary>The view that has the keyboard's focus; nothing here takes focus.</summary>
        public View CurrentFocus => null;

        public T FindViewById<T>(int id) where T : View => Root.FindViewById<T>(id);

        public void RunOnUiThread(Action action)
        {
            if (Device.OnUiThread)
                action();
            else
                Device.Post(action);
        }

        public void InvalidateOptionsMenu() => menu = null;

        public override void StartActivity(Intent intent) => Device.Post(() => Device.Launch(intent, null, -1));

        public void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            Device.Post(() =>
            {
                var index = Device.Activities.IndexOf(this);
                var top = index == Device.Activities.Count - 1;
                Device.Activities.Remove(this);
                if (top)
                    Pause();
                var below = top ? Device.Top : null;
                if (below != null)
                {
                    // The caller's result callback always gets Canceled with no data here, and
                    // only when the finishing activity was on top with another activity below it;
                    // Android delivers whatever result the activity set.
                    onResult?.Invoke(Result.Canceled, null);
                    below.Return();
                }
                if (top)
                    OnStop();
                OnDestroy();
            });
        }

        public virtual void OnBackPressed() => Finish();

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnPostCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        internal void Attach(Intent intent, Action<Result, Intent> result)
        {
            Intent = intent;
            onResult = result;
        }

        internal void Create()
        {
            // Here OnCreate and OnPostCreate always get a null bundle, whereas Android passes the
            // saved instance state when an activity is recreated.
            OnCreate(null);
            OnStart();
            OnPostCreate(null);
            Resume();
        }

        internal void Resume()
        {
            OnResume();
            IsResumed = true;
        }

        internal void Pause()
        {
            IsResumed = false;
            OnPause();
        }

        internal void Leave() => OnStop();

        internal void Return()
        {
            OnRestart();
            OnStart();
            Resume();
        }

        /// <summary>The options menu, built anew after each invalidation as Android does.</summary>
        internal Menu OptionsMenu()
        {
            if (menu == null)
            {
                menu = new Menu();
                // The return value of OnCreateOptionsMenu is ignored here, so the menu is kept
                // even on false; Android does not show the menu when it returns false.
                OnCreateOptionsMenu(menu);
                CreateFragmentMenus(menu);
            }
            return menu;
        }

        internal virtual void CreateFragmentMenus(Menu menu)
        {
        }

        internal virtual bool FragmentMenuSelected(IMenuItem item) => false;

        /// <summary>Selects an options menu item by id name or title; "home" is the toolbar's navigation button.</summary>
        internal bool SelectMenu(string name)
        {
            if (name == "home" && Root.Find(Android.Resource.Id.Home) is View home)
                return home.PerformClick();
            var item = name == "home"
                ? new MenuItem { ItemId = Android.Resource.Id.Home }
                : OptionsMenu().Items.FirstOrDefault(i => i.Visible && (Device.Name(i.ItemId) == name || string.Equals(i.Title, name, StringComparison.OrdinalIgnoreCase)));
            if (item == null)
                return false;
            if (!OnOptionsItemSelected(item))
                FragmentMenuSelected(item);
            return true;
        }

        /// <summary>Starts another app's activity for a result; a host answers it with a picked file.</summary>
        internal void StartForResult(Intent intent, Action<Result, Intent> result) => Device.Post(() => Device.Launch(intent, result, 0));
    }

    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public Window Window { get; } = new Window();

        public bool IsShowing => Device.Dialogs.Contains(this);

        internal View Content { get; private set; }

        internal event EventHandler Dismissed;

        public void SetContentView(View view) => Content = view;

        public void Show()
        {
            if (!IsShowing)
                Device.Dialogs.Add(this);
        }

        public void Dismiss()
        {
            if (Device.Dialogs.Remove(this))
                Dismissed?.Invoke(this, EventArgs.Empty);
        }

        public void Cancel() => Dismiss();

        /// <summary>Whether back closes the dialog; this device's host closes dialogs by their buttons only.</summary>
        public void SetCancelable(bool flag)
        {
        }

        /// <summary>Takes the dialog off the screen without dismissing it.</summary>
        public void Hide() => Device.Dialogs.Remove(this);

        internal virtual View Root => Content;

        internal virtual void Print(StringBuilder text) => Device.Print(Content, 1, text);
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2
    }

    public class AlertDialog : Dialog
    {
        private readonly Dictionary<DialogButtonType, (string Text, EventHandler<DialogClickEventArgs> Handler)> buttons = new Dictionary<DialogButtonType, (string, EventHandler<DialogClickEventArgs>)>();

        public AlertDialog(Context context) : base(context)
        {
        }

        internal string Title { get; set; }

        internal string Message { get; set; }

        internal void SetButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler) => buttons[which] = (text, handler);

        /// <summary>Taps a button: its handler runs, then the dialog closes.</summary>
        internal virtual bool Press(DialogButtonType which)
        {
            if (!buttons.TryGetValue(which, out var button))
                return false;
            button.Handler?.Invoke(this, new DialogClickEventArgs((int)which));
            Dismiss();
            return true;
        }

        internal override void Print(StringBuilder text)
        {
            if (Title != null)
                text.AppendLine("  title \"" + Title + "\"");
            if (Message != null)
                text.AppendLine("  message \"" + Message + "\"");
            base.Print(text);
            foreach (var b in buttons.OrderBy(b => b.Key))
                text.AppendLine("  button " + b.Key.ToString().ToLowerInvariant() + " \"" + b.Value.Text + "\"");
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    /// <summary>A date dialog: its picker reads yyyy-MM-dd and can be typed into; OK hands the date on.</summary>
    public class DatePickerDialog : AlertDialog
    {
        public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int month, int dayOfMonth) : base(context)
        {
            var picker = new DatePicker(context) { Id = Android.Resource.Id.DatePicker, Text = new DateTime(year, month + 1, dayOfMonth).ToString("yyyy-MM-dd") };
            SetContentView(picker);
            SetButton(DialogButtonType.Positive, "OK", (s, e) =>
            {
                var date = DateTime.ParseExact(picker.Text, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                listener.OnDateSet(picker, date.Year, date.Month - 1, date.Day);
            });
            SetButton(DialogButtonType.Negative, "Cancel", null);
        }

        public interface IOnDateSetListener
        {
            void OnDateSet(DatePicker view, int year, int month, int dayOfMonth);
        }
    }

    /// <summary>A time dialog: its picker reads HH:mm and can be typed into; OK hands the time on.</summary>
    public class TimePickerDialog : AlertDialog
    {
        public TimePickerDialog(Context context, IOnTimeSetListener listener, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            // Here is24HourView is ignored and the picker always reads HH:mm, whereas Android
            // shows a 12-hour or 24-hour picker according to that flag.
            var picker = new TimePicker(context) { Id = Android.Resource.Id.TimePicker, Text = hourOfDay.ToString("00") + ":" + minute.ToString("00") };
            SetContentView(picker);
            SetButton(DialogButtonType.Positive, "OK", (s, e) =>
            {
                var time = TimeSpan.Parse(picker.Text, System.Globalization.CultureInfo.InvariantCulture);
                listener.OnTimeSet(picker, time.Hours, time.Minutes);
            });
            SetButton(DialogButtonType.Negative, "Cancel", null);
        }

        public interface IOnTimeSetListener
        {
            void OnTimeSet(TimePicker view, int hourOfDay, int minute);
        }
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context)
        {
        }

        public void SetMessage(string message) => Message = message;
    }

    public class NotificationManager : Java.Lang.Object
    {
        /// <summary>
        /// Here Notify only records the notification's text and ignores the tag and id, whereas
        /// Android posts the notification, replacing any earlier one that has the same tag and id.
        /// </summary>
        public void Notify(string tag, int id, Notification notification) => Device.Record("notification", notification.Text);

        /// <summary>
        /// This body is empty, so nothing is removed here; Android removes the posted notification
        /// with this tag and id.
        /// </summary>
        public void Cancel(string tag, int id)
        {
        }
    }

    public class Notification : Java.Lang.Object
    {
        internal string Text { get; set; }
    }

    public enum AlarmType
    {
        RtcWakeup = 0
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x8000000
    }

    /// <summary>An intent to be sent later, identified by its request code and action.</summary>
    public class PendingIntent : Java.Lang.Object
    {
        internal Intent Intent { get; private set; }

        internal int RequestCode { get; private set; }

        /// <summary>
        /// Here the flags are ignored and every call returns a new object, whereas Android returns
        /// a matching existing PendingIntent and, with UpdateCurrent, updates that intent's extras.
        /// </summary>
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { Intent = intent, RequestCode = requestCode };
    }

    /// <summary>
    /// Alarms are recorded on the screen text when they are set; each sends its broadcast at its
    /// trigger time (at once when that has passed) unless it is cancelled or set again before,
    /// an alarm being its intent's action and its request code.
    /// </summary>
    public class AlarmManager : Java.Lang.Object
    {
        // A timer can wait about 49 days at most; a later alarm waits again when that has passed.
        private const long LongestWait = 0xfffffffe;
        private static readonly Dictionary<(string, int), System.Threading.Timer> alarms = new Dictionary<(string, int), System.Threading.Timer>();

        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            Device.Record("alarm", $"{operation.Intent.Action} #{operation.RequestCode} at {DateTimeOffset.FromUnixTimeMilliseconds(triggerAtMillis).UtcDateTime:yyyy-MM-dd HH:mm} UTC");
            // An alarm is identified here only by action and request code, whereas Android also
            // compares the intent's data, type, component and categories, so intents that differ
            // only in those fields replace each other here.
            var key = (operation.Intent.Action, operation.RequestCode);
            lock (alarms)
            {
                Cancel(operation);
                System.Threading.Timer timer = null;
                // The first tick fires at once; each tick waits again for at most LongestWait
                // until the trigger time has passed. A timer that is no longer the one stored for
                // its key does nothing. Example: a trigger 100 days ahead waits about 49.7 days,
                // then about 49.7 days, then the rest.
                timer = new System.Threading.Timer(_ =>
                {
                    lock (alarms)
                    {
                        if (!alarms.TryGetValue(key, out var current) || current != timer)
                            return;
                        var wait = triggerAtMillis - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                        if (wait > 0)
                        {
                            timer.Change(Math.Min(wait, LongestWait), System.Threading.Timeout.Infinite);
                            return;
                        }
                        alarms.Remove(key);
                        timer.Dispose();
                    }
                    Device.Application.SendBroadcast(operation.Intent);
                });
                alarms[key] = timer;
                timer.Change(0, System.Threading.Timeout.Infinite);
            }
        }

        public void Cancel(PendingIntent operation)
        {
            lock (alarms)
            {
                if (alarms.Remove((operation.Intent.Action, operation.RequestCode), out var timer))
                    timer.Dispose();
            }
        }
    }
}
