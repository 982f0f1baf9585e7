/*
 * Suggests industries for a search text in peer_row rows. Items sorts the given industries by
 * title and keeps that sorted list as the source of every search, so results stay in title order
 * and each search starts again from all industries. GetIndustryByID also looks in the full list,
 * so it finds an industry that the current search has hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Conference.Shared.Model;

namespace Conference.Adapters
{
    /// <summary>
    /// Industry suggestions for the search text: the industries whose title contains it, ignoring
    /// case.
    /// </summary>
    public class IndustryAutocompleteAdapter : RecyclerView.Adapter
    {
        readonly Context context;
        readonly EventHandler itemClick;

        private List<Industry> _originalItems;
        private List<Industry> _items = new List<Industry>();

        public IndustryAutocompleteAdapter(Context context, EventHandler itemClick)
        {
            this.context = context;
            this.itemClick = itemClick;
        }

        public List<Industry> Items
        {
            get => _items;
            set
            {
                // Sorted once here; the Where in FilterByKeyword keeps this order. Under the
                // default comparer, null titles sort first.
                _items = (value ?? new List<Industry>()).OrderBy(x => x.Title).ToList();
                _originalItems = _items;
                NotifyDataSetChanged();
            }
        }

        public override int ItemCount => _items.Count;

        /// <summary>
        /// Null before Items is first set or when no industry has the ID.
        /// </summary>
        public Industry GetIndustryByID(int industryID) => _originalItems?.FirstOrDefault(x => x.IndustryID == industryID);

        public void FilterByKeyword(string text)
        {
            if (_originalItems == null)
                return;

            // The text is trimmed, so " fin " matches "Finance"; a blank text keeps every
            // industry, and null titles never match.
            _items = _originalItems.Where(x => string.IsNullOrWhiteSpace(text) || (x.Title != null && x.Title.Contains(text.Trim(), StringComparison.OrdinalIgnoreCase))).ToList();
            NotifyDataSetChanged();
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(context).Inflate(Resource.Layout.peer_row, parent, false);
            view.Click += itemClick;
            return new ViewHolder(view);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ((ViewHolder)holder).Name.Text = _items[position].Title;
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
