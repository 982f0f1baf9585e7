/*
 * Binds a list of schedule entries to RecyclerView rows inflated from cell_schedule and reports
 * taps through two events. OnCreateViewHolder wires the click handlers once per holder.
 * OnBindViewHolder fills each row's text and colors and stores the holder in the row's Tag. The
 * handlers read that Tag back and use AdapterPosition to look up the tapped item. Assigning Items
 * refreshes every row, while Remove takes out a single row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Conference.Shared.ViewModel;

using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Conference.Shared.Helpers;
using Conference.Shared.Services;

namespace Conference.Adapters
{
	public class ScheduleAdapter : RecyclerView.Adapter
    {
        List<ScheduleViewModel> _items;
        /// <summary>
        /// The setter calls NotifyDataSetChanged, so assigning a new list rebinds every visible
        /// row; changing the list in place, other than through Remove, sends no notification.
        /// </summary>
        public List<ScheduleViewModel> Items 
        { 
            get
            {
                return _items;
            }
            set
            {
                _items = value;
                NotifyDataSetChanged();
            }
        }

        public event ItemClickEventHandler OnItemClick;
        public event ScheduleEventHandler OnRemoveFromSchedule;

        public void Remove (ScheduleViewModel schedule)
        {
            // The index is read before removal because it is the position the RecyclerView must be
            // told about.
            var index = _items.IndexOf(schedule);
            _items.Remove(schedule);
            NotifyItemRemoved(index);
            // Rebinds the rows from the removed index on, since they shift up one position. For
            // example, removing index 2 of 5 rebinds from position 2 onward with the new count of
            // 4.
            NotifyItemRangeChanged(index, Items.Count);
        }

        public override int ItemCount {
			get {
                // Returns 0 while no list has been assigned, so the list shows no rows instead of
                // reading Count on null.
                if (_items == null) 
                    return 0;
                
				return _items.Count;
			}
		}

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var rootView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.cell_schedule, parent, false);

            var vh = new ViewHolder(rootView);

            // Handlers are attached here rather than in OnBindViewHolder, so a recycled holder
            // keeps exactly one subscription per event.
            vh.ItemView.Click += view_Click;
            vh.BtnSchedule.Click += btnSchedule_Click;

            AnimateScheduleButtonToRemove(vh.BtnSchedule);

            return vh;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = Items[position];
            var vh = holder as ViewHolder;

            vh.Day.Text = DateHelper.FormatAgendaDay(item.DateFrom, item.EventDay);
            vh.TimeStart.Text = item.FromFormatted;
            vh.TimeEnd.Text = item.ToFormatted;
            vh.PresentationTitle.Text = item.Title;
            vh.Speaker.Text = item.Speaker;
            vh.Location.Text = item.Location;
            // The click handlers do not read this Tag; they use AdapterPosition instead.
            vh.BtnSchedule.Tag = position;
            // ParseColor throws on a color string it cannot parse. The empty catch leaves the
            // stripe and icons with whatever colors the view already had, which may come from an
            // earlier item on a recycled row.
            try
            {
                var color = Android.Graphics.Color.ParseColor (item.Color);
                vh.LeftStripe.SetBackgroundColor (color);
                vh.BtnSchedule.SetColorFilter (color);
                vh.ImgTimeIcon.SetColorFilter (color);
            }
            catch
            {
            }
            // Applied on every bind as well as at creation.
            AnimateScheduleButtonToRemove(vh.BtnSchedule);
            // view_Click reads the holder back from this Tag. btnSchedule_Click also reads it,
            // through the button's grandparent.
            vh.ItemView.Tag = vh;
        }

        void view_Click(object sender, EventArgs e)
        {
            var holder = (sender as View).Tag as ViewHolder;
            
            // AdapterPosition is negative while the row has no valid position, for example during
            // removal; such taps are ignored.
            if (OnItemClick != null && holder.AdapterPosition >= 0)
                OnItemClick(Items[holder.AdapterPosition]);
        }

        void btnSchedule_Click(object sender, EventArgs e)
        {
            // Relies on the button sitting exactly two levels below the row's root view, whose Tag
            // holds the holder.
            var holder = ((sender as AppCompatImageButton).Parent.Parent as View).Tag as ViewHolder;
            // AdapterPosition can lag behind Items after a removal, or be -1 while the row is
            // removed. A position outside the list is logged instead of indexing out of range.
            if (holder.AdapterPosition >= 0 && holder.AdapterPosition < Items.Count)
                OnRemoveFromSchedule(Items[holder.AdapterPosition]);
            else
                LogService.Error(this, $"Adapter position: {holder.AdapterPosition}, Item count: {Items.Count}", null);
        }

        public void AnimateScheduleButtonToRemove(ImageButton btnSchedule)
        {
            // Rotates 45 degrees around the button's center. A zero duration with FillAfter leaves
            // the button in its rotated end state at once.
            var anim = new RotateAnimation(0, 45,
                Dimension.RelativeToSelf, 0.5f, Dimension.RelativeToSelf, 0.5f);
            anim.Duration = 0;
            anim.FillAfter = true;
            btnSchedule.StartAnimation(anim);
        }

		/// <summary>
		/// Caches the row's child views, so the FindViewById lookups happen once per inflated row
		/// rather than on every bind.
		/// </summary>
		public class ViewHolder : RecyclerView.ViewHolder
        {
            public Android.Widget.TextView TimeStart { get; set; }
            public Android.Widget.TextView TimeEnd { get; set; }
            public Android.Widget.TextView Day { get; set; }
            public Android.Widget.TextView PresentationTitle { get; set; }
            public Android.Widget.TextView Speaker { get; set; }
            public Android.Widget.TextView Location { get; set; }
            public Android.Widget.ImageView ImgTimeIcon { get; set; }
            public ImageButton BtnSchedule { get; set; }
            public View LeftStripe { get; set; }

            public ViewHolder (View rootView) : base (rootView)
            {
                Day = rootView.FindViewById<Android.Widget.TextView> (Resource.Id.tv_date);
                TimeStart = rootView.FindViewById<Android.Widget.TextView> (Resource.Id.tv_date_start_time);
                TimeEnd = rootView.FindViewById<Android.Widget.TextView> (Resource.Id.tv_date_end_time);
                PresentationTitle = rootView.FindViewById<Android.Widget.TextView> (Resource.Id.tv_title);
                Speaker = rootView.FindViewById<Android.Widget.TextView> (Resource.Id.tv_speaker);
                Location = rootView.FindViewById<Android.Widget.TextView> (Resource.Id.tv_place);
                ImgTimeIcon = rootView.FindViewById<ImageView>(Resource.Id.img_time);
                BtnSchedule = rootView.FindViewById<ImageButton>(Resource.Id.btn_schedule); 
                LeftStripe = rootView.FindViewById<View>(Resource.Id.left_stripe);
            }
		}

        /// <summary>
        /// Both event handlers receive the view model of the tapped row.
        /// </summary>
        public delegate void ItemClickEventHandler(ScheduleViewModel presentation);
        public delegate void ScheduleEventHandler(ScheduleViewModel presentation);
    }
}
