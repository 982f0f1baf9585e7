/*
 * Shows company names in peer_row rows and narrows them by a case-insensitive substring search.
 * The list set through Items is kept aside as the source of every search, so each search starts
 * from all names rather than from the previous result. Taps go out through OnItemClick with the
 * row view as sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace Conference.Adapters
{
    /// <summary>
    /// Lists company names; a search keeps the names that contain the text, ignoring case.
    /// </summary>
    public class CompanyAdapter : RecyclerView.Adapter
    {
        private List<string> _originalItems;
        private List<string> _items = new List<string>();

        public List<string> Items
        {
            get => _items;
            set
            {
                _items = value ?? new List<string>();
                // Both fields point to the same list until the first search replaces _items with a
                // new filtered copy.
                _originalItems = _items;
                NotifyDataSetChanged();
            }
        }

        public event EventHandler OnItemClick;

        public override int ItemCount => _items?.Count ?? 0;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.peer_row, parent, false);
            view.Click += (sender, e) => OnItemClick?.Invoke(sender, e);
            return new ViewHolder(view);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ((ViewHolder)holder).Name.Text = _items[position];
        }

        public void FilterByKeyword(string text)
        {
            // Before Items is first set there is nothing to search, so the call does nothing.
            if (_originalItems == null)
                return;

            // A blank text keeps every name, and null entries never match a non-blank text; for
            // example "soft" keeps "Microsoft" and "SoftCo".
            _items = _originalItems.Where(x => string.IsNullOrWhiteSpace(text) || (x != null && x.Contains(text, StringComparison.OrdinalIgnoreCase))).ToList();
            NotifyDataSetChanged();
        }

        class ViewHolder : RecyclerView.ViewHolder
        {
            public TextView Name { get; }

            public ViewHolder(View rootView) : base(rootView)
            {
                Name = rootView.FindViewById<TextView>(Resource.Id.name);
            }
        }
    }
}
