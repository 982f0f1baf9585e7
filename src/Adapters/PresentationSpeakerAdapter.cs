/*
 * Shows speakers (Delegate model objects) as RecyclerView cells with a round avatar, name,
 * company, job title and resume text. Each inflated cell root gets one click handler that passes
 * the raw sender and arguments on to OnItemClick, so a subscriber has to work out the clicked item
 * from the view. Avatars load through FFImageLoading from the speaker's local picture file when a
 * path is set, or else from the compiled "head" resource, and are downsampled and cut to a circle
 * in both cases.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Conference.Shared.Model;
using FFImageLoading.Transformations;
using Java.Lang;
using System;
using System.Collections.Generic;
using Conference.Shared.Helpers;
using FFImageLoading;

namespace Conference.Adapters
{
    public class PresentationSpeakerAdapter : RecyclerView.Adapter
    {
        #region Public Classes, Delegates and Properties

        /// <summary>
        /// This adapter ViewHolder definition.
        /// </summary>
        public class ViewHolder : RecyclerView.ViewHolder
        {
            public FFImageLoading.Views.ImageViewAsync Image { get; set; }
            public TextView Name { get; set; }
            public TextView Company { get; set; }
            public TextView JobTitle { get; set; }
            public TextView About { get; set; }

            public ViewHolder(View rootView) : base(rootView)
            {
                Image = rootView.FindViewById<FFImageLoading.Views.ImageViewAsync>(Resource.Id.icon);
                Name = rootView.FindViewById<TextView>(Resource.Id.speakerName);
                Company = rootView.FindViewById<TextView>(Resource.Id.speakerCompany);
                JobTitle = rootView.FindViewById<TextView>(Resource.Id.speakerJobTitle);
                About = rootView.FindViewById<TextView>(Resource.Id.speakerResume);
            }
        }

        public delegate void ItemClickEventHandler(object sender, EventArgs e);
        public event ItemClickEventHandler OnItemClick;

        /// <summary>
        /// Starting with an empty list gives zero rows before Items is assigned; a later null
        /// assignment is also counted as zero by ItemCount.
        /// </summary>
        private List<Conference.Shared.Model.Delegate> _items = new List<Conference.Shared.Model.Delegate>();
        public List<Conference.Shared.Model.Delegate> Items
        {
            get => _items;
            set
            {
                _items = value;
                base.NotifyDataSetChanged();
            }
        }
        #endregion

        public override int ItemCount => _items == null ? 0 : _items.Count;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.From(parent.Context);
            var rootView = inflater.Inflate(Resource.Layout.cell_speaker, parent, false);

            // Subscribed once per inflated view, so recycling does not add handlers; no position
            // or item is attached to the click.
            rootView.Click += View_Click;

            return new ViewHolder(rootView);
        }

        void View_Click(object sender, EventArgs e)
        {
            // With no subscriber the click is dropped instead of raising on a null event.
            if (OnItemClick != null)
                OnItemClick(sender, e);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            Conference.Shared.Model.Delegate item = Items[position];
            ViewHolder viewHolder = holder as ViewHolder;

            viewHolder.Name.Text = item.FullName;
            viewHolder.Company.Text = item.CompanyName;
            viewHolder.JobTitle.Text = item.JobTitle;
            viewHolder.About.Text = item.About;

            // A null, empty or whitespace-only path counts as no picture and falls through to the
            // placeholder resource.
            if (!string.IsNullOrWhiteSpace(item.PictureLocalPath))
                ImageService.Instance.LoadFile(item.PictureLocalPath)
                        .DownSampleInDip(40, 40)
                        .LoadingPlaceholder("head", FFImageLoading.Work.ImageSource.CompiledResource)
                        .TransformPlaceholders(true)
                        .Transform(new CircleTransformation())
                        .Into(viewHolder.Image);
            else
                ImageService.Instance.LoadCompiledResource("head")
                       .DownSampleInDip(40, 40)
                       .Transform(new CircleTransformation())
                       .Into(viewHolder.Image);

        }
    }
}
