/*
 * Dialog fragment that shows a 24-hour time picker, preset from an optional Unix time argument or
 * else the current time. The chosen hour and minute are relayed to whoever subscribed to
 * OnTimePicked.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;
using Android.Support.V4.App;
using Conference.Helpers;

namespace Conference.Screens.Fragments
{
    public class TimePickerFragment : Android.Support.V4.App.DialogFragment, TimePickerDialog.IOnTimeSetListener
    {
        const string TIME = "Time";

        /// <summary>
        /// Without a value the bundle has no TIME key, which makes OnCreateDialog fall back to the
        /// current time.
        /// </summary>
        public static TimePickerFragment NewInstance(long? unixTime = null)
        {
            var bundle = new Bundle();
            if (unixTime.HasValue)
                bundle.PutLong(TIME, unixTime.Value);

            return new TimePickerFragment()
            {
                Arguments = bundle
            };
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var time = DateTime.Now;
            if (Arguments != null)
            {
                // The default of 0 marks a missing key, so a stored value of 0 is also treated as
                // absent and the current time is used.
                var timeUnix = Arguments.GetLong(TIME, 0);
                if (timeUnix != 0L)
                    time = timeUnix.FromUnixToDateTime(true);
            }
            
            // The final true selects the 24-hour view; only hour and minute of the computed time
            // are used.
            return new TimePickerDialog(Activity, this, time.Hour, time.Minute, true);
        }

        public delegate void TimeSetEventHandler(int hour, int minute);
        
        public event TimeSetEventHandler OnTimePicked;
        
        public void OnTimeSet(TimePicker view, int hourOfDay, int minute)
        {
            // Passes the hour in the range 0–23 and the minute through unchanged; with no
            // subscriber (the dialog was recreated) the pick is ignored.
            OnTimePicked?.Invoke(hourOfDay, minute);
        }
    }
}
