/*
 * Shows a list of Presentation objects as agenda cells in a RecyclerView, each with day, times,
 * title, speaker, room and a schedule button whose rotation shows whether the item is scheduled.
 * OnCreateViewHolder inflates a cell and subscribes its click handlers once per holder.
 * OnBindViewHolder fills the holder for a position and stores the holder in the cell's Tag. The
 * click handlers read that Tag back to find the holder's current AdapterPosition and raise
 * OnItemClick or OnChangeSchedule with the Presentation at that position. Setting Items replaces
 * the list and redraws every row.
 */
using Android.Content;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Conference.Shared.Helpers;
using Conference.Shared.Model;
using System;
using System.Collections.Generic;

namespace Conference.Adapters
{
    public class AgendaTimeAdapter : RecyclerView.Adapter
    {
        #region Public Classes, Delegates and Properties

        /// <summary>
        /// This adapter ViewHolder definition.
        /// </summary>
        public class ViewHolder : RecyclerView.ViewHolder
        {

            public TextView TimeStart { get; set; }
            public TextView TimeEnd { get; set; }
            public TextView Day { get; set; }
            public TextView PresentationTitle { get; set; }
            public TextView Speaker { get; set; }
            public TextView Location { get; set; }
            public ImageView ImgTimeIcon { get; set; }
            public ImageButton BtnSchedule { get; set; }
            public View LeftStripe { get; set; }

            /// <summary>
            /// Looks up each child view once per inflated cell, so binding a recycled holder only
            /// sets values and does no view searches.
            /// </summary>
            public ViewHolder(View rootView) : base(rootView)
            {
                Day = rootView.FindViewById<TextView>(Resource.Id.day);
                TimeStart = rootView.FindViewById<TextView>(Resource.Id.start_time);
                TimeEnd = rootView.FindViewById<TextView>(Resource.Id.end_time);
                PresentationTitle = rootView.FindViewById<TextView>(Resource.Id.presentation_title);
                Speaker = rootView.FindViewById<TextView>(Resource.Id.speaker_name);
                Location = rootView.FindViewById<TextView>(Resource.Id.room_location);
                ImgTimeIcon = rootView.FindViewById<ImageView>(Resource.Id.time_icon);
                BtnSchedule = rootView.FindViewById<ImageButton>(Resource.Id.btn_schedule);
                LeftStripe = rootView.FindViewById<View>(Resource.Id.left_sripe);
            }
        }

        public delegate void ItemClickEventHandler(Presentation presentation);
        public event ItemClickEventHandler OnItemClick;

        private List<Presentation> _items;
        public List<Presentation> Items
        {
            get => _items;
            set
            {
                // Only assignment triggers a refresh; adding to or removing from the current list
                // in place does not redraw the rows.
                _items = value;
                base.NotifyDataSetChanged();
            }
        }
        

        public string Timezone { get; set; }

        public delegate void ChangeScheduleEventHandler(ImageButton sender, Presentation presentation);
        public event ChangeScheduleEventHandler OnChangeSchedule;
        #endregion

        /// <summary>
        /// A null list counts as zero rows, so the adapter can be attached before Items is set.
        /// </summary>
        public override int ItemCount => _items == null ? 0 : _items.Count;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.From(parent.Context);
            // Passing the parent with attachToRoot false gives the cell the parent's layout params
            // while leaving the RecyclerView to add the view itself.
            var rootView = inflater.Inflate(Resource.Layout.cell_time_container, parent, false);

            var holder = new ViewHolder(rootView);

            // Subscribing here rather than in OnBindViewHolder keeps a recycled holder from
            // gaining a further handler on every bind; the item is looked up at click time
            // instead.
            holder.ItemView.Click += view_Click;
            holder.BtnSchedule.Click += btnSchedule_Click;

            return holder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            Presentation presentationItem = Items[position];
            ViewHolder viewHolder = holder as ViewHolder;

            viewHolder.Day.Text = DateHelper.FormatAgendaDay(presentationItem.StartDateEventLocal, presentationItem.EventDay);

            viewHolder.TimeStart.Text = presentationItem.StartFormatted;
            viewHolder.TimeEnd.Text = presentationItem.EndFormatted;
            viewHolder.PresentationTitle.Text = presentationItem.Title;
            viewHolder.Speaker.Text = presentationItem.Speaker;
            viewHolder.Location.Text = presentationItem.LocationTitle;

