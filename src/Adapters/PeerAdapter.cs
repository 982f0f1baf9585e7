/*
 * Lists peers by full name only and lets the caller narrow the list with FilterByKeyword. Items
 * sets both the full and shown lists to one reference. Filtering builds a new shown list from the
 * full one, and row clicks go out through OnItemClick with the row view as sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Conference.Shared;

namespace Conference.Adapters
{
	public class PeerAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Null until Items is assigned, and FilterByKeyword returns early while it is.
        /// </summary>
        private List<Shared.Model.Delegate> _originalItems;

        public List<Shared.Model.Delegate> Items
        {
            get => _items;
            set
            {
                _items = value;
                _originalItems = value;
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

        private List<Shared.Model.Delegate> _items = new List<Shared.Model.Delegate>();
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.peer_row, parent, false);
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
            itemHolder.Name.Text = item.FullName;
        }

		public void FilterByKeyword(string text)
        {
            if (_originalItems == null)
                return;

            // Uses the plain Contains overload, which is ordinal and case-sensitive: "ann" matches
            // a SearchIndex holding "ann" but not "Ann". Blank text keeps everyone, copied into a
            // new list, and peers with no SearchIndex are dropped whenever text is given.
            _items = _originalItems.Where(x => string.IsNullOrWhiteSpace(text) || (!string.IsNullOrWhiteSpace(x.SearchIndex) && x.SearchIndex.Contains(text))).ToList();

            this.NotifyDataSetChanged();
        }

        public class ViewHolder : RecyclerView.ViewHolder
        {
            public TextView Name { get; set; }
            public ViewHolder(View rootView)
                : base(rootView)
            {
                Name = rootView.FindViewById<TextView>(Resource.Id.name);
            }
        }

        public delegate void ItemClickEventHandler(object sender, EventArgs e);
    }
}
