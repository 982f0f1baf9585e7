/*
 * Binds a list of notes to RecyclerView rows showing each note's title and content, and forwards
 * row clicks through OnItemClick with the clicked row view as sender. Assigning Items replaces the
 * list and redraws all rows, and there is no filtering.
 */
using System;
using System.Collections.Generic;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Conference.Shared.Model;

namespace Conference.Adapters
{
	public class NoteAdapter : RecyclerView.Adapter
	{
		private List<Note> _items;
		public List<Note> Items
		{
			get => _items;
			set
			{
				_items = value;
				this.NotifyDataSetChanged();
			}
		}
		
		public event ItemClickEventHandler OnItemClick;

		public override int ItemCount
		{
			get
			{
				// A null list shows as an empty list instead of failing.
				if (_items == null) return 0;
				return _items.Count;
			}
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.note_row, parent, false);
			view.Click += View_Click;
			return new ViewHolder(view);
		}
		
		void View_Click(object sender, EventArgs e)
		{
			if (OnItemClick != null)
				OnItemClick(sender, e);
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			var item = Items[position];
			var itemHolder = holder as ViewHolder;
			itemHolder.Title.Text = item.Title;
			itemHolder.Content.Text = item.Content;
		}

		public class ViewHolder : RecyclerView.ViewHolder
		{
			public TextView Title { get; set; }
			public TextView Content { get; set; }

			public ViewHolder(View rootView)
				: base(rootView)
			{
				Title = rootView.FindViewById<TextView>(Resource.Id.title);
				// The content text goes into the view with id code in note_row.
				Content = rootView.FindViewById<TextView>(Resource.Id.code);
			}
		}

		public delegate void ItemClickEventHandler(object sender, EventArgs e);
	}
}
