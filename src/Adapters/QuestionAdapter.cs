/*
 * Shows a list of questions in a RecyclerView, each row with its text, like count and a star
 * button. Assigning Items stores the list and redraws every row. Binding styles a row by whether
 * the question is published and picks a filled or empty star by whether it is liked. A star click
 * finds the row's view holder through the row's tag, looks up the question at its current position
 * and raises OnLikeChange, leaving any like change to the subscriber.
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
    public class QuestionAdapter : RecyclerView.Adapter
    {
        List<Question> _items;
        private Drawable starFull;
        private Drawable starEmpty;

        public List<Question> Items
        {
            get { return _items; }
            // Changing the list's contents in place does not refresh the rows; only assigning
            // Items does.
            set
            {
                _items = value;
                NotifyDataSetChanged();
            }
        }
        public event LikeEventHandler OnLikeChange;
        public delegate void LikeEventHandler(ImageButton sender, Question question);

        /// <summary>
        /// Both stars are tinted once here and shared by every row.
        /// </summary>
        public QuestionAdapter(Android.App.Activity context)
        {
            starFull = context.Resources.GetTintedDrawable(context, Resource.Drawable.ic_star_black_18dp, Resource.Color.colorAccent);
            starEmpty = context.Resources.GetTintedDrawable(context, Resource.Drawable.ic_star_border_black_18dp, Resource.Color.colorAccent);
        }

        #region Adapter

        public override int ItemCount
        {
            get
            {
                if (_items == null) return 0;
                return _items.Count;
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context)
                .Inflate(Resource.Layout.question_list_row, parent, false);

            var vh = new ViewHolder(view);
            // The handler is attached once per holder rather than on each bind, so recycled rows
            // never stack handlers.
            vh.BtnLike.Click += btnLike_Click;
            return vh;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var item = Items[position];
            var vh = holder as ViewHolder;

            vh.Content.Text = item.Content;
            vh.LikeCount.Text = item.LikesCount.ToString();

            // Both branches set every style, because a recycled row keeps whatever the previous
            // question left on it.
            if (item.IsPublished) // mostrar
            {
                vh.BtnLike.Visibility = vh.LikeCount.Visibility = ViewStates.Visible;
                vh.Content.SetTypeface(Typeface.Default, TypefaceStyle.Normal);
                vh.Content.SetTextColor(Color.Black);
            }
            else // ocultar
            {
                vh.BtnLike.Visibility = vh.LikeCount.Visibility = ViewStates.Gone;
                vh.Content.SetTypeface(Typeface.Default, TypefaceStyle.Italic);
                vh.Content.SetTextColor(Color.LightGray);
            }

            if (item.IsLiked)
                vh.BtnLike.SetImageDrawable(starFull);
            else
                vh.BtnLike.SetImageDrawable(starEmpty);

            // The click handler reads this tag to get from a button back to its holder.
            vh.ItemView.Tag = vh;
        }
        #endregion

        private void btnLike_Click(object sender, EventArgs e)
        {
            var btn = (ImageButton)sender;
            // This expects the button to sit two levels below the row's root view in
            // question_list_row.
            var vh = (((View)btn.Parent.Parent).Tag as ViewHolder);
            // A negative position means the row is no longer bound to an item, so the click is
            // ignored.
            if (vh.AdapterPosition < 0)
                return;
            var item = Items[vh.AdapterPosition];

            if (OnLikeChange != null)
                OnLikeChange(btn, item);
        }

        class ViewHolder : RecyclerView.ViewHolder
        {
            public TextView Content { get; set; }
            public ImageButton BtnLike { get; set; }
            public TextView LikeCount { get; set; }

            public ViewHolder(View rootView) : base(rootView)
            {
                this.Content = rootView.FindViewById<TextView>(Resource.Id.txtQuestion);
                this.BtnLike = rootView.FindViewById<ImageButton>(Resource.Id.btnLike);
                this.LikeCount = rootView.FindViewById<TextView>(Resource.Id.txtLikeCount);
            }
        }
    }
}
