/*
 * Shows the system date picker as a dialog and reports the chosen date through the OnDatePicked
 * event. The starting date is an optional Unix time converted into an optional time zone, or the
 * current local date when no time is given.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;
using Conference.Helpers;
using Conference.Shared.Services;
using Conference.Adapters;
using Conference.Shared.Model;

namespace Conference.Screens.Fragments
{
	public class DatePickerFragment : Android.Support.V4.App.DialogFragment, DatePickerDialog.IOnDateSetListener
	{
		private const string DATE = "date";
		private const string TIMEZONE = "timezone";

		public static DatePickerFragment NewInstance(long? unixTime = null, string timeZone = null)
		{
			var args = new Bundle();

			// Only values that are present are stored. A missing key reads back as 0, and the
			// check in OnCreateDialog relies on that.
			if (unixTime.HasValue)
				args.PutLong(DATE, unixTime.Value);

			if (!string.IsNullOrEmpty(timeZone))
				args.PutString(TIMEZONE, timeZone);

			return new DatePickerFragment { Arguments = args };
		}

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
		{
			var date = DateTime.Now;

			if (Arguments != null)
			{
				var unixTime = Arguments.GetLong(DATE);
				var timeZone = Arguments.GetString(TIMEZONE);
				// A Unix time of exactly 0 therefore counts as "not set" and falls back to the
				// current date.
				if (unixTime != 0)
					date = TimeZoneHelper.ConvertToTimeZone(unixTime, timeZone);
			}

			// DatePickerDialog takes a zero-based month, so December (12) is passed as 11.
			return new DatePickerDialog(Activity, this, date.Year, date.Month - 1, date.Day);
		}

        public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public delegate void DateSetEventHandler(DateTime date);

		public event DateSetEventHandler OnDatePicked;

		public void OnDateSet(DatePicker view, int year, int monthOfYear, int dayOfMonth)
		{
			// The picker reports a zero-based month, so 11 becomes December (12). With no
			// subscriber (the dialog was recreated) the pick is ignored.
			this.OnDatePicked?.Invoke(new DateTime(year, monthOfYear + 1, dayOfMonth));
		}
	}
}
