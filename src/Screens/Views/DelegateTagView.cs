/*
 * Lays out every delegate tag as a toggle button in rows of three and keeps the choice in each
 * DelegateTagViewModel's Selected flag. PopulateTags rebuilds all buttons from the list it is
 * given, or from the previous list when passed null. When changes are allowed, a click flips the
 * matching tag unless that would push the selection past MaxCount, in which case a toast warns and
 * nothing changes. GetSelectedTags then returns the chosen IDs straight from the same objects,
 * which the caller's list shares.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Conference.Helpers;
using System.Collections.Generic;
using Android.Graphics;
using Android.Support.V4.Content;
using System.Linq;
using Conference.Shared.ViewModel;
using FFImageLoading.Transformations;
using Android.Animation;

namespace Conference.Screens.Views
{
    public class DelegateTagView : LinearLayout
    {
        string tooManyFormat;

        /// <summary>
        /// Upper bound checked only when selecting; the attribute constructor sets it to 4.
        /// </summary>
        public int MaxCount { get; set; }

        /// <summary>
        /// Counted afresh on each read, so it always matches the Selected flags.
        /// </summary>
        public int SelectedCount {
            get
            {
                return tags.Count (x => x.Selected);
            }
        }

        private List<DelegateTagViewModel> tags = new List<DelegateTagViewModel>();

        public DelegateTagView(Context context, Android.Util.IAttributeSet attrs)
            : base (context, attrs)
        {
            // Lets the first OnDraw run; OnDraw then turns drawing back off.
            SetWillNotDraw(false);         
            MaxCount = 4;
            tooManyFormat = Context.GetString(Resource.String.MsgToManyTags);
        }

        public DelegateTagView(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
            : base(handle, transfer)
        {
        }

        protected override void OnFinishInflate()
        {
            base.OnFinishInflate();
            var vto = ViewTreeObserver;
        }

        protected override void DispatchDraw(Canvas canvas)
        {
            base.DispatchDraw(canvas);
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            // From here on the view can skip its own OnDraw while still drawing its child buttons.
            SetWillNotDraw(true);
        }

        public void PopulateTags(List<DelegateTagViewModel> newTags, bool allowChanges = false)
        {
            // Old buttons and rows are removed first, so repeated calls never stack grids.
            this.RemoveAllViews();
            
            if (newTags != null)
            {
                tags = newTags;
            }

            Orientation = Orientation.Vertical;
            this.SetGravity(GravityFlags.Center);
            LinearLayout rowLayout = null;

            for (var i = 0; i < tags.Count; i++)
            {
                var tag = tags[i];
                var section = new Button(Context);

                if (allowChanges)
                {
                    section.Click += (sender, e) =>
                    {
                        var senderBtn = sender as Button;
                        // Reads back the boxed TagID stored on the button below.
                        var tagId = (int)senderBtn.Tag;

                        foreach (var x in tags)
                        {
                            if (x.TagID == tagId)
                            {
                                // Blocks only a new selection. With four of MaxCount 4 chosen, an
                                // unselected tag cannot be added, but a selected one can still be
                                // cleared.
                                if (!tag.Selected && SelectedCount >= MaxCount)
                                {
                                    ToastHelper.ShowWarning(Context, string.Format(tooManyFormat, MaxCount), ToastLength.Long);
                                    return;
                                }

                                // The captured tag and x match the same TagID here, so the tag's
                                // new state is the inverse of its old one, and the button is
                                // restyled from it.
                                x.Selected = !tag.Selected;
                                SetButtonState(senderBtn, tag.Selected);
                            }
                        }
                    };
                }

                // Clears the minimum heights kept separately by TextView and View, so the button
                // sizes to its 12 dp text.
                section.SetMinHeight(0);
                section.SetMinimumHeight(0);
                section.SetTypeface(Typeface.Default, TypefaceStyle.Normal);

                if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                {
                    // Flattens buttons on Lollipop and later by removing the default press
                    // elevation animation.
                    section.StateListAnimator = null;
                }

                // Three columns across the screen minus 60 dp. For example, 1080 pixels with
                // DpToPx(60) at 180 gives 300 pixels per button.
                var tagWidth = (Resources.DisplayMetrics.WidthPixels - DimensionHelper.DpToPx(60)) / 3;

                section.SetAllCaps(false);
                section.Text = tag.Name;
                section.Tag = tag.TagID;
                section.Id = 100000 + i;
                var sectionParams = new LinearLayout.LayoutParams(tagWidth, LayoutParams.WrapContent);
                sectionParams.SetMargins(0, 0, DimensionHelper.DpToPx(8), 0);
                section.LayoutParameters = sectionParams;
                section.SetTextSize(Android.Util.ComplexUnitType.Dip, 12.0f);

                if (tag.Selected)
                {
                    section.SetBackgroundResource(Resource.Drawable.meetme_tags_bg_selected);
                    section.SetTextColor(this.Resources.GetColor(Resource.Color.profile_interests_selected));
                }
                else
                {
                    section.SetBackgroundResource(Resource.Drawable.meetme_tags_bg);
                    section.SetTextColor(this.Resources.GetColor(Resource.Color.profile_interests));
                }
                
                // Holds at i = 0, 3, 6 and so on, so ten tags make rows of 3, 3, 3 and 1, and
                // rowLayout always exists before a button is added.
                if (((i + 1) % 3) == 1) //this means we start a new row already
                {
                    rowLayout = new LinearLayout(Context)
                    {
                        BaselineAligned = false
                    };

                    var rowLayoutParams = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
                    rowLayoutParams.SetMargins(0, DimensionHelper.DpToPx(8), 0, 0);
                    rowLayout.LayoutParameters = rowLayoutParams;
                    rowLayout.Orientation = Orientation.Horizontal;
                    rowLayout.SetGravity(GravityFlags.CenterHorizontal);

                    this.AddView(rowLayout);

                }
                
                rowLayout.AddView(section);

            }
        }

        public List<int> GetSelectedTags()
        {
            // Selected IDs come back in list order, or as an empty list when none are chosen.
            return tags.Where(x => x.Selected).Select(x => x.TagID).ToList();
        }

        private void SetButtonState(Button btn, bool selected)
        {
            if (selected)
            {
                btn.SetBackgroundResource(Resource.Drawable.meetme_tags_bg_selected);
                btn.SetTextColor(this.Resources.GetColor(Resource.Color.profile_interests_selected));
            }
            else
            {
                btn.SetBackgroundResource(Resource.Drawable.meetme_tags_bg);
                btn.SetTextColor(this.Resources.GetColor(Resource.Color.profile_interests));
            }
        }
    }
}
