/*
 * Shows sponsor categories as rows whose fill, border and text colour come from each category's
 * Color string. Colouring happens only when the row background is a GradientDrawable. Row clicks
 * go out through OnItemClick with the row view as sender.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Conference.Helpers;
using Conference.Shared.Model;

namespace Conference.Adapters
{
	public class SponsorCategoryAdapter : RecyclerView.Adapter
    {
        private List<SponsorCategory> _items;
        public List<SponsorCategory> Items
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

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.sponsor_category, parent, false);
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

            // Other background types are left as inflated, and the title still gets its text.
            if (itemHolder.ItemView.Background is GradientDrawable background)
            {
                try
                {
                    // ParseColor throws for a string it cannot parse, such as "notacolor". The
                    // empty catch then leaves the drawable and text colour as they were, which on
                    // a recycled row can be another category's colours.
                    var color = Android.Graphics.Color.ParseColor(item.Color);
                    // The text colour comes from AndroidColorHelper.ContrastColor applied to the
                    // fill colour.
                    var fontColor = AndroidColorHelper.ContrastColor(color);
                    // Border and fill use the same colour, with the stroke width given by
                    // DimensionHelper.DpToPx(1).
                    background.SetStroke(DimensionHelper.DpToPx(1), color);
                    background.SetColor(color);
                    itemHolder.Title.SetTextColor(fontColor);
                }
                catch { }
            }
        }

        /// <summary>
        /// Private, so only this adapter creates it or casts to it.
        /// </summary>
        class ViewHolder : RecyclerView.ViewHolder
        {
            public TextView Title { get; set; }

            public ViewHolder(View rootView)
                : base(rootView)
            {
                Title = rootView.FindViewById<TextView>(Resource.Id.title);
            }
        }

        public delegate void ItemClickEventHandler(object sender, EventArgs e);
    }
}
