/*
 * Shows conversations as conversation_row rows with a title, the last message's text and time, and
 * a round picture loaded by FFImageLoading. Setting Items swaps the whole list and redraws. A null
 * list becomes an empty one, so ItemCount can read Count without a null check. Taps go out through
 * OnItemClick with the row view as sender.
 */
using System;
using System.Collections.Generic;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Conference.Shared.ViewModel;
using FFImageLoading;
using FFImageLoading.Transformations;
using FFImageLoading.Views;

namespace Conference.Adapters
{
    /// <summary>
    /// One row per conversation: the other side's picture and name, the last message and its time.
    /// </summary>
    public class ConversationAdapter : RecyclerView.Adapter
    {
        private List<ConversationListViewModel> _items = new List<ConversationListViewModel>();

        public List<ConversationListViewModel> Items
        {
            get => _items;
            set
            {
                _items = value ?? new List<ConversationListViewModel>();
                NotifyDataSetChanged();
            }
        }

        public event EventHandler OnItemClick;

        public override int ItemCount => _items.Count;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.conversation_row, parent, false);
            // Attached once per created view, so recycling a row does not add handlers.
            view.Click += (sender, e) => OnItemClick?.Invoke(sender, e);
            return new ViewHolder(view);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = _items[position];
            var viewHolder = (ViewHolder)holder;
            viewHolder.Title.Text = item.Title;
            // With no last message, both the text and the time are set to null rather than left
            // over from the recycled row's previous binding.
            viewHolder.Text.Text = item.LastMessage?.Text;
            viewHolder.Time.Text = item.LastMessage != null ? item.GetTime() : null;

            // Without a local picture a bundled image stands in: "envelope" for alert
            // conversations and "head" for the rest.
            var image = string.IsNullOrWhiteSpace(item.PictureLocalPath)
                ? ImageService.Instance.LoadCompiledResource(item.IsAlert ? "envelope" : "head")
                : ImageService.Instance.LoadFile(item.PictureLocalPath);
            // Downsampling to 40 by 40 dip before the circle crop decodes the picture at row size
            // rather than at the file's full size.
            image.DownSampleInDip(40, 40).Transform(new CircleTransformation()).Into(viewHolder.Image);
        }

        class ViewHolder : RecyclerView.ViewHolder
        {
            public ImageViewAsync Image { get; }
            public TextView Title { get; }
            public TextView Text { get; }
            public TextView Time { get; }

            public ViewHolder(View rootView) : base(rootView)
            {
                Image = rootView.FindViewById<ImageViewAsync>(Resource.Id.image);
                Title = rootView.FindViewById<TextView>(Resource.Id.name);
                Text = rootView.FindViewById<TextView>(Resource.Id.txtMessage);
                Time = rootView.FindViewById<TextView>(Resource.Id.txtTime);
            }
        }
    }
}
