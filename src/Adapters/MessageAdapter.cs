/*
 * Feeds a RecyclerView chat list from a list of MessageViewModel items, binding each row's text,
 * time label, avatar, bubble background and delivery status. How a row looks depends on its
 * neighbours: the time label hides when the previous message is under five minutes older, and the
 * bubble background changes with whether adjacent messages come from the same side. Items, Add and
 * Remove recompute the last delivered and last seen positions before notifying, and
 * OnBindViewHolder reads those positions to decide which own message shows a status. Click
 * handlers are attached once per holder, find the tapped row through the ViewHolder stored in the
 * item view's Tag, and then raise the adapter's events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Text.Util;
using Android.Views;
using Android.Widget;
using Conference.Shared.Model;
using Conference.Shared.ViewModel;
using Java.Lang;
using Debug = System.Diagnostics.Debug;

namespace Conference.Adapters
{
    /// <summary>
    /// Span whose click only forwards the tapped view to the Click delegate; with no delegate set,
    /// a click does nothing.
    /// </summary>
    internal class EvaluationFormSpan : ClickableSpan
    {
        public Action<View> Click;

        public override void OnClick(View widget)
        {
            Click?.Invoke(widget);
        }
    }

    /// <summary>
    /// Row positions are indexes into Items, and the date and background rules compare each row
    /// with its neighbours at position - 1 and position + 1.
    /// </summary>
    public class MessageAdapter : RecyclerView.Adapter
    {
        public delegate void EvaluationClickEventHandler();
        public delegate void ResendMessageEventHandler(MessageViewModel message);
        public delegate void ScheduleClickEventHandler(MessageViewModel message);

        /// <summary>
        /// Evaluation is raised from the clickable evaluation span, resend from a tap on a row's
        /// wrapper, and schedule from a tap on the Schedule view, which is visible only on other
        /// people's Schedule-type messages.
        /// </summary>
        public event EvaluationClickEventHandler OnEvaluationClick;
        public event ResendMessageEventHandler OnResendMessage;
        public event ScheduleClickEventHandler OnScheduleClick;

        /// <summary>
        /// Minimum gap in minutes to the previous message for the time label to show again; for
        /// example, 10:00 then 10:03 hides the second label, while 10:00 then 10:07 shows it.
        /// </summary>
        private const int SHOW_DATE_DURATION_MINUTES = 5;

        private List<MessageViewModel> _items;

        public List<MessageViewModel> Items
        {
            get { return _items; }
            // The status positions are recomputed before the full rebind is requested, so every
            // rebound row already sees the new values.
            set
            {
                _items = value;
                CalculateStatusPositions();
                NotifyDataSetChanged();
            }
        }

        public bool IsMultiChat { get; set; }

        /// <summary>
        /// Indexes of the last own message with Seen status and with Delivered status, or -1 when
        /// there is none or the newest message is not the user's own; CalculateStatusPositions
        /// keeps them in step with _items.
        /// </summary>
        private int lastSeenPosition = -1;
        private int lastDeliveryPosition = -1;

        /// <summary>
        /// Caches the row's child views so binding does not repeat FindViewById; Wrapper and
        /// Schedule also carry the click handlers.
        /// </summary>
        private class ViewHolder : RecyclerView.ViewHolder
        {
            public TextView Date { get; set; }
            public TextView Message { get; set; }
            public TextView Schedule { get; set; }
            public TextView Sender { get; set; }
            public TextView Status { get; set; }
            public FFImageLoading.Views.ImageViewAsync RightImage { get; set; }
            public FFImageLoading.Views.ImageViewAsync LeftImage { get; set; }
            public RelativeLayout Wrapper { get; set; }

            public ViewHolder(View rootView) : base(rootView)
            {
                Date = rootView.FindViewById<TextView>(Resource.Id.TextView_Date);
                Message = rootView.FindViewById<TextView>(Resource.Id.TextView_Message);
                Schedule = rootView.FindViewById<TextView>(Resource.Id.TextView_Schedule);
                Sender = rootView.FindViewById<TextView>(Resource.Id.TextView_Sender);
                Status = rootView.FindViewById<TextView>(Resource.Id.TextView_Status);
                RightImage = rootView.FindViewById<FFImageLoading.Views.ImageViewAsync>(Resource.Id.ImageView_Right);
                LeftImage = rootView.FindViewById<FFImageLoading.Views.ImageViewAsync>(Resource.Id.ImageView_Left);
                Wrapper = rootView.FindViewById<RelativeLayout>(Resource.Id.Wrapper);
            }
        }

        public MessageAdapter()
        {
            _items = new List<MessageViewModel>();
        }

        /// <summary>
        /// Appends a message, recomputes the status positions, notifies the insert and scrolls to
        /// the new last row; the recyclerView argument is used only for that scroll.
        /// </summary>
        public void Add(MessageViewModel message, RecyclerView recyclerView)
        {
            _items.Add(message);
            CalculateStatusPositions();
            int position = ItemCount - 1;
            NotifyItemInserted(position);
            recyclerView.ScrollToPosition(position);
        }

        public void Remove(MessageViewModel message)
        {
            // The index is taken before removal, because afterwards the message can no longer be
            // found in the list.
            int position = _items.IndexOf(message);
            _items.Remove(message);
            CalculateStatusPositions();
            NotifyItemRemoved(position);
            // Rows from the removed position on are rebound, because their time label, bubble
            // background and status depend on the neighbour that moved.
            NotifyItemRangeChanged(position, Items.Count);
        }

        /// <summary>
        /// Positions are computed only while the newest message is the user's own; once someone
        /// else posts last, both reset to -1 and no own message shows a status. Example: own
        /// messages Delivered, Seen, Delivered at 0, 1, 2 give lastSeenPosition 1 and
        /// lastDeliveryPosition 2, so rows 1 and 2 each show their status.
        /// </summary>
        private void CalculateStatusPositions()
        {          
            if (_items?.Count > 0 && _items[Items.Count - 1].IsMyMessage)
            {
                lastDeliveryPosition = _items.FindLastIndex(x => x.IsMyMessage && x.Status == RecipientStatus.Delivered);
                lastSeenPosition = _items.FindLastIndex(x => x.IsMyMessage && x.Status == RecipientStatus.Seen);
            } else
            {
                lastDeliveryPosition = -1;
                lastSeenPosition = -1;
            }
        }

        public override int ItemCount { get { return _items?.Count ?? 0; } }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ListMessageItem, parent, false);
            var viewHolder = new ViewHolder(itemView);
            // Handlers are attached once per created holder rather than on each bind, so recycling
            // a holder does not stack duplicate subscriptions.
            viewHolder.Wrapper.Click += Wrapper_Click;
            viewHolder.Schedule.Click += Schedule_Click;

            return viewHolder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = holder as ViewHolder;

            // The click handlers read this Tag to map a tapped view back to its holder and its
            // adapter position.
            viewHolder.ItemView.Tag = viewHolder;

            var message = this.Items[position];
            var prevMessage = position > 0 ? this.Items[position - 1] : null;
            var nextMessage = position + 1 < this.Items.Count ? this.Items[position + 1] : null;

            if (!string.IsNullOrWhiteSpace(message.Text))
            {
                MakeClickableLinks(viewHolder.Message, message);
            }
            else
            {
                // Whitespace-only or empty text clears the view, so a recycled row does not keep
                // the text of an older message.
                viewHolder.Message.Text = string.Empty;
            }

            // A message without a Date gets no time label, and for the background choice below
            // this counts as a hidden label.
            if (message.Date == null)
            {
                viewHolder.Date.Text = string.Empty;
                viewHolder.Date.Visibility = ViewStates.Gone;
            }
            else
            {
                // set date
                var date = message.DateUnix.FromUnixToLocalTime();
                // Messages from today show only the time, while older ones show date and time
                // through the general "g" format.
                if (date.Date == DateTime.Now.Date)
                    viewHolder.Date.Text = date.ToShortTimeString();
                else
                    viewHolder.Date.Text = string.Format("{0:g}", date);

                // The label is shown on the first row, after a previous message with no Date, or
                // when the gap to the previous message reaches SHOW_DATE_DURATION_MINUTES.
                if (position > 0)
                {
                    if (prevMessage.Date != null)
                    {
                        // The gap is measured on the Date values, while the label text comes from
                        // DateUnix.
                        var diff = (message.Date.Value - prevMessage.Date.Value).TotalMinutes;
                        if (diff < SHOW_DATE_DURATION_MINUTES)
                        {
                            viewHolder.Date.Visibility = ViewStates.Gone;
                        }
                        else
                        {
                            viewHolder.Date.Visibility = ViewStates.Visible;
                        }
                    }
                    else
                    {
                        viewHolder.Date.Visibility = ViewStates.Visible;
                    }
                }
                else
                {
                    viewHolder.Date.Visibility = ViewStates.Visible;
                }
            }

            // Own messages align right, with the right avatar, white text and no schedule view.
            if (message.IsMyMessage)
            {
                SetImage(viewHolder.RightImage, message.PictureLocalPath);
                viewHolder.RightImage.Visibility = ViewStates.Visible;
                viewHolder.LeftImage.Visibility = ViewStates.Gone;
                viewHolder.Schedule.Visibility = ViewStates.Gone;

                // Box2 is used when this own message follows another own message with no time
                // label between them, and Box1 when it starts a new run.
                if (prevMessage != null && prevMessage.IsMyMessage == message.IsMyMessage && viewHolder.Date.Visibility == ViewStates.Gone)
                {
                    viewHolder.Message.SetBackgroundResource(Resource.Drawable.Box2);
                }
                else
                {
                    viewHolder.Message.SetBackgroundResource(Resource.Drawable.Box1);
                }

                viewHolder.Message.SetTextColor(Color.White);

                viewHolder.Sender.Visibility = ViewStates.Gone;
                viewHolder.Sender.Gravity = GravityFlags.Right;
                viewHolder.Wrapper.SetGravity(GravityFlags.Right);
                viewHolder.Status.Gravity = GravityFlags.Right;

                // Status text appears on at most two own rows: the last Seen one, and the last
                // Delivered one only when it is newer than the last Seen one.
                if (IsMultiChat) // no status in multiChats
                {
                    viewHolder.Status.Visibility = ViewStates.Gone;
                }
                else if (position == lastSeenPosition)
                {
                    viewHolder.Status.Text = GetStatus(viewHolder.Status.Context, message.Status);
                    viewHolder.Status.Visibility = ViewStates.Visible;
                }
                else if (lastSeenPosition < lastDeliveryPosition && position == lastDeliveryPosition)
                {
                    viewHolder.Status.Text = GetStatus(viewHolder.Status.Context, message.Status);
                    viewHolder.Status.Visibility = ViewStates.Visible;
                }
                else
                {
                    viewHolder.Status.Visibility = ViewStates.Gone;
                }

                // Mutate gives this view its own drawable state, so lowering the alpha here does
                // not fade other rows that share the same background resource; alpha 80 of 255
                // marks a message that is not yet sent or whose send failed.
                if (message.WasSent && !message.HasSendFailed)
                {
                    viewHolder.Message.Background.Mutate().SetAlpha(255);
                }
                else
                {
                    viewHolder.Message.Background.Mutate().SetAlpha(80);
                }
            }
            else
            {
                // Messages from others align left, with the left avatar, dark gray text and no
                // status; the Schedule view appears only for MessageType.Schedule.
                SetImage(viewHolder.LeftImage, message.PictureLocalPath);
                viewHolder.RightImage.Visibility = ViewStates.Gone;
                viewHolder.LeftImage.Visibility = ViewStates.Visible;

                viewHolder.Schedule.Visibility = ViewStates.Gone;
                if (message.MessageType == MessageType.Schedule)
                {
                    viewHolder.Schedule.Visibility = ViewStates.Visible;
                }

                // Unlike the check for own messages, this one looks at the next message: Box4 when
                // the next message is also from someone else and this row's time label is hidden,
                // and Box3 otherwise.
                if (nextMessage != null && nextMessage.IsMyMessage == message.IsMyMessage && viewHolder.Date.Visibility == ViewStates.Gone)
                {
                    viewHolder.Message.SetBackgroundResource(Resource.Drawable.Box4);
                }
                else
                {
                    viewHolder.Message.SetBackgroundResource(Resource.Drawable.Box3);
                }

                viewHolder.Message.SetTextColor(Color.DarkGray);

                viewHolder.Status.Visibility = ViewStates.Gone;
                viewHolder.Sender.Gravity = GravityFlags.Left;
                viewHolder.Wrapper.SetGravity(GravityFlags.Left);
                viewHolder.Status.Gravity = GravityFlags.Left;

                // Sender names are shown only in multi chats, and on this side only.
                if (IsMultiChat)
                {
                    viewHolder.Sender.Visibility = ViewStates.Visible;
                    viewHolder.Sender.Text = message.Sender;
                }
                else
                {
                    viewHolder.Sender.Visibility = ViewStates.Gone;
                }
            }
        }

        /// <summary>
        /// Loads the avatar as a circle downsampled to 40 by 40 dip. With a path, the file is
        /// loaded while the compiled resource "head", also made circular through
        /// TransformPlaceholders, shows during loading; without a path, that resource is loaded
        /// directly.
        /// </summary>
        private void SetImage(FFImageLoading.Views.ImageViewAsync imageView, string picturePath)
        {
            if (!string.IsNullOrWhiteSpace(picturePath))
            {
                FFImageLoading.ImageService.Instance
                    .LoadFile(picturePath)
                    .DownSampleInDip(40, 40)
                    .LoadingPlaceholder("head", FFImageLoading.Work.ImageSource.CompiledResource)
                    .TransformPlaceholders()
                    .Transform(new FFImageLoading.Transformations.CircleTransformation())
                    .Into(imageView);
            }
            else
            {
                FFImageLoading.ImageService.Instance
                    .LoadCompiledResource("head")
                    .DownSampleInDip(40, 40)
                    .Transform(new FFImageLoading.Transformations.CircleTransformation())
                    .Into(imageView);
            }
        }

        /// <summary>
        /// Only a message whose UserID equals Settings.UserID can get the evaluation link, and then
        /// only the first "#evaluation" in its text becomes a span that raises OnEvaluationClick.
        /// </summary>
        private void MakeClickableLinks(TextView txt, MessageViewModel message)
        {
            if (Shared.Helpers.Settings.UserID == message.UserID)
            {
                int evaluationStart = message.Text.IndexOf("#evaluation");
                if (evaluationStart != -1)
                {
                    var evaluationFormSpan = new EvaluationFormSpan();
                    evaluationFormSpan.Click += (View v) => OnEvaluationClick?.Invoke();

                    var spannableString = new SpannableString(message.Text);
                    spannableString.SetSpan(evaluationFormSpan, evaluationStart, evaluationStart + "#evaluation".Length, SpanTypes.ExclusiveExclusive);

                    txt.TextFormatted = spannableString;
                    // LinkMovementMethod is needed for taps on the span to reach its OnClick.
                    txt.MovementMethod = LinkMovementMethod.Instance;
                    // Returning here skips Linkify, so a message with the evaluation span gets no
                    // other links.
                    return;
                }
            }

            // All other text is set plainly, and Linkify turns web URLs, phone numbers and email
            // addresses into links.
            txt.Text = message.Text;
            Linkify.AddLinks(txt, MatchOptions.WebUrls | MatchOptions.PhoneNumbers | MatchOptions.EmailAddresses);
        }

        /// <summary>
        /// Maps a status to its localized string; None and any unlisted value give empty text.
        /// </summary>
        private string GetStatus(Context context, RecipientStatus status)
        {
            switch (status)
            {
                case RecipientStatus.Delivered:
                    return context.GetString(Resource.String.Recipientstatus_status_delivered);
                case RecipientStatus.Seen:
                    return context.GetString(Resource.String.Recipientstatus_status_seen);
                case RecipientStatus.None:
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// The Schedule view is expected three levels below the item view, whose Tag holds the
        /// ViewHolder set during binding. An AdapterPosition below zero means the row has no
        /// current position, for example while it is being removed, and the click is then ignored.
        /// </summary>
        private void Schedule_Click(object sender, EventArgs e)
        {
            if (!(sender is TextView))
                return;

            var button = sender as TextView;

            var viewParent = button?.Parent?.Parent?.Parent as View;
            if (viewParent != null)
            {
                var viewHolder = viewParent.Tag as ViewHolder;
                if (viewHolder == null || viewHolder.AdapterPosition < 0)
                    return;
                var message = this.Items[viewHolder.AdapterPosition];
                OnScheduleClick?.Invoke(message);
            }
        }

        /// <summary>
        /// The wrapper's direct parent is the item view. A tap on any row raises OnResendMessage
        /// with that row's message, whatever its send state.
        /// </summary>
        private void Wrapper_Click(object sender, EventArgs e)
        {
            if (!(sender is RelativeLayout))
                return;

            var wrapper = sender as RelativeLayout;

            var viewParent = wrapper.Parent as View;
            if (viewParent != null)
            {
                var viewHolder = viewParent.Tag as ViewHolder;
                if (viewHolder == null || viewHolder.AdapterPosition < 0)
                    return;
                var message = this.Items[viewHolder.AdapterPosition];
                OnResendMessage?.Invoke(message);
            }
        }
    }
}
