/*
 * Shows the chosen recipients as RecyclerView rows, each with a name and a remove button. Insert,
 * Add and Remove change _items, notify the RecyclerView and then raise OnAdapterChanged, while
 * replacing Items only notifies. A remove tap finds its holder through the item view's Tag,
 * removes that person through Remove and then raises OnRecipientRemoved with them.
 */
using System;
using System.Collections.Generic;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Conference.Shared.Model;
using Delegate = Conference.Shared.Model.Delegate;

namespace Conference.Adapters
{
    public class RecipientAdapter : RecyclerView.Adapter
    {
        public delegate void RecipientRemoveEventHandler(Delegate person);
        /// <summary>
        /// OnAdapterChanged fires after every Insert, Add and Remove, including removals started by
        /// a row's own button.
        /// </summary>
        public delegate void AdapterChanged();

        public event RecipientRemoveEventHandler OnRecipientRemoved;
        public event AdapterChanged OnAdapterChanged;

        private List<Delegate> _items;
        public List<Delegate> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                NotifyDataSetChanged();
            }
        }

        private class ViewHolder : RecyclerView.ViewHolder
        {
            public TextView Name { get; set; }
            public Button BtnRemove { get; set; }

            public ViewHolder(View rootView) : base(rootView)
            {
                Name = rootView.FindViewById<TextView>(Resource.Id.TextView_RecipientName);
                BtnRemove = rootView.FindViewById<Button>(Resource.Id.Button_Remove);
            }
        }

        public RecipientAdapter()
        {
            _items = new List<Delegate>();
        }

        /// <summary>
        /// Inserts at the front by default, so the newest recipient is listed first unless an index
        /// is given.
        /// </summary>
        public void Insert(Delegate person, int index = 0)
        {
            _items.Insert(index, person);
            NotifyItemInserted(index);

            if (OnAdapterChanged != null)
                OnAdapterChanged();
        }

        public void Add(Delegate person)
        {
            _items.Add(person);
            NotifyItemInserted(ItemCount - 1);

            if (OnAdapterChanged != null)
                OnAdapterChanged();
        }

        public void Remove(Delegate person)
        {
            // The index is read before removal so the right row is removed, and the range change
            // then rebinds the rows after it.
            int position = _items.IndexOf(person);

            _items.Remove(person);
            NotifyItemRemoved(position);
            NotifyItemRangeChanged(position, Items.Count);

            if (OnAdapterChanged != null)
                OnAdapterChanged();
        }

        public override int ItemCount { get { return _items?.Count ?? 0; } }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.ListRecipientItemView, parent, false);
            ViewHolder vh = new ViewHolder(itemView);
            // The handler is attached once per created holder, and the row it acts on is resolved
            // at click time rather than captured here.
            vh.BtnRemove.Click += btnRemove_Click;

            return vh;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = this.Items[position];
            var vh = holder as ViewHolder;
            vh.Name.Text = item.FullName;
            // btnRemove_Click reads this Tag from the button's parent view to find the holder.
            vh.ItemView.Tag = vh;
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            var button = sender as Button;

            var viewParent = button.Parent as View;
            if (viewParent != null)
            {
                var viewHolder = viewParent.Tag as ViewHolder;
                // AdapterPosition is read at click time, so it reflects inserts and removals made
                // since binding; it is -1 while the row is being removed.
                if (viewHolder.AdapterPosition < 0)
                    return;
                // The person is read before Remove takes them out of Items, so the same object is
                // passed to OnRecipientRemoved.
                var person = this.Items[viewHolder.AdapterPosition];
                this.Remove(person);

                if (this.OnRecipientRemoved != null)
                    this.OnRecipientRemoved(person);
            }
        }
    }
}
