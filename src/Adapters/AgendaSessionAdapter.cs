/*
 * Binds a list of agenda session view models to recycled rows of the cell_agenda_session layout
 * and reports row taps through one event. Setting Items replaces the list and redraws every row,
 * and the row count is zero while the list is null. Each bind fills the time range, title, stream
 * and sponsor and colours the stripe. It then consults two virtual hooks, ShowStream and
 * BindHeader, which a subclass overrides to move the stream name from the row into a header above
 * it.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Conference.Shared.ViewModel;

namespace Conference.Adapters
{
    /// <summary>
    /// Agenda rows grouped by session: the block's time, session, stream and sponsor, in the
    /// session's colour. A tap raises OnItemClick with the row view as sender.
    /// </summary>
    public class AgendaSessionAdapter : RecyclerView.Adapter
    {
        public class ViewHolder : RecyclerView.ViewHolder
        {
            public TextView StreamHeader { get; }
            public View Stripe { get; }
            public TextView Time { get; }
            public TextView Title { get; }
            public TextView Stream { get; }
            public TextView Sponsor { get; }

            public ViewHolder(View rootView) : base(rootView)
            {
                StreamHeader = rootView.FindViewById<TextView>(Resource.Id.stream_header);
                Stripe = rootView.FindViewById<View>(Resource.Id.session_stripe);
                Time = rootView.FindViewById<TextView>(Resource.Id.session_time);
                Title = rootView.FindViewById<TextView>(Resource.Id.session_title);
                Stream = rootView.FindViewById<TextView>(Resource.Id.session_stream);
                Sponsor = rootView.FindViewById<TextView>(Resource.Id.session_sponsor);
            }
        }

        public event EventHandler OnItemClick;

        private List<AgendaSessionViewModel> items;
        public List<AgendaSessionViewModel> Items
        {
            get => items;
            set
            {
                items = value;
                NotifyDataSetChanged();
            }
        }

        public override int ItemCount => items?.Count ?? 0;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var rootView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.cell_agenda_session, parent, false);
            // The handler is attached once per created view, not on every bind, so a recycled row
            // keeps a single handler; listeners get the row view, not a position.
            rootView.Click += (sender, e) => OnItemClick?.Invoke(sender, e);
            return new ViewHolder(rootView);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Indexes the list directly, since binding is only asked for positions below
            // ItemCount, which is zero while items is null.
            var item = items[position];
            var vh = (ViewHolder)holder;
            var context = vh.ItemView.Context;

            // For example StartFormatted "09:00" and EndFormatted "09:45" give "09:00 - 09:45".
            vh.Time.Text = string.Format("{0} - {1}", item.StartFormatted, item.EndFormatted);
            vh.Title.Text = item.SessionTitle;
            vh.Stream.Text = item.StreamTitle;
            // Hidden when the subclass turns ShowStream off or the stream title is blank, so an
            // empty label takes no space.
            vh.Stream.Visibility = ShowStream && !string.IsNullOrWhiteSpace(item.StreamTitle) ? ViewStates.Visible : ViewStates.Gone;
            // Cleared for a blank sponsor so a recycled row drops the previous item's line;
            // otherwise the resource string serves as the format and the sponsor title fills it.
            vh.Sponsor.Text = string.IsNullOrWhiteSpace(item.SponsorTitle) ? null : string.Format(context.GetString(Resource.String.agenda_sponsored_by), item.SponsorTitle);
            vh.Sponsor.Visibility = string.IsNullOrWhiteSpace(item.SponsorTitle) ? ViewStates.Gone : ViewStates.Visible;
            // A colour that does not parse leaves the stripe as it was.
            try
            {
                vh.Stripe.SetBackgroundColor(Color.ParseColor(item.SessionColor));
            }
            catch
            {
            }
            // Runs after the row is filled; the base version hides the header on every row.
            BindHeader(vh, item);
        }

        /// <summary>Whether a row names its stream; the stream grouping shows it as a header instead.</summary>
        protected virtual bool ShowStream => true;

        protected virtual void BindHeader(ViewHolder holder, AgendaSessionViewModel item)
        {
            holder.StreamHeader.Visibility = ViewStates.Gone;
        }
    }
}
