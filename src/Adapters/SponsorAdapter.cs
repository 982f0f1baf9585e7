/*
 * Shows sponsors in one of two row layouts chosen by a single flag. In the default layout each row
 * shows a logo-only image and an alphabetical section header, which appears only where Letter
 * changes. After FilterByCategory the headers and logo-only image are hidden and the sponsor block
 * with title, logo and badges is shown. FilterByCategory and FilterByTitle each start from the
 * full list, so they replace rather than combine. ResetFilter restores both the full list and the
 * default layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Conference.Helpers;
using Conference.Shared.Model;
using FFImageLoading;

namespace Conference.Adapters
{
	public class SponsorAdapter : RecyclerView.Adapter
    {
        private List<Sponsor> _items;
        private List<Sponsor> _originalItems;
        /// <summary>
        /// Read only while binding. FilterByCategory sets it, ResetFilter clears it, and
        /// FilterByTitle leaves it as it is.
        /// </summary>
        private bool SponsorFilteredByCategory { get; set; }

        public List<Sponsor> Items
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

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.sponsor_item, parent, false);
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

            if (!string.IsNullOrWhiteSpace(item.LogoLocalPath))
            {
                // The same file is loaded separately for each of the two logo views, one per
                // layout, both downsampled to 300 dip.
                ImageService.Instance.LoadFile(item.LogoLocalPath)
                            .DownSampleInDip(300, 300)
                            .Into(itemHolder.ImageLogo);

                ImageService.Instance.LoadFile(item.LogoLocalPath)
                            .DownSampleInDip(300, 300)
                            .Into(itemHolder.ImageLogoOnly);
            }
            else
            {
                // Cleared so a recycled holder does not keep the previous sponsor's logo.
                itemHolder.ImageLogo.SetImageBitmap(null);
                itemHolder.ImageLogoOnly.SetImageBitmap(null);
            }

            // Old badges are removed first because the holder may be reused; without this they
            // would pile up across binds.
            itemHolder.BadgeList.RemoveAllViews();
            if (item.Badges != null)
            {
                foreach (var badge in item.Badges)
                {
                    var badgeView = BadgeHelper.Create(itemHolder.BadgeList.Context, badge.Title, badge.Color);
                    itemHolder.BadgeList.AddView(badgeView);
                }
            }

            itemHolder.Title.Text = item.Title;

            // In category mode the method returns here, so section headers are never worked out.
            if (SponsorFilteredByCategory)
            {
                itemHolder.ImageLogoOnly.Visibility = ViewStates.Gone;
                itemHolder.SectionWrapper.Visibility = ViewStates.Gone;
                itemHolder.SponsorWrapper.Visibility = ViewStates.Visible;
                return;
            }
            itemHolder.ImageLogoOnly.Visibility = ViewStates.Visible;
            itemHolder.SponsorWrapper.Visibility = ViewStates.Gone;

            // Headers rely on the list being grouped by Letter: for letters A, A, B a header shows
            // only at positions 0 and 2. The first row always gets one.
            if (position == 0)
            {
                itemHolder.SectionWrapper.Visibility = ViewStates.Visible;
                itemHolder.SectionTitle.Text = item.Letter;
            }
            else if (Items[position - 1].Letter != item.Letter)
            {
                itemHolder.SectionWrapper.Visibility = ViewStates.Visible;
                itemHolder.SectionTitle.Text = item.Letter;
            }
            else
            {
                itemHolder.SectionWrapper.Visibility = ViewStates.Gone;
            }
        }
        public void FilterByCategory(int sponsorCategoryID)
        {
            // Set before the null check, so the category layout takes effect even when there are
            // no items to filter.
            SponsorFilteredByCategory = true;

            if (_originalItems == null)
                return;

            // Sponsors with no category list are excluded. A sponsor matches if any of its
            // categories has the requested ID.
            _items = _originalItems.Where(x => x.SponsorCategories != null && x.SponsorCategories.Any(c => c.SponsorCategoryID == sponsorCategoryID)).ToList();
            this.NotifyDataSetChanged();
        }

        public void ResetFilter()
        {
            SponsorFilteredByCategory = false;

            // Points back at the full list reference itself, not a copy.
            _items = _originalItems;

            this.NotifyDataSetChanged();
        }

        public void FilterByTitle(string text)
        {
            if (_originalItems == null)
                return;

            if (!string.IsNullOrWhiteSpace(text))
            {
                // Case-insensitive because both sides are lower-cased, so "tech" matches
                // "NovaTech". Blank text restores the full list reference.
                _items = _originalItems.Where(x => x.Title.ToLower().Contains(text.ToLower())).ToList();
            }
            else
            {
                _items = _originalItems;
            }

            this.NotifyDataSetChanged();
        }


        public class ViewHolder : RecyclerView.ViewHolder
        {
            public TextView Title { get; set; }
            public FFImageLoading.Views.ImageViewAsync ImageLogo { get; set; }
            public LinearLayout BadgeList { get; set; }
            public TextView SectionTitle { get; set; }
            public LinearLayout SectionWrapper { get; set; }
            public RelativeLayout SponsorWrapper { get; set; }
            public FFImageLoading.Views.ImageViewAsync ImageLogoOnly { get; set; }

            public ViewHolder(View rootView)
                : base(rootView)
            {
                Title = rootView.FindViewById<TextView>(Resource.Id.title);
                ImageLogo = rootView.FindViewById<FFImageLoading.Views.ImageViewAsync>(Resource.Id.imageLogo);
                BadgeList = rootView.FindViewById<LinearLayout>(Resource.Id.badgeList);
                SectionTitle = rootView.FindViewById<TextView>(Resource.Id.sectionTitle);
                SectionWrapper = rootView.FindViewById<LinearLayout>(Resource.Id.sectionWrapper);
                SponsorWrapper = rootView.FindViewById<RelativeLayout>(Resource.Id.sponsorWrapper);
                ImageLogoOnly = rootView.FindViewById<FFImageLoading.Views.ImageViewAsync>(Resource.Id.imageLogoOnly);
            }
        }

        public delegate void ItemClickEventHandler(object sender, EventArgs e);
    }
}
