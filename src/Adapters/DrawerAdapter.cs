/*
 * Renders navigation drawer rows of title and icon, showing the selected row in turquoise and the
 * rest in dark gray. SetItemChecked moves the selection flag on the DrawerItem objects themselves
 * and then rebinds every row. Clicks on any row go out through OnItemClick with the row view as
 * sender.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Conference.Helpers;

namespace Conference.Adapters
{
	public class DrawerAdapter : RecyclerView.Adapter
	{
		private List<DrawerItem> _items;
		public List<DrawerItem> Items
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
				if (_items == null)
					return 0;

				return _items.Count;
			}
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup viewGroup, int viewType)
		{
			var view =  LayoutInflater.From(viewGroup.Context).Inflate(Resource.Layout.drawer_row, viewGroup, false);
			view.Click += View_Click;
			return new ViewHolder(view);
		}
		/// <summary>
		/// Carries no position, so listeners must find the tapped item from the sender view.
		/// </summary>
		void View_Click(object sender, EventArgs e)
		{
			if (OnItemClick != null)
				OnItemClick(sender, e);
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			var item = Items[position];
			var itemHolder = holder as ViewHolder;

			var ctx = itemHolder.Title.Context;

			itemHolder.Title.Text = item.Title;
			// Both the title colour and the icon tint follow IsSelected, so the icon is tinted
			// again on every bind.
			if (item.IsSelected)
			{
				itemHolder.Title.SetTextColor(ctx.Resources.GetColor(Resource.Color.Conference_Turquoise));
				itemHolder.Image.SetImageDrawable(ctx.Resources.GetTintedDrawable(ctx, item.Icon, Resource.Color.Conference_Turquoise));
			}
			else
			{
				itemHolder.Title.SetTextColor(ctx.Resources.GetColor(Resource.Color.Conference_DarkGray));
				itemHolder.Image.SetImageDrawable(ctx.Resources.GetTintedDrawable(ctx, item.Icon, Resource.Color.Conference_DarkGray));
			}

			// Set on every bind, so each row ends up with a white background whatever state it was
			// reused from.
			itemHolder.ItemView.SetBackgroundColor(Color.White);
		}

		public void SetItemChecked(int position)
		{
			// Every flag is cleared first so at most one item stays selected. A position outside
			// the list, such as -1, leaves none selected.
			Items.ForEach(x => { x.IsSelected = false; });

			if (position >= 0 && position < Items.Count)
				Items[position].IsSelected = true;

			this.NotifyDataSetChanged();
		}

		public class ViewHolder : RecyclerView.ViewHolder
		{
			public ImageView Image { get; set; }
			public TextView Title { get; set; }

			public ViewHolder(View rootView)
				: base(rootView)
			{
				Image = rootView.FindViewById<ImageView>(Resource.Id.icon);
				Title = rootView.FindViewById<TextView>(Resource.Id.title);
			}
		}

		public delegate void ItemClickEventHandler(object sender, EventArgs e);
	}
}
