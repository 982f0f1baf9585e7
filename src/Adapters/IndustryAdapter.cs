/*
 * Lists delegates with their industries in industry_row rows and narrows the list either to one
 * industry or to a set of industries ranked by overlap. The list set through Items is kept as the
 * source of every filter, so filters replace each other instead of stacking. Row taps go to the
 * itemClick handler passed to the constructor. A tap on an industry inside a row's IndustryView
 * reports the industry ID to industryClick and then filters the list to that industry. Each bind
 * gives the row's IndustryView the delegate's ID and industries and asks it to update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Conference.Screens.Views;
using Conference.Shared.ViewModel;
using FFImageLoading;
using FFImageLoading.Transformations;
using FFImageLoading.Views;

namespace Conference.Adapters
{
    /// <summary>
    /// Delegates with the industries they are in. A row tap opens the delegate; an industry tap
    /// picks that industry and filters the list by it.
    /// </summary>
    public class IndustryAdapter : RecyclerView.Adapter
    {
        readonly Context context;
        readonly EventHandler itemClick;
        /// <summary>
        /// Receives the chosen industry ID and is invoked before the list is narrowed to it.
        /// </summary>
        readonly Action<int?> industryClick;

        private List<IndustryViewModel> _originalItems;
        private List<IndustryViewModel> _items = new List<IndustryViewModel>();

        public IndustryAdapter(Context context, EventHandler itemClick, Action<int?> industryClick)
        {
            this.context = context;
            this.itemClick = itemClick;
            this.industryClick = industryClick;
        }

        public List<IndustryViewModel> Items
        {
            get => _items;
            set
            {
                _items = value ?? new List<IndustryViewModel>();
                _originalItems = _items;
                NotifyDataSetChanged();
            }
        }

        public override int ItemCount => _items.Count;

        /// <summary>
        /// Keeps the delegates in the given industry.
        /// </summary>
        public void FilterByIndustry(int industryID)
        {
            if (_originalItems == null)
                return;

            // Keeps the delegates whose industries contain the ID; if none do, the list becomes
            // empty.
            _items = _originalItems.Where(x => x.ContainsIndustry(industryID)).ToList();
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Keeps the delegates in at least one of the given industries, best match first. Without a
        /// list (the user's interests are unknown) everybody stays.
        /// </summary>
        public void FilterByIndustries(List<int> industryIDs)
        {
            if (_originalItems == null)
                return;

            if (industryIDs == null)
            {
                // A copy, so after this _items and _originalItems are separate lists.
                _items = _originalItems.ToList();
            }
            else
            {
                // Stores a score on each delegate's view model and overwrites any earlier one; for
                // IDs [2, 5], a delegate in industries 2, 5 and 7 scores 2, and one only in 7
                // scores 0.
                foreach (var item in _originalItems)
                    item.IndustriesMatch = item.Industries.Count(x => industryIDs.Contains(x.IndustryID));
                // Delegates scoring 0 are dropped; OrderByDescending is stable, so delegates with
                // equal scores keep their original order.
                _items = _originalItems.Where(x => x.IndustriesMatch > 0).OrderByDescending(x => x.IndustriesMatch).ToList();
            }
            NotifyDataSetChanged();
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(context).Inflate(Resource.Layout.industry_row, parent, false);
            // Attached once per created view; the sender the handler gets is the row view.
            view.Click += itemClick;
            var holder = new ViewHolder(view);
            holder.Industries.DrawUserInterests();
            holder.Industries.OnSelectedIndustry += industryID =>
            {
                // Negative IDs are ignored: they are neither reported nor filtered on.
                if (industryID < 0)
                    return;
                industryClick?.Invoke(industryID);
                FilterByIndustry(industryID);
            };
            return holder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = _items[position];
            var viewHolder = (ViewHolder)holder;
            viewHolder.Name.Text = item.Delegate.FullName;
            viewHolder.Company.Text = item.Delegate.CompanyName;
            // The recycled IndustryView is handed this row's delegate ID and industries before
            // UpdateIndustries is called.
            viewHolder.Industries.DelegateID = item.Delegate.DelegateID;
            viewHolder.Industries.delegateIndustries = item.Industries;
            viewHolder.Industries.UpdateIndustries();

            // The bundled "head" image stands in for a missing picture, which is downsampled and
            // circle-cropped at 40 dip.
            var image = string.IsNullOrWhiteSpace(item.Delegate.PictureLocalPath)
                ? ImageService.Instance.LoadCompiledResource("head")
                : ImageService.Instance.LoadFile(item.Delegate.PictureLocalPath);
            image.DownSampleInDip(40, 40).Transform(new CircleTransformation()).Into(viewHolder.Image);
        }

        class ViewHolder : RecyclerView.ViewHolder
        {
            public ImageViewAsync Image { get; }
            public TextView Name { get; }
            public TextView Company { get; }
            public IndustryView Industries { get; }

            public ViewHolder(View rootView) : base(rootView)
            {
                Image = rootView.FindViewById<ImageViewAsync>(Resource.Id.image);
                Name = rootView.FindViewById<TextView>(Resource.Id.name);
                Company = rootView.FindViewById<TextView>(Resource.Id.company);
                Industries = rootView.FindViewById<IndustryView>(Resource.Id.industries);
            }
        }
    }
}
