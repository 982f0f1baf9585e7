/*
 * Adapts a list of int reminder values for an adapter view, showing each one as text from
 * Schedule.GetReminderText and using its position as the item id.
 */
using System.Collections.Generic;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Conference.Shared.Model;

namespace Conference.Adapters
{
    public class ReminderAdapter : BaseAdapter<int>
    {
        /// <summary>
        /// Holds the list passed to the constructor, not a copy; a null list gives Count 0.
        /// </summary>
        public List<int> Values { get; private set; }
        public ReminderAdapter(List<int> values)
        {
            Values = values;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override int this[int index]
        {
            get { return Values[index]; }
        }

        public override int Count { get { return Values?.Count ?? 0; } }

        /// <summary>
        /// Reuses convertView when present and otherwise inflates the single-text layout; the row
        /// text comes from Schedule.GetReminderText for the value at that position.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View v = convertView;

            if (v == null)
            {
                LayoutInflater li = (LayoutInflater)parent.Context.GetSystemService(Android.Content.Context.LayoutInflaterService);
                v = li.Inflate(Resource.Layout.ListItemText, null);
            }

            TextView txt = v.FindViewById<TextView>(Android.Resource.Id.Text1);

            int value = this.Values[position];
            txt.Text = Schedule.GetReminderText(value);

            return v;
        }
    }
}
