/*
 * Feeds a RecyclerView with delegate rows showing name, company, job title, a circular 40-dip
 * avatar and, for leads, a lead date. Setting Items stores one list as both the full set and the
 * shown set. FilterByKeyword later replaces only the shown set with a new list built from the full
 * set, so filters never stack. ItemCount, binding and readers of Items all see the shown set, and
 * row clicks go out through OnItemClick.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Conference.Shared.Helpers;
using FFImageLoading;
using FFImageLoading.Transformations;
using FFImageLoading.Views;
using Conference.Shared;

namespace Conference.Adapters
{
	public class DelegateAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// The full set for FilterByKeyword; it stays null until Items is first assigned, so
        /// filtering does nothing before then.
        /// </summary>
        private List<Shared.Model.Delegate> _originalItems;

        public List<Shared.Model.Delegate> Items
        {
            get => _items;
            set
            {
                _items = value;
                // Both fields share one reference here, and filtering later swaps _items for a new
                // list, leaving this one untouched.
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
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.delegate_item, parent, false);
            // Subscribed once per created view, not per bind, so a recycled row never gains a
            // second handler.
            view.Click += View_Click;
            return new ViewHolder(view);
        }

        void View_Click(object sender, EventArgs e)
        {
            // The sender is the row view and no position is passed, so listeners must work out
            // which delegate was tapped.
            if (OnItemClick != null)
                OnItemClick(sender, e);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = Items[position];
            var itemHolder = holder as ViewHolder;
            itemHolder.Name.Text = item.FullName;
            itemHolder.Company.Text = item.CompanyName;
            itemHolder.JobTitle.Text = item.JobTitle;
            // With no local picture the circular "head" resource is shown. With one, that resource
            // is the loading placeholder and is cropped to a circle as well.
            if (!string.IsNullOrWhiteSpace(item.PictureLocalPath))
            {
                ImageService.Instance.LoadFile(item.PictureLocalPath)
                            .DownSampleInDip(40, 40)
                            .LoadingPlaceholder("head", FFImageLoading.Work.ImageSource.CompiledResource)
                            .TransformPlaceholders()
                            .Transform(new CircleTransformation())
                            .Into(itemHolder.Image);
            }
            else
            {
                ImageService.Instance.LoadCompiledResource("head")
                            .DownSampleInDip(40, 40)
                            .Transform(new CircleTransformation())
                            .Into(itemHolder.Image);
            }

            // Cleared for non-leads because the holder may be reused from a lead row and would
            // otherwise keep its date.
            if (item.IsLead)
                itemHolder.LeadDate.Text = item.LeadCreatedUnix.FromUnixToLocalTime().FormatLeadDate().ToUpper();
            else
                itemHolder.LeadDate.Text = null;
        }

		public void FilterByKeyword(int type, string text)
        {
            if (_originalItems == null)
                return;

            // Blank or whitespace text matches everyone. Otherwise FullName must contain the text
            // ignoring case, so "ann" matches "Joanne Smith", and delegates with no name are
            // dropped.
            var itemsWithText = _originalItems.Where(x => string.IsNullOrWhiteSpace(text) || (!string.IsNullOrWhiteSpace(x.FullName) && x.FullName.Contains(text, StringComparison.OrdinalIgnoreCase)));

            // Type 0 keeps all matches, and any other value narrows them to speakers.
            if (type == 0)
			{
				_items = itemsWithText.ToList();
            }
			else
            {
			    _items = itemsWithText.Where(x => x.IsSpeaker).ToList();
            }

            this.NotifyDataSetChanged();
        }

        public class ViewHolder : RecyclerView.ViewHolder
        {
			public ImageViewAsync Image { get; set; }
            public TextView Name { get; set; }
            public TextView Company { get; set; }
            public TextView JobTitle { get; set; }
            public TextView LeadDate { get; set; }

            public ViewHolder(View rootView)
                : base(rootView)
            {
                Image = rootView.FindViewById<ImageViewAsync>(Resource.Id.image);
                Name = rootView.FindViewById<TextView>(Resource.Id.name);
                Company = rootView.FindViewById<TextView>(Resource.Id.company);
                JobTitle = rootView.FindViewById<TextView>(Resource.Id.jobTitle);
                LeadDate = rootView.FindViewById<TextView>(Resource.Id.leadDate);
            }
        }

        public delegate void ItemClickEventHandler(object sender, EventArgs e);
    }
}
