using System.Collections.Generic;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Conference.Shared.Model;

namespace Conference.Adapters
{
	/// <summary>
	/// Shows log entries in the given order, each as its date and tag over its message; errors in
	/// red. A null Items list shows as an empty list.
	/// </summary>
	public class LogAdapter : RecyclerView.Adapter
	{
		private List<Log> _items;
		public List<Log> Items
		{
			get => _items;
			set
			{
				_items = value;
				this.NotifyDataSetChanged();
			}
		}

		public override int ItemCount => _items?.Count ?? 0;

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.log_row, parent, false);
			return new ViewHolder(view);
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			var item = _items[position];
			var itemHolder = holder as ViewHolder;
			itemHolder.Title.Text = string.IsNullOrWhiteSpace(item.Tag) ? item.DateFormatted : item.DateFormatted + " - " + item.Tag;
			itemHolder.Title.SetTextColor(item.IsError ? Color.Red : Color.Black);
			itemHolder.Message.Text = item.Message;
		}

		public class ViewHolder : RecyclerView.ViewHolder
		{
			public TextView Title { get; set; }
			public TextView Message { get; set; }

			public ViewHolder(View rootView)
				: base(rootView)
			{
				Title = rootView.FindViewById<TextView>(Resource.Id.txtLogTitle);
				Message = rootView.FindViewById<TextView>(Resource.Id.txtLogMessage);
			}
		}
	}
}