            viewHolder.BtnSchedule.Tag = position;
            // Breaks and networking items get no schedule button, and Gone also removes the space
            // it would take.
            if (presentationItem.IsBreak || presentationItem.IsNetworkOpportunity)
                viewHolder.BtnSchedule.Visibility = ViewStates.Gone;
            else
            {
                // A recycled holder may have been hidden by an earlier break row, so visibility is
                // reset for every schedulable item.
                viewHolder.BtnSchedule.Visibility = ViewStates.Visible;

                // A duration of 0 sets the final angle at once, 45 degrees when scheduled and 0
                // when not, so rows bound while scrolling do not animate.
                if (presentationItem.IsScheduled)
                    AnimateScheduleButtonToRemove(viewHolder.BtnSchedule, 0);
                else
                    AnimateScheduleButtonToAdd(viewHolder.BtnSchedule, 0);
            }


            if (presentationItem.Session != null)
            {
                // Color.ParseColor throws on a string it cannot read; the empty catch then leaves
                // the stripe and icon tints as they were.
                try
                {
                    var color = Color.ParseColor(presentationItem.Session.Color);
                    viewHolder.LeftStripe.SetBackgroundColor(color);
                    viewHolder.BtnSchedule.SetColorFilter(color);
                    viewHolder.ImgTimeIcon.SetColorFilter(color);
                }
                catch { }

            }


            // view_Click and btnSchedule_Click read this Tag to get back from the clicked view to
            // its holder.
            viewHolder.ItemView.Tag = viewHolder;
        }


        void view_Click(object sender, EventArgs e)
        {
            View v = sender as View;
            if (v == null) return;

            ViewHolder holder = v.Tag as ViewHolder;
            if (holder == null) return;

            // AdapterPosition can be negative while the holder is not bound to an item; the bounds
            // check stops such clicks from indexing Items.
            if (holder.AdapterPosition >= 0 && holder.AdapterPosition < Items.Count)
                OnItemClick.Invoke(Items[holder.AdapterPosition]);
        }

        void btnSchedule_Click(object sender, EventArgs e)
        {
            // The cell root holding the holder Tag is reached as the button's grandparent, so this
            // depends on the nesting in cell_time_container; with a different nesting the Tag
            // lookup fails and the click is ignored.
            View v = ((AppCompatImageButton)sender).Parent.Parent as View;
            if (v == null) return;

            ViewHolder holder = v.Tag as ViewHolder;
            if (holder == null) return;

            if (holder.AdapterPosition >= 0 && holder.AdapterPosition < Items.Count)
                OnChangeSchedule.Invoke(sender as AppCompatImageButton, Items[holder.AdapterPosition]);
        }

        /// <summary>
        /// Rotates the button from 0 to 45 degrees around its centre (0.5 of its own width and
        /// height); FillAfter keeps the 45-degree angle after the animation ends. The 900 ms
        /// default is for a visible toggle, while binding passes 0.
        /// </summary>
        public void AnimateScheduleButtonToRemove(Android.Widget.ImageButton btnSchedule, long duration = 900)
        {
            Android.Views.Animations.RotateAnimation animation = new global::Android.Views.Animations.RotateAnimation(0, 45,
                                                            Android.Views.Animations.Dimension.RelativeToSelf, 0.5f,
                                                            Android.Views.Animations.Dimension.RelativeToSelf, 0.5f);
            animation.Duration = duration;
            animation.FillAfter = true;
            btnSchedule.StartAnimation(animation);
        }
        /// <summary>
        /// The reverse of AnimateScheduleButtonToRemove, rotating from 45 back to 0 degrees about
        /// the centre and holding the final angle.
        /// </summary>
        public void AnimateScheduleButtonToAdd(Android.Widget.ImageButton btnSchedule, long duration = 900)
        {
            Android.Views.Animations.RotateAnimation animation = new global::Android.Views.Animations.RotateAnimation(45, 0,
                                                            Android.Views.Animations.Dimension.RelativeToSelf, 0.5f,
                                                            Android.Views.Animations.Dimension.RelativeToSelf, 0.5f);
            animation.Duration = duration;
            animation.FillAfter = true;
            btnSchedule.StartAnimation(animation);
        }
    }
}
